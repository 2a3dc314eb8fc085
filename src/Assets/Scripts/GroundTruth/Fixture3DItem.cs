/*
 * Reads the bay and shelf layout from a 3D fixture's visual representation. GetShelvesByBayIndex
 * finds the tag_g2dmapping child of the representation root and maps each bay child whose name
 * carries an integer index to the shelves beneath it. Shelf records each shelf's placement and its
 * mesh size scaled to world space.
 */
using System.Collections.Generic;
using UnityEngine;

public class Fixture3DItem : Item
{
    /// <summary>
    /// A snapshot taken at construction, so later moves of the transform are not reflected; it
    /// throws when the shelf has no MeshFilter.
    /// </summary>
    public class Shelf
    {
        public Vector3 Position { get; private set; }
        public Vector3 PositionInBay { get; private set; }
        public Quaternion Rotation { get; private set; }
        public Vector3 Size { get; private set; }

        public Shelf(Transform shelfTransform)
        {
            Position = shelfTransform.position;
            PositionInBay = shelfTransform.localPosition;
            Rotation = shelfTransform.rotation;
            MeshFilter shelfMeshFilter = shelfTransform.GetComponent<MeshFilter>();
            if (shelfMeshFilter != null)
            {
                // Mesh bounds are in local space, so they are scaled by lossyScale: bounds of (1,
                // 0.1, 0.5) under a scale of (2, 1, 1) give (2, 0.1, 0.5).
                Vector3 shelfSize = shelfMeshFilter.sharedMesh.bounds.size;
                shelfSize.Scale(shelfTransform.lossyScale);
                Size = shelfSize;
            }
            else
            {
                throw new System.Exception("Shelf Transform does not have a MeshFilter (" + shelfTransform.name + ")");
            }
        }
    }

    /// <summary>
    /// Returns an empty dictionary when there is no representation root or no tag_g2dmapping child;
    /// only the first such child, matched case-insensitively, is read.
    /// </summary>
    public Dictionary<int, List<Shelf>> GetShelvesByBayIndex()
    {
        Dictionary<int, List<Shelf>> bayIndexToShelvesMapping = new Dictionary<int, List<Shelf>>();

        if (VisualRepresentation?.Root == null)
        {
            return bayIndexToShelvesMapping;
        }

        // 'TAG_G2DMAPPING' not an item prefix with previous fixture creation software
        Transform tagG2DMapping = null;
        foreach (Transform transform in VisualRepresentation.Root)
        {
            if (transform.name.ToLower().Equals("tag_g2dmapping"))
            {
                tagG2DMapping = transform;
                break;
            }
        }

        if (tagG2DMapping == null)
        {
            return bayIndexToShelvesMapping;
        }

        foreach (Transform bayTransform in tagG2DMapping)
        {
            string[] bayTransformNameSplit = bayTransform.name.Split('_');
            int bayIndex;

            // 'Bay_0' with previous fixture creation software
            if (bayTransformNameSplit != null &&
                bayTransformNameSplit.Length >= 2 &&
                bayTransformNameSplit[0].ToLower().Equals("bay"))
            {
                // Names like "Bay_3" or "bay_3_extra" yield index 3, and a non-integer second part
                // skips the bay. Two bays that parse to the same index make Dictionary.Add throw.
                if (int.TryParse(bayTransformNameSplit[1], out bayIndex))
                {
                    bayIndexToShelvesMapping.Add(bayIndex, CreateShelvesFromBayTransform(bayTransform));
                }
            }
        }

        return bayIndexToShelvesMapping;
    }

    private List<Shelf> CreateShelvesFromBayTransform(Transform bayTransform)
    {
        List<Shelf> shelves = new List<Shelf>();
        foreach (Transform shelfTransform in bayTransform)
        {
            // 'Shelf_0-0' with previous fixture creation software
            if (shelfTransform.name.ToLower().StartsWith("shelf"))
            {
                // Any child whose lowercase name starts with "shelf" is taken in hierarchy order,
                // with the rest of the name unchecked. A shelf without a MeshFilter throws from
                // the Shelf constructor.
                shelves.Add(new Shelf(shelfTransform));
            }
        }

        return shelves;
    }
}
