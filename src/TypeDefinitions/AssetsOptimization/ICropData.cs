/// <summary>
/// The part of a variant's image that is shown, in metres from the image's bottom-left corner.
/// </summary>
public interface ICropData
{
    /// <summary>
    /// CropData keeps both corners inside the variant, give or take 0.0001.
    /// </summary>
    Rectangle Corners { get; }
}
