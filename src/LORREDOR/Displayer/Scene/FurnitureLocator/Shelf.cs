/*
 * Holds one shelf of a Furniture: its transform, its mesh for downward raycasts, a world-space
 * detection box, and a reference point in the furniture's frame used to order shelves. It also
 * holds the Nodes that the furniture walk files under it. SortNodesList orders a node list by
 * height, then sideways, then depth, as seen in the furniture's orientation. TransformExtension
 * adds a bounds union over enabled renderers and the breadth-first name search used to find shelf
 * transforms.
 */
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.Utils;

namespace LORREDOR.Displayer.Scene.FurnitureLocator
{
    /// <summary>
    /// This class is associated to a shelf object
    /// and contains all its children node items
    /// </summary>
    public class Shelf
    {
        public Bounds DetectionBoundsWorld { get; private set; }

        public List<Node> Nodes { get; private set; } = null;
        public Transform Transform { get; private set; }
        public Transform FurnitureTransform { get; private set; }
        public Vector3 PositionInFurniture { get; private set; }
        public Mesh Mesh { get; }
        private Furniture Furniture { get; }
        public string ExternalId { get; }
        public string InternalId { get; }

        /// <summary>
        /// t must carry a MeshFilter and a Renderer; Furniture filters its candidates for this
        /// before building a Shelf.
        /// </summary>
        public Shelf(Transform t, Furniture furniture, string externalId = null, string internalId = null)
        {
            this.Transform = t;
            this.ExternalId = externalId;
            this.InternalId = internalId;
            this.Furniture = furniture;
            this.FurnitureTransform = this.Furniture.RootNode.transform;
            this.Mesh = t.GetComponent<MeshFilter>().sharedMesh;
            this.Nodes = new List<Node>();

            // HEURISTIC
            // Compute the detection bounds in world space
            // We add a little height to handle superpositions
            var rendererBounds = t.GetComponent<Renderer>().bounds;
            var detectionBounds = rendererBounds;
            // Extents grow by 0.01 on y only, so the box becomes 2 cm taller. Example: extents
            // (0.5, 0.02, 0.3) become (0.5, 0.03, 0.3).
            detectionBounds.extents = rendererBounds.extents + (Vector3.up * 0.01f);
            this.DetectionBoundsWorld = detectionBounds;

            // Compute the shelf position in its furniture - take expand size in furniture local space
            var boundsInFurnitureReferenceFrame = t.GetHierarchicalBounds(this.FurnitureTransform, false);

            var localExpandSize = boundsInFurnitureReferenceFrame.extents.x * this.FurnitureTransform.right;
            var localBottomPos = boundsInFurnitureReferenceFrame.extents.y * this.FurnitureTransform.up;
            // Moves the centre left by the half width and up by the half height, along the
            // furniture's right and up axes. Example with an unrotated furniture: centre (1, 1, 0)
            // and extents (0.5, 0.02, 0.3) give (0.5, 1.02, 0).
            this.PositionInFurniture = boundsInFurnitureReferenceFrame.center - localExpandSize + localBottomPos;
        }

        /// <summary>
        /// Nodes with equal names compare equal before any geometry. Otherwise the node higher
        /// along the shelf's up axis comes first. Within 1 cm, the one further left along right
        /// comes first, and within 1 cm again, the one with the smaller forward offset. Example:
        /// heights 0.300 and 0.305 differ by less than 0.01, so the right axis decides.
        /// </summary>
        int CompareItemsByPosition(Node n1, Node n2)
        {
            Vector3 worldPos = this.Transform.position;
            if (n1.name.Equals(n2.name))
            {
                return 0;
            }
            float item1ProjDistance = Vector3.Dot(n1.transform.position - worldPos, this.Transform.up);
            float item2ProjDistance = Vector3.Dot(n2.transform.position - worldPos, this.Transform.up);

            int result = 0;

            if (Mathf.Abs(item1ProjDistance - item2ProjDistance) >= 0.01f)
            {
                result = -1 * item1ProjDistance.CompareTo(item2ProjDistance);
            }

            if (result == 0)
            {
                item1ProjDistance = Vector3.Dot(n1.transform.position - worldPos, this.Transform.right);
                item2ProjDistance = Vector3.Dot(n2.transform.position - worldPos, this.Transform.right);

                if (Mathf.Abs(item1ProjDistance - item2ProjDistance) >= 0.01f)
                {
                    result = item1ProjDistance.CompareTo(item2ProjDistance);
                }

                if (result == 0)
                {
                    item1ProjDistance = Vector3.Dot(n1.transform.position - worldPos, this.Transform.forward);
                    item2ProjDistance = Vector3.Dot(n2.transform.position - worldPos, this.Transform.forward);

                    if (Mathf.Abs(item1ProjDistance - item2ProjDistance) >= 0.01f)
                    {
                        result = item1ProjDistance.CompareTo(item2ProjDistance);
                    }
                }
            }

            return result;
        }

        public void SortNodesList(List<Node> nodes)
        {
            // Push Temporary Rotation
            var savedShelfRotation = this.Transform.rotation;
            // Aligning the shelf with the furniture makes the shelf's up, right and forward axes
            // match the furniture's during the comparison. The original rotation is put back after
            // sorting.
            this.Transform.rotation = this.FurnitureTransform.rotation;
            nodes.Sort(this.CompareItemsByPosition);
            this.Transform.rotation = savedShelfRotation;
        }
    }

    public static class TransformExtension
    {
        /// <summary>
        /// Unions the world bounds of enabled renderers on t and its children. Returns false and a
        /// default Bounds when none is enabled. The first enabled renderer seeds the box, so the
        /// origin is not pulled in.
        /// </summary>
        public static bool ActiveMeshRendererBounds(this Transform t, out Bounds bounds)
        {
            var renderers = t.GetComponentsInChildren<Renderer>();
            bounds = new Bounds();
            var hasFoundABound = false;
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i].enabled)
                {
                    if (!hasFoundABound)
                    {
                        bounds = renderers[i].bounds;
                    }
                    bounds.Encapsulate(renderers[i].bounds);
                    hasFoundABound = true;
                }
            }
            return hasFoundABound;
        }

        /// <summary>
        /// Visits root and all its descendants breadth-first, root included. Each name is
        /// lowercased and must contain name, so a mixed-case argument never matches. Results come
        /// in visiting order, shallowest first.
        /// </summary>
        public static List<Transform> ChildrenByName(this Transform root, string name)
        {
            Queue<Transform> queue = new Queue<Transform>();
            List<Transform> ret = new List<Transform>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                Transform current = queue.Dequeue();
                if (current.name.ToLower().Contains(name))
                {
                    ret.Add(current);
                }
                for (int i = 0; i < current.childCount; i++)
                {
                    queue.Enqueue(current.GetChild(i));
                }
            }
            return ret;
        }
    }
}
