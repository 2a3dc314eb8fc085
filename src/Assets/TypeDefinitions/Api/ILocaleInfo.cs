/// <summary>
/// Locale code paired with its application file and instance file names.
/// </summary>
public interface ILocaleInfo
{
	string Locale { get; }
	string ApplicationFile { get; }
	string InstanceFile { get; }
}
