/*
 * Clones bay models and draws a selection box with small axis markers around the bay.
 * CalculateSelectionBounds must run before DrawSelectionHighlight, since drawing uses the bounds
 * it stores.
 */
using   LORREDOR.Displayer.Items.Model;
using LORREDOR.Utils;
using UnityEngine;

public class BayItem : AssembledItem
{
    private Bounds _currentSelectionBounds;

    public override void CloneModel(ItemModel referenceModel)
    {
        if (referenceModel is BayItemModel bayItemModel)
            Model = new BayItemModel(bayItemModel);
        else
        {
            Logger.LogWarning($"Cloning model whose type is not {nameof(BayItemModel)}");
            Model = new BayItemModel(referenceModel);
        }
    }

    public void CalculateSelectionBounds()
    {
        // The center is kept in local space so the highlight follows the bay if it moves after
        // this call. The extents are not converted.
        _currentSelectionBounds = transform.GetHierarchicalBounds();
        _currentSelectionBounds.center = m_transform.InverseTransformPoint(_currentSelectionBounds.center);
    }

    public void DrawSelectionHighlight(Color selectionColor)
    {
        var extents = _currentSelectionBounds.extents;
        // The smallest half-size scales the padding and the marker lengths. For example, extents
        // (1, 2, 0.5) give 0.5: the box grows by 0.0005 per axis, the red and blue lines are 0.25
        // long and the green line is 0.5.
        var correctionFactor = Mathf.Min(extents.x, Mathf.Min(extents.y, extents.z));
        var worldCenter = m_transform.TransformPoint(_currentSelectionBounds.center);
        // This is the bottom-center of the box, found by moving down one y extent along the bay's
        // up axis.
        var localSizeOrigin = worldCenter - extents.y * m_transform.up;
        DrawUtils.DrawBox(extents + 0.001f * correctionFactor * Vector3.one, worldCenter, m_transform, selectionColor);
        DrawUtils.DrawLine(localSizeOrigin, localSizeOrigin + 0.5f * correctionFactor * m_transform.right, Color.red);
        DrawUtils.DrawLine(localSizeOrigin, localSizeOrigin + 0.5f * correctionFactor * m_transform.forward, Color.blue);
        DrawUtils.DrawLine(localSizeOrigin, localSizeOrigin + correctionFactor * m_transform.up, Color.green);
    }
}
