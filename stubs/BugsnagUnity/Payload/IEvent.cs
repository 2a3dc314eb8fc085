// Stand-in for BugsnagUnity.Payload.IEvent (Bugsnag error-reporting service for Unity).
using System.Collections.Generic;

namespace BugsnagUnity.Payload
{
    public interface IEvent
    {
        List<IError> Errors { get; }
        string GroupingHash { get; set; }
        User GetUser();
        object GetMetadata(string section, string key);
    }
}
