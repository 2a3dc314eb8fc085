/*
 * Identifies a 3D model by a non-empty id and a model type. The constructor throws
 * ArgumentNullException on a null or empty id, and UUID simply returns Id.
 */
using System;
using Newtonsoft.Json;

[JsonObjectAttribute(MemberSerialization.OptIn)]
public class Model3D : IModel3D
{
	public Model3D(string id, Model3DType type)
	{
		if(string.IsNullOrEmpty(id))
		{
			throw new ArgumentNullException(nameof(id));
		}
		Id = id;
		ModelType = type;
	}

	public string Id { get; private set; }
	public string Name { get; private set; }

	public IAssetBundleResourceLocation AssetBundleResourceLocation { get; set; }

	public string UUID
	{
		get
		{
			return Id;
		}
	}

	public Model3DType ModelType { get; private set; }
}
