// Stand-in for UnityEngine.MeshFilter (Unity engine): holds the mesh of a game object.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh m_mesh;
        private bool m_instanced;

        public Mesh sharedMesh
        {
            get => m_mesh;
            set
            {
                m_mesh = value;
                m_instanced = false;
            }
        }

        /// <summary>As in Unity, the first use gives this filter its own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_mesh != null && !m_instanced)
                {
                    var copy = new Mesh { name = m_mesh.name + " Instance" };
                    copy.CopyFrom(m_mesh);
                    m_mesh = copy;
                    m_instanced = true;
                }
                return m_mesh;
            }
            set
            {
                m_mesh = value;
                m_instanced = true;
            }
        }
    }
}
