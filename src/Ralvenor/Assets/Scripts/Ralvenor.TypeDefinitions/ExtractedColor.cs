using Newtonsoft.Json;

/// <summary>
/// A color extracted from an image with its score.
/// </summary>
public class ExtractedColor
{
    /// <summary>
    /// Gets the color value.
    /// </summary>
    /// <value>The color value.</value>
    [JsonProperty(PropertyName = "value")]
    public string Value { get; private set; }

    /// <summary>
    /// Gets the score of the color.
    /// </summary>
    /// <value>The score.</value>
    [JsonProperty(PropertyName = "score")]
    public float Score { get; private set; }
}
