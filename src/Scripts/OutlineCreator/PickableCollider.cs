using LORREDOR.Displayer.Layers;

/// <summary>
/// Pickable collision-only part of a node (a "_mc" mesh).
/// </summary>
public class PickableCollider : PickableBase
{
    public override void Awake()
    {
        // Its own layer, set before base.Awake runs, tells collision-only parts apart from visible
        // pickables.
        gameObject.layer = LayerDefines.pickableCollider;
        base.Awake();
    }
}
