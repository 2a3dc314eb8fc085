/// <summary>
/// Holds three fixed guideline type strings; only Guideline has a setter, and it is private to this
/// class.
/// </summary>
public class GuidelineTypes : IGuidelineTypes
{
    public string Guideline { get; private set; } = "guideline";
    public string Guideline2D { get; } = "GUIDELINE_2D";
    public string Guideline3D { get; } = "GUIDELINE_3D";
}
