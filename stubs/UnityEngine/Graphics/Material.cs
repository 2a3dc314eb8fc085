// Stand-in for UnityEngine.Material (Unity engine): shader properties kept in dictionaries, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each colour, float, texture and vector in a dictionary by property name, and the copy
    /// constructor duplicates those dictionaries; no shader ever reads them.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            m_colors = new Dictionary<string, Color>(source.m_colors);
            m_floats = new Dictionary<string, float>(source.m_floats);
            m_textures = new Dictionary<string, Texture>(source.m_textures);
            m_vectors = new Dictionary<string, Vector4>(source.m_vectors);
        }

        public Color color
        {
            get => m_colors.TryGetValue("_Color", out Color c) ? c : Color.white;
            set => m_colors["_Color"] = value;
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        /// <summary>
        /// True only for names already set on this material, whereas Unity answers from the
        /// shader's declared properties.
        /// </summary>
        public bool HasProperty(string name)
        {
            return m_colors.ContainsKey(name) || m_floats.ContainsKey(name) || m_textures.ContainsKey(name) || m_vectors.ContainsKey(name);
        }

        public void SetFloat(string name, float value) => m_floats[name] = value;

        public Texture GetTexture(string name) => m_textures.TryGetValue(name, out Texture t) ? t : null;

        public void SetTexture(string name, Texture value) => m_textures[name] = value;

        public void SetVector(string name, Vector4 value) => m_vectors[name] = value;
    }
}
