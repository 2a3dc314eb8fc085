// Stand-in for a BugsnagUnity.Payload error (Bugsnag error-reporting service for Unity): an exception and its stack frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BugsnagUnity.Payload
{
    internal class Error : IError
    {
        public string ErrorMessage { get; }
        public List<IStackframe> Stacktrace { get; } = new List<IStackframe>();

        public Error(Exception exception)
        {
            // ErrorMessage holds the exception's type name and message joined; the Bugsnag library
            // keeps the type name in ErrorClass and only the message in ErrorMessage.
            ErrorMessage = exception.GetType().Name + ": " + exception.Message;
            foreach (var frame in new StackTrace(exception, true).GetFrames())
            {
                var method = frame.GetMethod();
                int line = frame.GetFileLineNumber();
                Stacktrace.Add(new Stackframe
                {
                    File = frame.GetFileName(),
                    LineNumber = line > 0 ? line : (int?)null,
                    Method = method == null ? null : method.DeclaringType + "." + method.Name
                });
            }
        }
    }
}
