/*
 * Scans a mesh's triangles in texture pixel space and reports whether any pixel covered by a
 * triangle of the requested side has alpha below 255. The side is chosen by each triangle's UV
 * winding, and the scan stops at the first such pixel.
 */
using System;
using UnityEngine;

/// <summary>
/// Tells whether the texture pixels shown on one side of a model's mesh are not all opaque.
/// The front side (Forward) is made of the triangles turning clockwise in UV space, the back side of the others.
/// </summary>
public class TransparencyDetector : ITransparencyDetector
{
	public bool HasTransparency(GameObject model, Texture2D texture, Direction side)
	{
		if (side != Direction.Forward && side != Direction.Back)
		{
			throw new ArgumentException("Unsupported side " + side + " for transparency detection");
		}

		var meshFilter = model.GetComponent<MeshFilter>();
		if (meshFilter == null || meshFilter.sharedMesh == null)
		{
			throw new ArgumentException("Model " + model.name + " has no mesh");
		}

		var mesh = meshFilter.sharedMesh;
		var uvs = mesh.uv;
		var triangles = mesh.triangles;
		var pixels = texture.GetPixels32();
		int width = texture.width;
		int height = texture.height;

		for (int t = 0; t < triangles.Length; t += 3)
		{
			// UVs are scaled to pixel units, so u = 0.5 on a 256-wide texture becomes x = 128.
			var a = Vector2.Scale(uvs[triangles[t]], new Vector2(width, height));
			var b = Vector2.Scale(uvs[triangles[t + 1]], new Vector2(width, height));
			var c = Vector2.Scale(uvs[triangles[t + 2]], new Vector2(width, height));
			float area = Cross(a, b, c);
			// Zero-area triangles cover no pixels; Forward keeps negative (clockwise) area, Back
			// positive. Scaled corners (0,0), (0,4), (4,0) give -16, a Forward triangle.
			if (area == 0 || (area < 0) != (side == Direction.Forward))
			{
				continue;
			}

			int minX = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.x, Mathf.Min(b.x, c.x))));
			int maxX = Mathf.Min(width - 1, Mathf.FloorToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x))));
			int minY = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.y, Mathf.Min(b.y, c.y))));
			int maxY = Mathf.Min(height - 1, Mathf.FloorToInt(Mathf.Max(a.y, Mathf.Max(b.y, c.y))));

			for (int y = minY; y <= maxY; y++)
			{
				for (int x = minX; x <= maxX; x++)
				{
					var p = new Vector2(x + 0.5f, y + 0.5f);
					// Multiplying by area makes each test non-negative inside for either winding;
					// pixel centres lying on an edge count as covered.
					float d1 = Cross(a, b, p) * area;
					float d2 = Cross(b, c, p) * area;
					float d3 = Cross(c, a, p) * area;
					if (d1 >= 0 && d2 >= 0 && d3 >= 0 && pixels[y * width + x].a < 255)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	private static float Cross(Vector2 a, Vector2 b, Vector2 c)
	{
		return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
	}
}
