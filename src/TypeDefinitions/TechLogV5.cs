/*
 * Wraps a log entry for JSON output. It copies the entry's level and stack trace and prefixes its
 * message with the app version in parentheses.
 */
using System;
using Newtonsoft.Json;

public class TechLogV5 : ITechLog
{
	#region ITechLog implementation

	[JsonProperty(PropertyName = "level")]
	public LogLevel Level { get; }

	[JsonProperty(PropertyName = "message")]
	public string Message { get; }

	[JsonProperty(PropertyName = "stackTrace")]
	public string StackTrace { get; }

	#endregion

	private TechLogV5(ILog log)
	{
		if(log == null)
		{
			throw new ArgumentNullException(nameof(log));
		}

		// No space separates the closing parenthesis from the message.
		string versionPrefix = "("+ AppVersion.Instance + ")";

		Level = log.Level;
		Message = versionPrefix + log.Message;
		StackTrace = log.StackTrace;
	}
}
