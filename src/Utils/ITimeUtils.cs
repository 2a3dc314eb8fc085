/// <summary>
/// Contract for reading the current time as a Unix timestamp.
/// </summary>
public interface ITimeUtils
{
    long GetUnixTime();
}
