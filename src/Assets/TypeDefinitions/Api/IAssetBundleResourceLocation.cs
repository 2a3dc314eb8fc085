/*
 * Where an asset bundle is fetched: its URL, checksum and linked 3D model id, set by Populate from
 * a serialized string.
 */
using Newtonsoft.Json;

public interface IAssetBundleResourceLocation
{
    void Populate(string serializedSource);

    string Url { get; }

    string Checksum { get; }

	string Model3dId { get; }
}
