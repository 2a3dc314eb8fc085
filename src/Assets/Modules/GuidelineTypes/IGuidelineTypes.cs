/// <summary>
/// Exposes three guideline type strings as get-only, so callers cannot change them through this
/// interface.
/// </summary>
public interface IGuidelineTypes
{
    
    string Guideline { get; }
    string Guideline2D { get; }
    string Guideline3D { get; }
}
