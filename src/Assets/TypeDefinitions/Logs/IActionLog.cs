/// <summary>
/// Log entry that records a single action name.
/// </summary>
public interface IActionLog
{
    string Action { get; }
}
