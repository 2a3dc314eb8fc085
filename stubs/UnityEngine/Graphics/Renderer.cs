// Stand-in for UnityEngine.Renderer (Unity engine): materials, flags and world bounds; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Each read or write of sharedMaterials copies the array. The first read of materials or
    /// material swaps in per-renderer copies named with " (Instance)", and setting either one
    /// counts as already copied. bounds transforms the eight corners of the mesh bounds and boxes
    /// them. With no mesh, it is a zero-size box at the position. Nothing is drawn.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] m_materials = new Material[0];
        private bool m_instanced;

        public bool enabled { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set
            {
                var mats = (Material[])m_materials.Clone();
                if (mats.Length == 0)
                {
                    mats = new Material[1];
                }
                mats[0] = value;
                m_materials = mats;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set
            {
                m_materials = value == null ? new Material[0] : (Material[])value.Clone();
                m_instanced = false;
            }
        }

        /// <summary>As in Unity, the first use gives this renderer its own copies of the shared materials.</summary>
        public Material[] materials
        {
            get
            {
                if (!m_instanced)
                {
                    var copies = new Material[m_materials.Length];
                    for (int i = 0; i < copies.Length; i++)
                    {
                        copies[i] = m_materials[i] == null ? null : new Material(m_materials[i]) { name = m_materials[i].name + " (Instance)" };
                    }
                    m_materials = copies;
                    m_instanced = true;
                }
                return (Material[])m_materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                m_instanced = true;
            }
        }

        public Material material
        {
            get
            {
                Material[] mats = materials;
                return mats.Length > 0 ? mats[0] : null;
            }
            set
            {
                sharedMaterial = value;
                m_instanced = true;
            }
        }

        protected virtual Mesh BoundsMesh
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }

        /// <summary>The mesh bounds carried to world space by the transform (axis-aligned box around the 8 corners).</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds local = mesh.bounds;
                Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
                Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        (i & 1) == 0 ? local.min.x : local.max.x,
                        (i & 2) == 0 ? local.min.y : local.max.y,
                        (i & 4) == 0 ? local.min.z : local.max.z);
                    Vector3 world = transform.TransformPoint(corner);
                    min = Vector3.Min(min, world);
                    max = Vector3.Max(max, world);
                }
                var result = new Bounds();
                result.SetMinMax(min, max);
                return result;
            }
        }
    }
}
