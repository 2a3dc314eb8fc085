/// <summary>
/// Element that also carries the location of its thumbnail image.
/// </summary>
public interface IElementWithThumbnail : IElement
{
    IImageLocation ThumbnailLocation { get; }
}
