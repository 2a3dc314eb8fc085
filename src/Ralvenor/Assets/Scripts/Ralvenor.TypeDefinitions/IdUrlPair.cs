using Newtonsoft.Json;

/// <summary>
/// Pair of an identifier and a URL.
/// </summary>
public class IdUrlPair
{
    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    [JsonProperty(PropertyName = "id")]
    public string Id { get; private set; }

    /// <summary>
    /// Gets the URL.
    /// </summary>
    /// <value>The URL.</value>
    [JsonProperty(PropertyName = "url")]
    public string Url { get; private set; }
}
