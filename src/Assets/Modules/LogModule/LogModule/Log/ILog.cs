/// <summary>
/// Describes a log entry: severity, message, stack trace and a settable repeat count.
/// </summary>
public interface ILog
{
    public LogLevel Level { get; }
    public string Message { get; }
    public string StackTrace { get; }
    public int Occurences
    {
        get;
        set;
    }
}
/// <summary>
/// Values fall as severity rises: CRITICAL is 2, INFO is 6.
/// </summary>
public enum LogLevel
{
    INFO = 6,
    WARN = 4,
    ERROR = 3,
    CRITICAL = 2
}
