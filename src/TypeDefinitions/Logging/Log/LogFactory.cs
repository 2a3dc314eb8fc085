/*
 * Zenject placeholder factory that builds an ILog from a LogLevel and two strings.
 */
using Zenject;

public class LogFactory : PlaceholderFactory<LogLevel, string, string, ILog>
{
}
