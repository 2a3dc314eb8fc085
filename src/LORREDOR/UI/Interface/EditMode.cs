namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Enum describing the headers available on the main edit bar.
    /// </summary>
    public enum EditMode
    {
        /// <summary>
        /// Implicit values, unlike ManipMode: PutToScale is 4 here but 11 there.
        /// </summary>
        SelectTool,
        Move,
        Rotate,
        Scale,
        PutToScale,
        Align,
        Space,
        AddAnnotation,
        AddRuler,
        Orbit,
        Pan,
        Zoom,
        Walk,
        DrawOutline
    }
}
