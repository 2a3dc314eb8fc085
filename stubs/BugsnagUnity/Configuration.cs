// Stand-in for BugsnagUnity.Configuration (Bugsnag error-reporting service for Unity).
namespace BugsnagUnity
{
    public class Configuration
    {
        public string AppVersion { get; set; }
    }
}
