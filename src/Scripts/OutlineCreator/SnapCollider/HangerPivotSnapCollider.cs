/// <summary>
/// Pivot snap that always aligns and places the effector, skipping the base TrySnap's mannequin
/// check, then reports the drop through OnDropHangerPivotSnap and returns true.
/// </summary>
public class HangerPivotSnapCollider : PivotSnapCollider
{
    public override bool TrySnap(Node effector)
    {
        TrySnapInternal(effector);
        var item = effector as Item;
        if (item != null)
        {
            item.OnDropHangerPivotSnap(this.Node);
        }
        else
        {
            Logger.LogError("Unable to find effector item!\n");
        }
        return true;
    }
}
