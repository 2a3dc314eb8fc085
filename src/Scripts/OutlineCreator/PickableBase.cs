/*
 * Tracks the snap colliders that depend on this pickable's collider, plus one optional snap
 * collider that shares the collider outright. Every visibility change on the pickable is passed on
 * to the registered colliders, and destroyed ones are dropped along the way.
 */
using System.Collections.Generic;

/// <summary>
/// Pickable part of a node, and the snap colliders that depend on its collider.
/// </summary>
public class PickableBase : NodeObject
{
    private SnapCollider m_sharedSnapCollider;
    private readonly List<SnapCollider> m_snapColliders = new List<SnapCollider>();

    public bool IsSharingColliderWithSnapCollider { get { return m_sharedSnapCollider != null; } }

    public SnapCollider SnapCollider { get { return m_sharedSnapCollider; } }

    public void ShareColliderWithSnapCollider(PivotSnapCollider snapCollider)
    {
        // This only records the sharing collider. It is not added to the registered list, so it
        // gets visibility changes only if it is registered as well.
        m_sharedSnapCollider = snapCollider;
    }

    public void RegisterSnapColliderWithCollider(SnapCollider snapCollider)
    {
        // Null entries and duplicates are ignored, so a collider appears at most once.
        if (snapCollider != null && !m_snapColliders.Contains(snapCollider))
        {
            m_snapColliders.Add(snapCollider);
        }
    }

    public void UnRegisterSnapColliderWithCollider(SnapCollider snapCollider)
    {
        m_snapColliders.Remove(snapCollider);
        // Unregistering the sharing collider also ends the sharing.
        if (m_sharedSnapCollider == snapCollider)
        {
            m_sharedSnapCollider = null;
        }
    }

    public override void SetVisibility(bool isRaycastVisible, bool isVisible)
    {
        base.SetVisibility(isRaycastVisible, isVisible);
        // The loop runs backwards so that RemoveAt does not skip entries. Destroyed Unity objects
        // compare equal to null and are removed here.
        for (int i = m_snapColliders.Count - 1; i >= 0; i--)
        {
            if (m_snapColliders[i] == null)
            {
                m_snapColliders.RemoveAt(i);
                continue;
            }
            m_snapColliders[i].SetLayerVisibility(isRaycastVisible, isVisible);
        }
    }
}
