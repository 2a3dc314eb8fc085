// Stand-in for BugsnagUnity.Payload.IStackframe (Bugsnag error-reporting service for Unity).
namespace BugsnagUnity.Payload
{
    public interface IStackframe
    {
        string File { get; }
        int? LineNumber { get; }
        string Method { get; }
    }
}
