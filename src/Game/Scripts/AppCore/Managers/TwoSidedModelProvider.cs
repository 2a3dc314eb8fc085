using System;
using UnityEngine;

/// <summary>
/// Flat card showing its image on both faces, sized in metres, placed by pivot and up direction as the extruded images are.
/// </summary>
public class TwoSidedModelProvider : ITwoSidedModelProvider
{
	public Mesh GetMesh(Vector3 modelPivot, Vector3 size, float yOffset, Direction modelUp, ICropData cropData)
	{
		if (size.x <= 0.0f || size.y <= 0.0f)
		{
			throw new ArgumentException("Invalid size specified " + size + " for two sided model");
		}

		if (modelUp != Direction.Up && modelUp != Direction.ZUp)
		{
			throw new Exception("Unsupported direction : " + modelUp + " for two sided model");
		}

		Vector2 min = Vector2.zero;
		Vector2 max = new Vector2(size.x, size.y);
		if (cropData != null)
		{
			min = new Vector2(Mathf.Max(min.x, cropData.Corners.BottomLeft.x), Mathf.Max(min.y, cropData.Corners.BottomLeft.y));
			max = new Vector2(Mathf.Min(max.x, cropData.Corners.TopRight.x), Mathf.Min(max.y, cropData.Corners.TopRight.y));
		}

		Vector2 cardSize = max - min;
		Vector3 sizeInM = modelUp == Direction.ZUp ? new Vector3(cardSize.x, 0.0f, cardSize.y) : new Vector3(cardSize.x, cardSize.y, 0.0f);
		Vector3 pivotShift = Vector3.Scale(modelPivot, sizeInM);

		Vector2[] corners = { min, new Vector2(min.x, max.y), max, new Vector2(max.x, min.y) };
		var vertices = new Vector3[8];
		var uvs = new Vector2[8];
		var normals = new Vector3[8];
		Vector3 front = modelUp == Direction.ZUp ? Vector3.up : Vector3.back;
		for (int i = 0; i < 4; i++)
		{
			Vector3 vertex = new Vector3(corners[i].x - min.x, corners[i].y - min.y, 0.0f);
			if (modelUp == Direction.ZUp)
			{
				vertex = new Vector3(vertex.x, 0.0f, vertex.y);
			}
			vertex -= pivotShift;
			vertex.y -= yOffset;

			Vector2 uv = new Vector2(corners[i].x / size.x, corners[i].y / size.y);
			vertices[i] = vertex;
			vertices[i + 4] = vertex;
			uvs[i] = uv;
			uvs[i + 4] = uv;
			normals[i] = front;
			normals[i + 4] = -front;
		}

		var mesh = new Mesh
		{
			name = "TwoSided",
			vertices = vertices,
			uv = uvs,
			normals = normals,
			triangles = new[] { 0, 1, 2, 0, 2, 3, 4, 6, 5, 4, 7, 6 }
		};
		mesh.RecalculateBounds();
		return mesh;
	}
}
