/*
 * Zenject placeholder factory whose Create turns a single string into an ISessionInfo.
 */
using Zenject;

public class SessionInfoFromStringFactory : PlaceholderFactory<string, ISessionInfo>
{
}
