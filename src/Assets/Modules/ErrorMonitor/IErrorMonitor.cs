/// <summary>
/// Starts error monitoring, then attaches user, settings and session metadata.
/// </summary>
public interface IErrorMonitor
{
    void Initialize();

    void SetUserMetadata(IUserInfos userInfos, IUserSettings userSettings);
    void SetSessionInfoMetadata(ISessionInfo sessionInfo);
}
