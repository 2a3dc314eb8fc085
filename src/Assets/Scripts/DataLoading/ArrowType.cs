/// <summary>
/// Values are implicit, so reordering the members changes their numbers.
/// </summary>
public enum ArrowType
{
    None,
    Double,

    // A single arrow on the start
    Start,

    // A single arrow on the end
    End
}
