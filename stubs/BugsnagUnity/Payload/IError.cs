// Stand-in for BugsnagUnity.Payload.IError (Bugsnag error-reporting service for Unity).
using System.Collections.Generic;

namespace BugsnagUnity.Payload
{
    public interface IError
    {
        string ErrorMessage { get; }
        List<IStackframe> Stacktrace { get; }
    }
}
