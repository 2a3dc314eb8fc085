/// <summary>
/// Axis snap collider whose IsHanger defaults to false, so drops go to OnDrop without a hanger
/// offset.
/// </summary>
public class BaseAxisSnapCollider : AxisSnapCollider
{
    public override bool IsHanger { get; }
}
