/*
 * Root of the JSON tree: a metadata object holding the editor version, plus a children list that
 * DataSerializer fills.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class GuidelineObject : IDataObject
{
    public GuidelineObject(string editorVersion)
    {
        _metadata = new Metadata(editorVersion);
        Children = new List<IDataObject>();
    }

    /// <summary>
    /// Although private, the field is written as "metadata" because of JsonProperty.
    /// </summary>
    [JsonProperty(PropertyName = "metadata")]
    private Metadata _metadata;

    [JsonProperty(PropertyName = "children")]
    public List<IDataObject> Children { get; private set; }

    private class Metadata
    {
        public Metadata(string editorVersion)
        {
            EditorVersion = editorVersion;
        }

        [JsonProperty(PropertyName = "editorVersion")]
        public string EditorVersion { get; private set; }
    }
}
