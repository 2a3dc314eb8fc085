/// <summary>
/// Two anchor choices for an axis snap collider, Center or Top; Center is the zero default.
/// </summary>
public enum AxisSnapColliderAnchorPosition {
    Center,
    Top
}
