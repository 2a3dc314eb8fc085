// Stand-in for UnityEngine.YieldInstruction (Unity engine): what a coroutine waits for.
namespace UnityEngine
{
    public class YieldInstruction
    {
        /// <summary>True while a coroutine yielding this must keep waiting.</summary>
        internal virtual bool KeepWaiting => false;
    }
}
