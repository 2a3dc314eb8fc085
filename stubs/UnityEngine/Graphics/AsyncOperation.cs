// Stand-in for UnityEngine.AsyncOperation (Unity engine): loads finish at once.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
    }
}
