/// <summary>
/// User identity, email, first and last names and measure unit, set by Populate from a serialized
/// string.
/// </summary>
public interface IUserInfos
{
    string Id { get; }
    string Email { get; }
    string Firstname { get; }
    string Lastname { get; }
    string MeasureUnit { get; }
    void Populate(string serializedSource);
}
