// Stand-in for UnityEngine.Playables.PlayableGraph and DirectorUpdateMode (Unity engine): validity only, no animation is evaluated.
namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        private bool m_valid;

        public static PlayableGraph Create() => new PlayableGraph { m_valid = true };

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public bool IsValid() => m_valid;

        public void Destroy() => m_valid = false;
    }

    public enum DirectorUpdateMode
    {
        GameTime = 1
    }
}
