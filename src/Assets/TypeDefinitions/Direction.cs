/// <summary>
/// Used as a model's up direction by IVariantInfo.ModelUp.
/// </summary>
public enum Direction
{
    Up,
    Down,
    Forward,
    Back,
    ZUp,
    X,
    Y
}
