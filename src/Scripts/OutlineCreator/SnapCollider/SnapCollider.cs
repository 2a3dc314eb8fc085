/*
 * Base for snap targets: in Awake it moves its object onto the snap collider layer and caches its
 * Transform for the subclasses' TrySnap.
 */
using LORREDOR.Displayer.Layers;
using UnityEngine;

public abstract class SnapCollider : NodeReferrer
{
    protected Transform m_transform;

    public abstract bool TrySnap(Node effector);

    public override void Awake()
    {
        base.Awake();

        gameObject.layer = LayerDefines.snapCollider;

        m_transform = transform;
    }
}
