// Stand-in for UnityEngine.Texture (Unity engine): size and sampling settings.
namespace UnityEngine
{
    /// <summary>
    /// Holds size and sampling settings only, no GPU data.
    /// </summary>
    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public int anisoLevel { get; set; } = 1;

        public int mipmapCount { get; protected set; } = 1;

        public virtual bool isReadable => false;
    }
}
