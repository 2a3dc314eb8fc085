// Stand-in for UnityEngine.Animations.AnimationClipPlayable (Unity engine): the clip is not evaluated.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable
    {
        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) => new AnimationClipPlayable();
    }
}
