// Stand-in for UnityEngine.Screen (Unity engine): a screen size and dpi the host may set.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static float dpi { get; set; } = 96f;
    }
}
