using Newtonsoft.Json;

/// <summary>
/// The Dimensions class lets you define a width, height or depth.
/// </summary>
public class Dimensions
{
    /// <summary>
    /// Measurement object that defines a width
    /// </summary>
    [JsonProperty(PropertyName = "width")]
    public Measurement Width { get; private set; }

    /// <summary>
    /// Measurement object that defines a height
    /// </summary>
    [JsonProperty(PropertyName = "height")]
    public Measurement Height { get; private set; }

    /// <summary>
    /// Measurement object that defines a depth
    /// </summary>
    [JsonProperty(PropertyName = "depth")]
    public Measurement Depth { get; private set; }

    /// <summary>
    /// Measurement class used for dimension.
    /// </summary>
    public class Measurement
    {
        /// <summary>
        /// The measure in millimeters.
        /// </summary>
        [JsonProperty(PropertyName = "mm")]
        public float MM { get; private set; }
    }
}
