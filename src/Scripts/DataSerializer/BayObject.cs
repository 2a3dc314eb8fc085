/*
 * Bay node that carries its internal id; the constructor throws for an empty or "-1" id, which
 * lets DataSerializer skip that bay and keep its children.
 */
using System;
using Newtonsoft.Json;

public class BayObject : SceneObject
{
    public BayObject(string internalId) : base(SceneObjectType.bay)
    {
        if (string.IsNullOrEmpty(internalId) || internalId.Equals("-1"))
        {
            throw new Exception("Unsupported internal id " + internalId + ", will not create a BayObject");
        }

        InternalId = internalId;
    }

    [JsonProperty(PropertyName = "internalId")]
    public string InternalId { get; private set; }
}
