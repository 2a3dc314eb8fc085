/*
 * Zenject placeholder factory whose Create turns a job model and a string into an ISessionInfo.
 */
using ScreenshoterJobModel;
using Zenject;

public class SessionInfoFromJobFactory : PlaceholderFactory<IJobModel, string, ISessionInfo>
{
}
