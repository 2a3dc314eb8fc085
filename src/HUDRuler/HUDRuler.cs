using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A measure between two points attached to scene nodes.
/// </summary>
public class HUDRuler : MonoBehaviour
{
    public class RulerPoint
    {
        public Transform transform;
        public Vector3 approxSurfaceNormal;
        public Vector3 measureDrawingLocalOffset;
        public Vector3[] surfaceNormals;
        public CustomMeshCollider parentMeshCollider;
        public int vertexId1 = -1;
        public int vertexId2 = -1;

        public Vector3 Position
        {
            get { return transform.position; }
        }

        public Node ParentNode
        {
            get { return transform.parent != null ? transform.parent.GetComponent<Node>() : null; }
        }
    }

    /// <summary>
    /// Registry of live rulers by id. CreateRuler adds entries; Destroy and OnDestroy remove them.
    /// ShowRulers and references resolve through it.
    /// </summary>
    private static readonly Dictionary<int, HUDRuler> m_rulers = new Dictionary<int, HUDRuler>();
    private static bool m_showRulers = true;

    private int m_id;
    private bool m_isDeleted;
    private HUDRulerReference m_reference;
    private readonly RulerPoint m_startPoint = new RulerPoint();
    private readonly RulerPoint m_endPoint = new RulerPoint();

    public static int MaxRulerInternalId { get; set; }

    public static bool ShowRulers
    {
        get { return m_showRulers; }
        set
        {
            m_showRulers = value;
            foreach (HUDRuler ruler in m_rulers.Values)
            {
                ruler.RefreshVisibility();
            }
        }
    }

    public int Id
    {
        get { return m_id; }
    }

    public HUDRulerReference Reference
    {
        get { return m_reference; }
    }

    public RulerPoint StartPoint
    {
        get { return m_startPoint; }
    }

    public RulerPoint EndPoint
    {
        get { return m_endPoint; }
    }

    public bool IsMeasureDrawing { get; set; }

    public bool IsDeleted
    {
        get { return m_isDeleted; }
        set
        {
            // Deleting only hides the ruler, so it can be shown again by clearing the flag.
            m_isDeleted = value;
            RefreshVisibility();
        }
    }

    public static HUDRuler GetRuler(int id)
    {
        HUDRuler ruler;
        return m_rulers.TryGetValue(id, out ruler) ? ruler : null;
    }

    public static IEnumerable<HUDRuler> GetAll()
    {
        // Returns a copy, so callers can create or destroy rulers while iterating.
        return new List<HUDRuler>(m_rulers.Values);
    }

    public static HUDRuler Create(int id, Vector3 startWorldPosition, Transform startParent, Vector3 endWorldPosition, Transform endParent)
    {
        HUDRuler ruler = CreateRuler(id);
        if (ruler == null)
        {
            return null;
        }
        ruler.SetPoint(ruler.m_startPoint, startWorldPosition, startParent, Vector3.zero);
        ruler.SetPoint(ruler.m_endPoint, endWorldPosition, endParent, Vector3.zero);
        return ruler;
    }

    public static HUDRuler Create(int id,
        Vector3 start, Vector3 startNormal, Node startParent, CustomMeshCollider startMeshCollider, int startVertexId1, int startVertexId2,
        Vector3 end, Vector3 endNormal, Node endParent, CustomMeshCollider endMeshCollider, int endVertexId1, int endVertexId2)
    {
        HUDRuler ruler = CreateRuler(id);
        if (ruler == null)
        {
            return null;
        }
        ruler.SetPoint(ruler.m_startPoint, start, startParent != null ? startParent.Transform : null, startNormal);
        ruler.m_startPoint.parentMeshCollider = startMeshCollider;
        ruler.m_startPoint.vertexId1 = startVertexId1;
        ruler.m_startPoint.vertexId2 = startVertexId2;
        ruler.SetPoint(ruler.m_endPoint, end, endParent != null ? endParent.Transform : null, endNormal);
        ruler.m_endPoint.parentMeshCollider = endMeshCollider;
        ruler.m_endPoint.vertexId1 = endVertexId1;
        ruler.m_endPoint.vertexId2 = endVertexId2;
        return ruler;
    }

    private static HUDRuler CreateRuler(int id)
    {
        // A negative id asks for a fresh one, one above the highest id seen so far. For example, a
        // maximum of 7 gives 8.
        if (id < 0)
        {
            id = MaxRulerInternalId + 1;
        }
        // A duplicate id logs an error and yields null, and both Create overloads then return
        // null.
        if (m_rulers.ContainsKey(id))
        {
            Logger.LogError("A ruler with id " + id + " already exists\n");
            return null;
        }
        // Explicit ids also raise the counter, so later generated ids never reuse them.
        MaxRulerInternalId = Mathf.Max(MaxRulerInternalId, id);

        HUDRuler ruler = new GameObject("ruler_" + id).AddComponent<HUDRuler>();
        ruler.m_id = id;
        ruler.m_reference = new HUDRulerReference(id);
        m_rulers.Add(id, ruler);
        // Applies the current ShowRulers state to the new ruler.
        ruler.RefreshVisibility();
        return ruler;
    }

    private void SetPoint(RulerPoint point, Vector3 worldPosition, Transform parent, Vector3 normal)
    {
        if (point.transform == null)
        {
            // Point objects are created on the first SetPoint and named after the ruler object.
            point.transform = new GameObject(name + (point == m_startPoint ? "_start" : "_end")).transform;
        }
        // With no parent the point hangs under the ruler. The world position is then set
        // explicitly, whatever the parent.
        point.transform.SetParent(parent != null ? parent : transform, true);
        point.transform.position = worldPosition;
        point.approxSurfaceNormal = normal;
    }

    public void SetEndPoint(Vector3 worldPosition, Vector3 normal)
    {
        // Requires a prior SetPoint, as done by Create; before that the end transform is null.
        m_endPoint.transform.position = worldPosition;
        m_endPoint.approxSurfaceNormal = normal;
    }

    public void SetMeasureDrawingData(Vector3 startMeasureDrawingLocalOffset, Vector3 endMeasureDrawingLocalOffset)
    {
        m_startPoint.measureDrawingLocalOffset = startMeasureDrawingLocalOffset;
        m_endPoint.measureDrawingLocalOffset = endMeasureDrawingLocalOffset;
        IsMeasureDrawing = true;
    }

    public void DisableMeasureDrawing()
    {
        IsMeasureDrawing = false;
    }

    private void RefreshVisibility()
    {
        bool visible = m_showRulers && !m_isDeleted;
        gameObject.SetActive(visible);
        // Points may be parented to scene nodes rather than to the ruler, so deactivating the
        // ruler object does not hide them; each point is toggled itself.
        foreach (RulerPoint point in new[] { m_startPoint, m_endPoint })
        {
            if (point.transform != null)
            {
                point.transform.gameObject.SetActive(visible);
            }
        }
    }

    private void OnDestroy()
    {
        HUDRuler registered;
        // Removes the entry only if it still maps to this instance. The object cast compares
        // references and skips Unity's overloaded equality.
        if (m_rulers.TryGetValue(m_id, out registered) && (object)registered == this)
        {
            m_rulers.Remove(m_id);
        }
    }

    public void Destroy()
    {
        m_rulers.Remove(m_id);
        // Points can live under other transforms, so they are not destroyed along with the ruler
        // object and must be destroyed here.
        foreach (RulerPoint point in new[] { m_startPoint, m_endPoint })
        {
            if (point.transform != null)
            {
                Destroy(point.transform.gameObject);
            }
        }
        Destroy(gameObject);
    }
}
