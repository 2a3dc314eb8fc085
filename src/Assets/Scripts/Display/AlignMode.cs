/// <summary>
/// Two alignment choices, centers or sides; ALIGN_CENTERS is zero and so the default.
/// </summary>
public enum AlignMode
{
    ALIGN_CENTERS,
    ALIGN_SIDES
}
