/*
 * Base node of the JSON tree, with a type, child nodes and optional note text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public class SceneObject : ISceneObject, IDataObject
{
    public SceneObject(SceneObjectType type)
    {
        ObjectType = type;
        Children = new List<IDataObject>();
    }

    /// <summary>
    /// Because the declared default is null, DefaultValueHandling.Ignore never matches, so the type
    /// is always written, as its name, even for the enum's zero value.
    /// </summary>
    [JsonProperty(PropertyName = "type")]
    [JsonConverter(typeof(StringEnumConverter))]
    [System.ComponentModel.DefaultValue(null)]
    public SceneObjectType ObjectType { get; private set; }

    [JsonProperty(PropertyName = "children")]
    public List<IDataObject> Children { get; private set; }

    [JsonProperty(PropertyName = "note")]
    public string NoteComment { get; set; }
}
