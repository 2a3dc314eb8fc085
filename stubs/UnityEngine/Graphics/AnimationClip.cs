// Stand-in for UnityEngine.AnimationClip (Unity engine): its curves are not evaluated.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public bool isLooping { get; internal set; }

        public float length { get; internal set; }
    }
}
