using System;

/// <summary>
/// Image location class.
/// </summary>
public class ImageLocation : IImageLocation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ImageLocation"/> class.
    /// </summary>
    /// <param name="id">Image ID from Ralvenor API.</param>
    /// <param name="lodefURL">Image URL path of the low definition image.</param>
    /// <param name="hidefURL">Image URL path of the high definition image.</param>
    /// <exception cref="ArgumentNullException">Thrown when any parameters are null, or even for string.Empty</exception>
    public ImageLocation(string id, string lodefURL, string hidefURL)
    {
        // Empty strings are also rejected with ArgumentNullException, not with ArgumentException.
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        if (string.IsNullOrEmpty(lodefURL))
        {
            throw new ArgumentNullException("lodefURL");
        }

        if (string.IsNullOrEmpty(hidefURL))
        {
            throw new ArgumentNullException("hidefURL");
        }

        Id = id;
        // Only the URLs are trimmed, and only after the checks. A URL made only of whitespace is
        // therefore stored as an empty string. Id is kept as given.
        LodefURL = lodefURL.Trim();
        HidefURL = hidefURL.Trim();
    }

    /// <summary>
    /// Gets the image ID.
    /// </summary>
    /// <value>The image ID value.</value>
    public string Id { get; }

    /// <summary>
    /// Gets the low definition image url value.
    /// </summary>
    /// <value>The low definition image url.</value>
    public string LodefURL { get; }

    /// <summary>
    /// Gets the high definition image url value.
    /// </summary>
    /// <value>The high definition image url.</value>
    public string HidefURL { get; }
}
