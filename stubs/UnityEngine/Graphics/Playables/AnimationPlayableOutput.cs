// Stand-in for UnityEngine.Animations.AnimationPlayableOutput (Unity engine): the animator is not driven.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationPlayableOutput
    {
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) => new AnimationPlayableOutput();

        public void SetSourcePlayable(AnimationClipPlayable source)
        {
        }
    }
}
