// Stand-in for UnityEngine.RenderTexture (Unity engine): a GPU target; nothing is drawn, so it holds no pixels.
namespace UnityEngine
{
    /// <summary>
    /// Depth, format and read-write mode are ignored, and GetTemporary always allocates a new
    /// texture instead of reusing released ones from a pool as Unity does.
    /// </summary>
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (active == temp)
            {
                active = null;
            }
        }
    }
}
