/// <summary>
/// Holds one log entry where only Occurences can change, starting at 1; the private constructor
/// means only code inside Log can create instances.
/// </summary>
public class Log : ILog
{
    public LogLevel Level { get; }
    public string Message { get; }
    public string StackTrace { get; }
    public int Occurences { get; set; } = 1;

    private Log(LogLevel level, string message, string stackTrace)
    {
        Level = level;
        Message = message;
        StackTrace = stackTrace;
    }
}
