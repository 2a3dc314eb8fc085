// Stand-in for UnityEngine.Texture2D (Unity engine): real pixels (bottom row first), PNG/JPG read through StbImageSharp, written through StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Pixels are stored as one Color32 per texel, bottom row first: LoadImage flips the top-down
    /// rows the decoder gives, and EncodeToPNG flips them back. A side below one becomes one. A mip
    /// chain counts 1 + floor(log2 of the larger side), e.g. 9 for 256 by 100, but only one level
    /// is stored. Compress does nothing here, unlike Unity, which compresses. Apply only clears
    /// readability, and reads still work afterwards.
    /// </summary>
    public class Texture2D : Texture
    {
        private Color32[] m_pixels;
        private bool m_readable = true;

        public TextureFormat format { get; private set; }

        public override bool isReadable => m_readable;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false)
        {
            Init(width, height, textureFormat, mipChain);
        }

        private void Init(int w, int h, TextureFormat textureFormat, bool mipChain)
        {
            width = Math.Max(1, w);
            height = Math.Max(1, h);
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(width, height), 2)) : 1;
            m_pixels = new Color32[width * height];
        }

        public Color GetPixel(int x, int y)
        {
            x = Wrap(x, width);
            y = Wrap(y, height);
            return m_pixels[y * width + x];
        }

        private int Wrap(int i, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                return ((i % size) + size) % size;
            }
            return Math.Clamp(i, 0, size - 1);
        }

        public Color32[] GetPixels32() => (Color32[])m_pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != m_pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of data available in the source array.");
            }
            m_pixels = (Color32[])colors.Clone();
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable)
            {
                m_readable = false;
            }
        }

        public void Compress(bool highQuality)
        {
        }

        /// <summary>Reads from the active render target; nothing is drawn, so the read area becomes blank (opaque in a format without alpha).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = destY; y < destY + h && y < height; y++)
            {
                for (int x = destX; x < destX + w && x < width; x++)
                {
                    if (x >= 0 && y >= 0)
                    {
                        m_pixels[y * width + x] = new Color32(0, 0, 0, format == TextureFormat.RGB24 ? (byte)255 : (byte)0);
                    }
                }
            }
        }

        /// <summary>Replaces the texture with a PNG or JPG image; false when the data cannot be read.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Init(image.Width, image.Height, TextureFormat.RGBA32, mipmapCount > 1);
            for (int y = 0; y < height; y++)
            {
                int src = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++)
                {
                    int i = src + x * 4;
                    m_pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(TopDownBytes(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        private byte[] TopDownBytes()
        {
            var bytes = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int dst = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = m_pixels[y * width + x];
                    int i = dst + x * 4;
                    bytes[i] = c.r;
                    bytes[i + 1] = c.g;
                    bytes[i + 2] = c.b;
                    bytes[i + 3] = c.a;
                }
            }
            return bytes;
        }
    }
}
