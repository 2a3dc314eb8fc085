using System.IO;
using UnityEngine;

/// <summary>
/// Glorifier model (stand showing an accessory's image) scaled to the asked size.
/// </summary>
public class GlorifierModelProvider : IGlorifierModelProvider
{
	private const string MODEL_PATH = "GlorifierModelProvider/GlorifierModel";
	private GameObject _glorifierModelCache;

	public GameObject Create(Vector3 size)
	{
		if (_glorifierModelCache == null)
		{
			_glorifierModelCache = Resources.Load(MODEL_PATH) as GameObject;
		}

		if (_glorifierModelCache == null)
		{
			throw new FileNotFoundException("The file could not be found in the Resources folders.", MODEL_PATH);
		}

		GameObject model = Object.Instantiate(_glorifierModelCache);
		Vector3 modelSize = GetLocalSize(model.transform);
		model.transform.localScale = new Vector3(
			modelSize.x > 0f ? size.x / modelSize.x : 1f,
			modelSize.y > 0f ? size.y / modelSize.y : 1f,
			modelSize.z > 0f ? size.z / modelSize.z : 1f);
		return model;
	}

	private static Vector3 GetLocalSize(Transform root)
	{
		bool found = false;
		Bounds bounds = new Bounds();
		foreach (MeshFilter meshFilter in root.GetComponentsInChildren<MeshFilter>(true))
		{
			Mesh mesh = meshFilter.sharedMesh;
			if (mesh == null)
			{
				continue;
			}
			Bounds meshBounds = mesh.bounds;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3(
					(i & 1) == 0 ? meshBounds.min.x : meshBounds.max.x,
					(i & 2) == 0 ? meshBounds.min.y : meshBounds.max.y,
					(i & 4) == 0 ? meshBounds.min.z : meshBounds.max.z);
				Vector3 local = root.InverseTransformPoint(meshFilter.transform.TransformPoint(corner));
				if (!found)
				{
					bounds = new Bounds(local, Vector3.zero);
					found = true;
				}
				else
				{
					bounds.Encapsulate(local);
				}
			}
		}
		return bounds.size;
	}
}
