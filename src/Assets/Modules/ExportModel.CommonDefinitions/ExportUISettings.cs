/*
 * Four on/off export display flags, each written under its own camelCase JSON key.
 */
using Newtonsoft.Json;

public class ExportUISettings
{
    [JsonProperty("showGrid")] public bool ShowGrid { get; set; }
    [JsonProperty("showBackground")] public bool ShowBackground { get; set; }
    [JsonProperty("showNotes")] public bool ShowNotes { get; set; }
    [JsonProperty("showRulers")] public bool ShowRulers { get; set; }
}
