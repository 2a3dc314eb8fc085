/*
 * Shelf node. An external id of "-1" is stored as null and so left out of the JSON, while the
 * internal id is kept as given.
 */
using Newtonsoft.Json;

public class ShelfObject : SceneObject
{
    public ShelfObject(string id = null, string internalId = null) : base(SceneObjectType.shelf)
    {
        if (id != "-1")
        {
            Id = id;
        }

        InternalId = internalId;
    }

    [JsonProperty(PropertyName = "id")]
    public string Id { get; private set; }

    [JsonProperty(PropertyName = "internalId")]
    public string InternalId { get; private set; }
}
