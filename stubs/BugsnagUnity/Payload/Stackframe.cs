// Stand-in for a BugsnagUnity.Payload stack frame (Bugsnag error-reporting service for Unity).
namespace BugsnagUnity.Payload
{
    internal class Stackframe : IStackframe
    {
        public string File { get; set; }
        public int? LineNumber { get; set; }
        public string Method { get; set; }
    }
}
