/*
 * Dresses a mannequin with a rigid cloth mesh. TransferSkin first undoes any earlier transfer,
 * then maps every cloth vertex to its nearest mannequin vertex through the mannequin's k-d tree
 * and keeps the offset between them. It swaps the cloth's MeshRenderer for a SkinnedMeshRenderer
 * holding a private copy of the mesh. Each LateUpdate bakes the mannequin's current pose and moves
 * every cloth vertex to its nearest vertex plus the stored offset. Reset puts the original
 * renderer and materials back and clears the mannequin's visibility link; calling it with nothing
 * transferred only clears the fields.
 */
using UnityEngine;

/// <summary>
/// Dresses a mannequin: each cloth vertex follows the posed mannequin vertex nearest to it, keeping its offset.
/// </summary>
public class SkinTransfer : MonoBehaviour
{
    private AnimatedItem _mannequin;
    private SkinnedMeshRenderer _mannequinRenderer;
    private GameObject _cloth;
    private Material[] _clothMaterials;
    private int[] _nearestVertices;
    private Vector3[] _offsets;

    /// <summary>
    /// -1 while no cloth is attached.
    /// </summary>
    public int CurrentMannequinId { get; private set; } = -1;

    public SkinnedMeshRenderer SkinnedClothRenderer { get; private set; }

    public void TransferSkin(AnimatedItem mannequin, GameObject cloth)
    {
        // Restores any earlier cloth first, so a failed transfer below leaves nothing attached.
        Reset();

        SkinnedMeshRenderer mannequinRenderer = mannequin.AssetTransform.GetComponentInChildren<SkinnedMeshRenderer>();
        MeshFilter clothFilter = cloth.GetComponent<MeshFilter>();
        if (mannequinRenderer == null || mannequinRenderer.sharedMesh == null || clothFilter == null || clothFilter.sharedMesh == null)
        {
            Logger.LogError("Unable to transfer skin of mannequin " + mannequin.m_id + " to " + cloth.name + "\n");
            return;
        }

        if (mannequin.KDTree == null)
        {
            // The k-d tree is built once and then reused by later transfers to the same mannequin.
            mannequin.BuildKdTree();
        }

        _mannequin = mannequin;
        _mannequinRenderer = mannequinRenderer;
        _cloth = cloth;
        CurrentMannequinId = mannequin.m_id;

        Vector3[] mannequinVertices = mannequinRenderer.sharedMesh.vertices;
        Vector3[] clothVertices = clothFilter.sharedMesh.vertices;
        _nearestVertices = new int[clothVertices.Length];
        _offsets = new Vector3[clothVertices.Length];
        for (int i = 0; i < clothVertices.Length; i++)
        {
            // Moves the cloth vertex into the mannequin renderer's local space, the space of the
            // mannequin mesh vertices and of the offsets.
            Vector3 position = mannequinRenderer.transform.InverseTransformPoint(cloth.transform.TransformPoint(clothVertices[i]));
            _nearestVertices[i] = mannequin.NearestVertexIndexKDTree(position);
            // The offset is taken against the unposed shared mesh, while UpdateSkin adds it to
            // posed vertices.
            _offsets[i] = position - mannequinVertices[_nearestVertices[i]];
        }

        MeshRenderer clothRenderer = cloth.GetComponent<MeshRenderer>();
        _clothMaterials = clothRenderer != null ? clothRenderer.sharedMaterials : new Material[0];
        if (clothRenderer != null)
        {
            // Removed immediately rather than at frame end, so the SkinnedMeshRenderer can be
            // added on the next line.
            DestroyImmediate(clothRenderer);
        }
        SkinnedClothRenderer = cloth.AddComponent<SkinnedMeshRenderer>();
        SkinnedClothRenderer.sharedMaterials = _clothMaterials;
        // A copy, so rewriting its vertices each frame leaves the shared cloth asset unchanged;
        // Reset destroys this copy.
        SkinnedClothRenderer.sharedMesh = Instantiate(clothFilter.sharedMesh);
        // Places the cloth in the current pose before the first frame is drawn.
        UpdateSkin();

        RefreshOcclusion(true);
    }

    public void Reset()
    {
        if (SkinnedClothRenderer != null)
        {
            GameObject cloth = SkinnedClothRenderer.gameObject;
            // Destroys the per-transfer mesh copy made in TransferSkin.
            Destroy(SkinnedClothRenderer.sharedMesh);
            DestroyImmediate(SkinnedClothRenderer);
            // The cloth gets back a MeshRenderer with the materials saved during the transfer.
            cloth.AddComponent<MeshRenderer>().sharedMaterials = _clothMaterials;
        }

        // Kept in a local because the field is cleared before the mannequin is told to drop the
        // cloth.
        AnimatedItem mannequin = _mannequin;
        SkinnedClothRenderer = null;
        _mannequin = null;
        _mannequinRenderer = null;
        _cloth = null;
        CurrentMannequinId = -1;

        if (mannequin != null)
        {
            mannequin.ProcessVisibility(null);
        }
    }

    public void RefreshOcclusion(bool isVisible)
    {
        if (_mannequin != null)
        {
            // Passing null tells the mannequin there is no cloth renderer to account for.
            _mannequin.ProcessVisibility(isVisible ? SkinnedClothRenderer : null);
        }
    }

    private void LateUpdate()
    {
        // Runs only while a transfer is active; after Reset or a failed transfer both are null.
        if (_mannequinRenderer != null && SkinnedClothRenderer != null)
        {
            UpdateSkin();
        }
    }

    private void UpdateSkin()
    {
        Mesh posedMannequin = new Mesh();
        // BakeMesh writes the mannequin's current pose into a temporary mesh, destroyed once its
        // vertices are read.
        _mannequinRenderer.BakeMesh(posedMannequin);
        Vector3[] posedVertices = posedMannequin.vertices;
        Destroy(posedMannequin);

        var clothVertices = new Vector3[_nearestVertices.Length];
        for (int i = 0; i < clothVertices.Length; i++)
        {
            // Only translation follows the pose: with offset (0,0.01,0), if the nearest vertex is
            // posed at (1,2,0), the cloth vertex goes to (1,2.01,0) in mannequin local space.
            Vector3 position = posedVertices[_nearestVertices[i]] + _offsets[i];
            clothVertices[i] = _cloth.transform.InverseTransformPoint(_mannequinRenderer.transform.TransformPoint(position));
        }

        Mesh clothMesh = SkinnedClothRenderer.sharedMesh;
        clothMesh.vertices = clothVertices;
        // The bounds follow the moved vertices, so Unity's culling matches the posed cloth.
        clothMesh.RecalculateBounds();
    }
}
