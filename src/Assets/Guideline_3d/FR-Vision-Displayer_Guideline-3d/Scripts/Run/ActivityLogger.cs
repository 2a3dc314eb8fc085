/// <summary>
/// Logs the user's activities (buttons, opened documents) with the user they belong to.
/// </summary>
public class ActivityLogger : IActivityLogger
{
    /// <summary>
    /// Shared instance; the constructor also writes it, so any later `new ActivityLogger()`
    /// replaces the one Instance returns.
    /// </summary>
    private static ActivityLogger m_instance;

    private string m_userId;
    private string m_email;

    public static ActivityLogger Instance
    {
        get { return m_instance ?? (m_instance = new ActivityLogger()); }
    }

    public ActivityLogger()
    {
        m_instance = this;
    }

    public void Initialize(string userId, string email)
    {
        m_userId = userId;
        m_email = email;
    }

    public void Log(string activity, bool immediate = false)
    {
        // Before Initialize, the line reads "user unknown, no email". Here immediate only adds a
        // tag to the text.
        Logger.Log("Activity : " + activity + " (user " + (m_userId ?? "unknown") + ", " + (m_email ?? "no email") + ")" + (immediate ? " [immediate]" : "") + "\n");
    }
}
