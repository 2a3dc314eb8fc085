/*
 * 3D model reference with id, name, UUID and model type; its asset bundle location can be replaced
 * through a setter.
 */
using Newtonsoft.Json;

public enum Model3DType
{
    GENERIC,
    SPECIFIC,
    AUTO,
    USER,
    ORIENTED_PLANE
}

public interface IModel3D
{
	string Id { get; }

	string Name { get; }

	IAssetBundleResourceLocation AssetBundleResourceLocation { get; set; }

	string UUID { get; }
    
    Model3DType ModelType { get; }
}
