/// <summary>
/// Seven choices for which direction serves as up; Up is zero, so it is the default.
/// </summary>
public enum UpAxisMapping
{
    Up,
    Backward,
    Bottom,
    BottomFacingForward,
    Forward,
    Left,
    Right
}
