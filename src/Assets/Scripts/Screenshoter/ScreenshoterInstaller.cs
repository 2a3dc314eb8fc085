using ScreenshoterJobModel;

/// <summary>
/// Binds the services of the screenshoter: those of the display program and the session info read from the job.
/// </summary>
public class ScreenshoterInstaller : DisplayInstaller
{
    public override void InstallBindings()
    {
        base.InstallBindings();
        // Session info is created from the job model and a password string, as
        // SessionInfoScreenshoter.
        Container.BindFactory<IJobModel, string, ISessionInfo, SessionInfoFromJobFactory>().To<SessionInfoScreenshoter>();
    }
}
