/// <summary>
/// Token content with its expiration time, replaced in place through Set.
/// </summary>
public interface IToken
{
    string Content { get; }
    long ExpirationTime { get; }
    void Set(string token);
}
