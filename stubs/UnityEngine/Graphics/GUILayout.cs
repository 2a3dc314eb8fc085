// Stand-in for UnityEngine.GUILayout (Unity engine): immediate-mode UI layout, nothing is drawn.
namespace UnityEngine
{
    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void Label(string text)
        {
        }
    }
}
