/*
 * Colliders add themselves to a static registry when they wake. The instance RayCast walks that
 * registry, skips colliders that are disabled, inactive, outside the layer mask or on an inactive
 * NodeObject, and keeps the nearest hit. Each mesh test moves the ray into the mesh's local space
 * and rejects it early with a slab test against the local bounds. It then checks every triangle
 * and returns a world-space point and a normal turned to face the ray.
 */
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Utils;

/// <summary>
/// Ray casts against the triangles of the scene's CustomMeshColliders, filtered by layer mask.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Managers/Collision manager")]
public class CollisionManager : MonoBehaviour
{
    /// <summary>
    /// Static, so the registry can fill before any manager exists. Destroyed colliders are dropped
    /// lazily during ray casts.
    /// </summary>
    private static readonly List<CustomMeshCollider> s_colliders = new List<CustomMeshCollider>();

    private static CollisionManager m_instance;
    public static CollisionManager GetInstance() { return m_instance; }

    public virtual void Awake()
    {
        // A second manager destroys only its own component, and the registered instance is kept.
        if (m_instance != null && m_instance != this)
        {
            Logger.LogError("Collision manager must be a singleton!\n");
            Destroy(this);
            return;
        }

        m_instance = this;

        Logger.Log("Collision manager initialized\n", Logger.DebugMask.Managers);
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    internal static void RegisterCollider(CustomMeshCollider collider)
    {
        if (!s_colliders.Contains(collider))
        {
            s_colliders.Add(collider);
        }
    }

    internal static void UnregisterCollider(CustomMeshCollider collider)
    {
        s_colliders.Remove(collider);
    }

    /// <summary>
    /// Nearest hit along the ray among the active colliders whose layer is in the mask.
    /// </summary>
    public bool RayCast(Ray ray, out CustomRaycastHit hit, float maxDistance, int layerMask, bool cullBackFaces = false)
    {
        hit = new CustomRaycastHit();
        hit.distance = float.PositiveInfinity;
        bool found = false;

        // Iterates backwards so that RemoveAt on a destroyed entry does not skip the next
        // collider.
        for (int i = s_colliders.Count - 1; i >= 0; i--)
        {
            CustomMeshCollider collider = s_colliders[i];
            if (collider == null)
            {
                s_colliders.RemoveAt(i);
                continue;
            }

            // The layer test checks one bit of the mask: layer 8, for example, tests bit 256.
            if (!collider.enabled || !collider.gameObject.activeInHierarchy || ((1 << collider.gameObject.layer) & layerMask) == 0)
            {
                continue;
            }

            NodeObject nodeObject = collider.GetComponent<NodeObject>();
            if (nodeObject != null && !nodeObject.IsActive)
            {
                continue;
            }

            Mesh mesh = collider.Mesh;
            if (mesh == null)
            {
                continue;
            }

            MathUtils.Triangle3InterInfo info;
            // Passing the best distance so far as the limit means a later mesh can only report a
            // closer hit, so the result is the nearest overall. Hits at equal distance go to the
            // collider tested later.
            float limit = Mathf.Min(maxDistance, hit.distance);
            if (RayCast(mesh, collider.transform, ray, out info, limit, cullBackFaces))
            {
                hit.distance = info.distance;
                hit.point = info.point;
                hit.normal = info.normal;
                hit.collider = collider;
                found = true;
            }
        }

        return found;
    }

    /// <summary>
    /// Nearest intersection of the ray with the mesh placed by the transform, within maxDistance.
    /// </summary>
    public static bool RayCast(Mesh mesh, Transform transform, Ray ray, out MathUtils.Triangle3InterInfo info, float maxDistance)
    {
        return RayCast(mesh, transform, ray, out info, maxDistance, false);
    }

    private static bool RayCast(Mesh mesh, Transform transform, Ray ray, out MathUtils.Triangle3InterInfo info, float maxDistance, bool cullBackFaces)
    {
        info = new MathUtils.Triangle3InterInfo();
        if (mesh == null || transform == null)
        {
            return false;
        }

        // Mapping origin plus the unit world direction through the inverse transform keeps the ray
        // parameter the same in both spaces, even under scaling. This lets the local slab and
        // triangle tests compare directly with maxDistance in world units, and lets the world hit
        // point be rebuilt from the same distance.
        Vector3 worldDirection = ray.direction.normalized;
        Vector3 localOrigin = transform.InverseTransformPoint(ray.origin);
        Vector3 localDirection = transform.InverseTransformPoint(ray.origin + worldDirection) - localOrigin;

        if (!IntersectsBounds(mesh.bounds, localOrigin, localDirection, maxDistance))
        {
            return false;
        }

        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;
        float nearest = maxDistance;
        int nearestTriangle = -1;
        // The condition t + 2 < Length ignores a trailing incomplete triangle. Using <= lets a
        // later triangle at equal distance replace an earlier one.
        for (int t = 0; t + 2 < triangles.Length; t += 3)
        {
            float distance;
            if (MathUtils.RayTriangleIntersection(localOrigin, localDirection, vertices[triangles[t]], vertices[triangles[t + 1]], vertices[triangles[t + 2]], cullBackFaces, out distance)
                && distance <= nearest)
            {
                nearest = distance;
                nearestTriangle = t;
            }
        }

        if (nearestTriangle < 0)
        {
            return false;
        }

        Vector3 v0 = transform.TransformPoint(vertices[triangles[nearestTriangle]]);
        Vector3 v1 = transform.TransformPoint(vertices[triangles[nearestTriangle + 1]]);
        Vector3 v2 = transform.TransformPoint(vertices[triangles[nearestTriangle + 2]]);
        // The normal is rebuilt from world-space vertices, so scaling does not skew it. It is then
        // flipped if needed so it faces against the ray.
        Vector3 normal = Vector3.Cross(v1 - v0, v2 - v0).normalized;
        if (Vector3.Dot(normal, worldDirection) > 0f)
        {
            normal = -normal;
        }

        info.distance = nearest;
        info.point = ray.origin + nearest * worldDirection;
        info.normal = normal;
        return true;
    }

    /// <summary>
    /// A slab test on the local axis-aligned box, clipped to [0, maxDistance]. Each axis narrows
    /// the entry-exit interval, and an empty interval means a miss. Example: origin x=-2, direction
    /// x=1 and box x in [-1,1] give t from 1 to 3.
    /// </summary>
    private static bool IntersectsBounds(Bounds bounds, Vector3 origin, Vector3 direction, float maxDistance)
    {
        Vector3 min = bounds.min;
        Vector3 max = bounds.max;
        float tMin = 0f;
        float tMax = maxDistance;
        for (int axis = 0; axis < 3; axis++)
        {
            // A ray parallel to an axis never crosses that slab, so it can only hit if its origin
            // already lies inside the slab, within a small tolerance.
            if (Mathf.Abs(direction[axis]) < 1e-12f)
            {
                if (origin[axis] < min[axis] - 1e-6f || origin[axis] > max[axis] + 1e-6f)
                {
                    return false;
                }
                continue;
            }

            float t1 = (min[axis] - origin[axis]) / direction[axis];
            float t2 = (max[axis] - origin[axis]) / direction[axis];
            if (t1 > t2)
            {
                float swap = t1;
                t1 = t2;
                t2 = swap;
            }
            tMin = Mathf.Max(tMin, t1);
            tMax = Mathf.Min(tMax, t2);
            if (tMin > tMax + 1e-6f)
            {
                return false;
            }
        }
        return true;
    }
}
