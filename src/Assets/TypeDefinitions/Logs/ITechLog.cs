/// <summary>
/// Technical log entry with a level, a message and a stack trace.
/// </summary>
public interface ITechLog
{
    LogLevel Level { get; }
    string Message { get; }
    string StackTrace { get; }
}
