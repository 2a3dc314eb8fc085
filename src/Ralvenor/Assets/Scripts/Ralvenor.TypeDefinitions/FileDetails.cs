using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
///  File details. One file details contains a file and its metadata.
/// </summary>
public class FileDetails
{
    /// <summary>
    /// Gets the id.
    /// </summary>
    /// <value>The id.</value>
    [JsonProperty(PropertyName = "id")]
    public string Id { get; private set; }

    /// <summary>
    /// Gets the original file URL.
    /// </summary>
    /// <value>The original file URL.</value>
    [JsonProperty(PropertyName = "fileURL")]
    public string Url { get; private set; }

    /// <summary>
    /// Gets the type.
    /// </summary>
    /// <value>The type.</value>
    [JsonProperty(PropertyName = "type")]
    public string Type { get; private set; }

    /// <summary>
    /// Gets the state.
    /// </summary>
    /// <value>The state.</value>
    [JsonProperty(PropertyName = "state")]
    public State State { get; private set; }

    /// <summary>
    /// Gets the predominant colors of the image
    /// </summary>
    /// <value> A list of colors sorted by predomination.</value>
    [JsonProperty(PropertyName = "mainColors")]
    public List<ExtractedColor> PredominantColors { get; private set; }

    /// <summary>
    /// Gets the metadata of the current file. This field is not always filled
    /// </summary>
    [JsonProperty(PropertyName = "metadata")]
    private Metadata _metadata;

    /// <summary>
    /// Gets a value indicating whether the image has transparent edges.
    /// </summary>
    public bool HasTransparentEdges { get { return _metadata != null && _metadata.HasTransparentEdges; } }

    /// <summary>
    /// This class is only used to read hasTransparentEdges. When the JSON has no metadata object,
    /// the field stays null and HasTransparentEdges reports false.
    /// </summary>
    private class Metadata
    {
        [JsonProperty(PropertyName = "hasTransparentEdges")]
        public bool HasTransparentEdges { get; private set; }
    }

    /// <summary>
    /// Populates the specified serialized source.
    /// </summary>
    /// <param name="serializedSource">The serialized source.</param>
    public void Populate(string serializedSource)
    {
        // Json.NET sets only the members present in serializedSource and leaves the rest
        // unchanged. That includes private setters and the private _metadata field marked with
        // JsonProperty. With default settings an existing PredominantColors list is reused, so
        // repeated calls append colors to it.
        JsonConvert.PopulateObject(serializedSource, this);
    }
}
