/*
 * Fills itself from a JSON string through Populate, which sets the file URL, the checksum and a
 * nested model3d id/url pair. Model3dId reads the id from that pair, and logs an error and returns
 * null when the pair is absent.
 */
using Newtonsoft.Json;

public class AssetBundleResourceLocation : IAssetBundleResourceLocation
{
    [JsonProperty(PropertyName = "model3d")]
    private IdUrlPair _model3DInfos;

    public void Populate(string serializedSource)
    {
        // Json.NET PopulateObject sets only the members present in the JSON, so keys missing from
        // a later call leave earlier values in place.
        JsonConvert.PopulateObject(serializedSource, this);
    }

    [JsonProperty(PropertyName = "fileURL")]
    public string Url
    {
        get;
        private set;
    }

    [JsonProperty(PropertyName = "checksum")]
    public string Checksum
    {
        get;
        private set;
    }

    public string Model3dId
    {
        get
        {
            if (_model3DInfos == null)
            {
                Logger.LogError("Asset model3DInfos could not be deserialized! Model3D Id is not available");
                return null;
            }
            return _model3DInfos.Id;
        }
    }
}
