// Stand-in for UnityEngine.GUI (Unity engine): immediate-mode UI, nothing is drawn.
namespace UnityEngine
{
    public static class GUI
    {
        public static void Box(Rect position, string text)
        {
        }
    }
}
