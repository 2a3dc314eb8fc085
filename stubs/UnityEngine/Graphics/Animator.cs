// Stand-in for UnityEngine.Animator and AnimatorCullingMode (Unity engine): settings only, no animation is evaluated.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public AnimatorCullingMode cullingMode { get; set; }

        public bool applyRootMotion { get; set; }
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0
    }
}
