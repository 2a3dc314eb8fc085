/*
 * Catalog item node holding an external id, an internal id and a new flag. The constructor throws
 * when either id is empty or "-1", which DataSerializer catches to skip the item.
 */
using System;
using Newtonsoft.Json;

public class CatalogItemObject : SceneObject
{
    public CatalogItemObject(string id, string internalId) : base(SceneObjectType.catalogItem)
    {
        if (string.IsNullOrEmpty(id) || id.Equals("-1"))
        {
            throw new Exception("Unsupported external id " + id + ", will not create a CatalogItemObject");
        }
        Id = id;
        
        if (string.IsNullOrEmpty(internalId) || internalId.Equals("-1"))
        {
            throw new Exception("Unsupported internal id " + internalId + ", will not create a CatalogItemObject");
        }

        InternalId = internalId;
    }

    [JsonProperty(PropertyName = "id")]
    public string Id { get; private set; }

    [JsonProperty(PropertyName = "internalId")]
    public string InternalId { get; private set; }

    /// <summary>
    /// Written only when true, because serialization ignores default values.
    /// </summary>
    [JsonProperty(PropertyName = "isNew")]
    public bool IsNew { get; set; }
}
