// Stand-in for UnityEngine.Graphics (Unity engine): GPU copies; nothing is drawn, the destination stays blank.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }
}
