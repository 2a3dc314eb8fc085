/// <summary>
/// Logs activity strings, optionally immediately, for the user given to Initialize.
/// </summary>
public interface IActivityLogger
{
    void Initialize(string userId, string email);
    void Log(string activity, bool immediate = false);
}
