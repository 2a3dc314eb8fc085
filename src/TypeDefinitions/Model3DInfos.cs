/*
 * Carries only the model id read from a variant's "model3d" object.
 */
using Newtonsoft.Json;

public class Model3DInfos
{
	[JsonProperty(PropertyName = "id")]
	public string Id { get; private set; }
}
