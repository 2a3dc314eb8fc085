// Stand-in for BugsnagUnity.BugsnagSettingsObject (Bugsnag error-reporting service for Unity).
namespace BugsnagUnity
{
    public class BugsnagSettingsObject
    {
        /// <summary>
        /// Always returns an empty Configuration here, while Bugsnag's reads the settings asset
        /// saved in the project.
        /// </summary>
        public static Configuration LoadConfiguration()
        {
            return new Configuration();
        }
    }
}
