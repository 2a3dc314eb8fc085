/*
 * Bounds and small value helpers. GetHierarchicalBounds walks every enabled renderer below a
 * transform, takes its mesh, and grows one min/max box with either every vertex or the eight
 * corners of the mesh bounds, each moved to world space and then to the optional reference frame.
 * The shared Encapsulate helper seeds the box with the first point, so no starting value skews the
 * result.
 */
using System;
using UnityEngine;

namespace LORREDOR.Utils
{
    public static class MiscUtils
    {
        /// <summary>
        /// World bounds of the enabled renderers below the transform.
        /// </summary>
        public static Bounds GetHierarchicalBounds(this Transform transform)
        {
            // Uses world space and the corner method.
            return GetHierarchicalBounds(transform, null, false);
        }

        /// <summary>
        /// Bounds of the enabled renderers below the transform, expressed in the reference frame (world when null).
        /// With useMeshVertices, every vertex is transformed (tight bounds), otherwise the corners of the mesh bounds.
        /// </summary>
        public static Bounds GetHierarchicalBounds(this Transform transform, Transform referenceFrame, bool useMeshVertices)
        {
            // min and max mean nothing until found is true; Encapsulate sets all three on the
            // first point.
            bool found = false;
            Vector3 min = Vector3.zero;
            Vector3 max = Vector3.zero;

            // Includes the transform's own renderers; renderers on inactive GameObjects are not
            // returned by this overload.
            Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (!renderer.enabled)
                {
                    continue;
                }

                // Only skinned mesh renderers and renderers beside a MeshFilter yield a mesh; the
                // shared mesh as stored is used, not a current skinned pose.
                Mesh mesh = GetRendererMesh(renderer);
                if (mesh == null)
                {
                    continue;
                }

                Transform meshTransform = renderer.transform;
                if (useMeshVertices)
                {
                    // Reading mesh.vertices copies the array, so this mode costs one copy and one
                    // transform per vertex.
                    Vector3[] vertices = mesh.vertices;
                    for (int v = 0; v < vertices.Length; v++)
                    {
                        Encapsulate(ToFrame(meshTransform.TransformPoint(vertices[v]), referenceFrame), ref found, ref min, ref max);
                    }
                }
                else
                {
                    // Corners can give a looser box than the vertices, more so when the mesh is
                    // rotated relative to the reference frame.
                    EncapsulateMeshBounds(mesh, meshTransform, referenceFrame, ref found, ref min, ref max);
                }
            }

            if (!found)
            {
                // With no usable renderer, the result is an empty box at the transform's position
                // in the requested frame.
                return new Bounds(ToFrame(transform.position, referenceFrame), Vector3.zero);
            }

            Bounds bounds = new Bounds();
            bounds.SetMinMax(min, max);
            return bounds;
        }

        /// <summary>
        /// Grows min/max by the 8 corners of the mesh bounds, expressed in the reference frame (world when null).
        /// </summary>
        public static void EncapsulateMeshBounds(Mesh mesh, Transform meshTransform, Transform referenceFrame, ref bool found, ref Vector3 min, ref Vector3 max)
        {
            Bounds meshBounds = mesh.bounds;
            Vector3 c = meshBounds.center;
            Vector3 e = meshBounds.extents;
            // The three low bits of corner pick the sign on each axis: bit 0 for x, bit 1 for y,
            // bit 2 for z; corner 5 (binary 101) is +x, -y, +z.
            for (int corner = 0; corner < 8; corner++)
            {
                Vector3 p = new Vector3(
                    c.x + ((corner & 1) == 0 ? -e.x : e.x),
                    c.y + ((corner & 2) == 0 ? -e.y : e.y),
                    c.z + ((corner & 4) == 0 ? -e.z : e.z));
                Encapsulate(ToFrame(meshTransform.TransformPoint(p), referenceFrame), ref found, ref min, ref max);
            }
        }

        public static long CurrentTimeToUnixTimestamp()
        {
            // Whole seconds since the Unix epoch, in UTC.
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static bool IsNaN(Vector3 vector)
        {
            return float.IsNaN(vector.x) || float.IsNaN(vector.y) || float.IsNaN(vector.z);
        }

        private static Mesh GetRendererMesh(Renderer renderer)
        {
            SkinnedMeshRenderer skinnedMeshRenderer = renderer as SkinnedMeshRenderer;
            if (skinnedMeshRenderer != null)
            {
                return skinnedMeshRenderer.sharedMesh;
            }

            MeshFilter meshFilter = renderer.GetComponent<MeshFilter>();
            return meshFilter != null ? meshFilter.sharedMesh : null;
        }

        private static Vector3 ToFrame(Vector3 worldPoint, Transform referenceFrame)
        {
            // InverseTransformPoint undoes the frame's position, rotation and scale.
            return referenceFrame != null ? referenceFrame.InverseTransformPoint(worldPoint) : worldPoint;
        }

        private static void Encapsulate(Vector3 point, ref bool found, ref Vector3 min, ref Vector3 max)
        {
            if (!found)
            {
                min = point;
                max = point;
                found = true;
                return;
            }
            // Component-wise, so the box stays axis-aligned in the chosen frame.
            min = Vector3.Min(min, point);
            max = Vector3.Max(max, point);
        }
    }
}
