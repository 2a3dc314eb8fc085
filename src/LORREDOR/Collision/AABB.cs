using UnityEngine;

namespace LORREDOR.Collision
{
    /// <summary>
    /// Axis aligned bounding box; invalid (empty) until something is encapsulated.
    /// </summary>
    public class AABB
    {
        private Vector3 m_min;
        private Vector3 m_max;

        /// <summary>
        /// An empty box reports zero here instead of values built from infinities.
        /// </summary>
        public Vector3 Center { get { return IsValid() ? 0.5f * (m_min + m_max) : Vector3.zero; } }
        public Vector3 Extents { get { return IsValid() ? 0.5f * (m_max - m_min) : Vector3.zero; } }
        public Vector3 Size { get { return IsValid() ? m_max - m_min : Vector3.zero; } }

        public AABB()
        {
            Reset();
        }

        public AABB(Bounds bounds)
        {
            SetMinMax(bounds.min, bounds.max);
        }

        public AABB(Vector3 min, Vector3 max)
        {
            SetMinMax(min, max);
        }

        public void Reset()
        {
            // The empty box has min at +infinity and max at -infinity, so IsValid is false and the
            // first Encapsulate sets both to that point.
            m_min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            m_max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            // Corners may come in any order and are sorted per axis. For example, (1,5,0) and
            // (3,2,4) give min (1,2,0) and max (3,5,4).
            m_min = Vector3.Min(min, max);
            m_max = Vector3.Max(min, max);
        }

        public bool IsValid()
        {
            return m_min.x <= m_max.x && m_min.y <= m_max.y && m_min.z <= m_max.z;
        }

        public void Encapsulate(Vector3 point)
        {
            m_min = Vector3.Min(m_min, point);
            m_max = Vector3.Max(m_max, point);
        }

        public void Encapsulate(AABB other)
        {
            // Encapsulating an empty box's infinite corners would stretch this one over all space,
            // so empty or null boxes are skipped.
            if (other == null || !other.IsValid())
            {
                return;
            }
            Encapsulate(other.m_min);
            Encapsulate(other.m_max);
        }

        public override string ToString()
        {
            return "AABB(min: " + m_min + ", max: " + m_max + ")";
        }
    }
}
