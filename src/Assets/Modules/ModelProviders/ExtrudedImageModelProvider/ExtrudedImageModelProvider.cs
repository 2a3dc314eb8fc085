using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a GameObject with an extruded mesh from a texture contour and picks a cutout or opaque
/// material. Materials are cached per texture instance id and reused across calls.
/// </summary>
public class ExtrudedImageModelProvider : IExtrudedImageModelProvider
{
	private Material _cutoutMat;

	private Material _opaqueMat;

	private readonly Dictionary<int, Material> _cutoutMaterialsCache = new Dictionary<int, Material>();

	private readonly Dictionary<int, Material> _opaqueMaterialsCache = new Dictionary<int, Material>();

	private readonly ITransparencyDetector _transparencyDetector;

	private readonly IImageToMeshExtruder _imageToMeshExtruder;

	private readonly IContourCropper _contourCropper;

	// 0.5% inset to give the cropped image some additional width.
	// It removes remaining transparent pixels from the edges of the detected contour.
	private const float UV_INSET_PERCENTAGE = 0.005f;

	public ExtrudedImageModelProvider(ITransparencyDetector transparencyDetector, IImageToMeshExtruder imageToMeshExtruder,
		IContourCropper contourCropper)
	{
		_transparencyDetector = transparencyDetector;
		_imageToMeshExtruder = imageToMeshExtruder;
		_contourCropper = contourCropper;
	}

	public GameObject CreateModel(Texture2D texture, List<Vector2> contourPoints, ICropData cropData, Vector3 size,
		int edgeRoundingLevel, Vector3 pivot, Direction modelUp, float localUpOffsetFromPivot, Color vertexColor,
		string goName)
	{
		if (texture == null)
		{
			throw new ArgumentNullException("texture");
		}

		if ((texture.width == 0) || (texture.height == 0))
		{
			throw new ArgumentException("texture has invalid dimensions.");
		}

		if (string.IsNullOrEmpty(goName))
		{
			throw new ArgumentNullException("goName");
		}

		// Only X and Y are checked here. The extruder rejects a non-positive size.z.
		if ((size.x <= 0.0f) || (size.y <= 0.0f))
		{
			throw new ArgumentException("Invalid size specified " + size + " for extruded image model " + goName);
		}

		if ((contourPoints == null) || (contourPoints.Count == 0))
		{
			throw new ArgumentException("No valid contour specified for extruded image model " + goName);
		}

		// Only Up and ZUp are supported. Any other direction reaches the throw after the switch.
		switch (modelUp)
		{
			case Direction.Up:
			case Direction.ZUp:
				var contourSize = GetContourSize(contourPoints);

				if ((contourSize.x <= 0.0f) || (contourSize.y <= 0.0f))
				{
					throw new ArgumentException("Contour size is invalid " + contourSize + " for variant " + goName);
				}

				// Metres per contour pixel on each axis. A 500 × 250 px contour at 1 × 0.5 m gives
				// 0.002 on both.
				var meshScale = new Vector2(size.x / contourSize.x, size.y / contourSize.y);

				// The inset is 0.5% of the mean contour side: (500 + 250) / 2 × 0.005 = 1.875 px.
				var uvInset = ((contourSize.x + contourSize.y) * 0.5f) * UV_INSET_PERCENTAGE;

				// Converts pixel coordinates to 0..1 UVs. A 1024-wide texture gives 1/1024 per
				// pixel.
				var uvScale = new Vector2(1.0f / texture.width, 1.0f / texture.height);

				Mesh mesh;
				if (cropData != null)
				{
					// Returns a new List so passed contourPoints is not modified
					var croppedContourPoints = CropContour(texture, contourPoints, cropData, size);

					mesh = _imageToMeshExtruder.Extrude(croppedContourPoints, size.z, edgeRoundingLevel,
						meshScale, uvScale, uvInset, pivot, modelUp, goName, localUpOffsetFromPivot, vertexColor);
				}
				else
				{
					// contourPoints remain the same, meaning no cropping
					mesh = _imageToMeshExtruder.Extrude(contourPoints, size.z, edgeRoundingLevel,
						meshScale, uvScale, uvInset, pivot, modelUp, goName, localUpOffsetFromPivot, vertexColor);
				}

				var model = new GameObject(goName);
				var meshFilter = model.AddComponent<MeshFilter>();
				meshFilter.sharedMesh = mesh;

				// Two models sharing a texture share one material of each kind, because the key is
				// the texture's instance id.
				var id = texture.GetInstanceID();

				// This call sits outside the try, so a missing material resource throws to the
				// caller instead of taking the cutout fallback.
				LoadMissingMaterials();

				Material material;

				try
				{
					// The detection side follows orientation: Forward for Up, Back for ZUp.
					var transparencyDetectionSide = modelUp == Direction.Up ? Direction.Forward : Direction.Back;

					if (_transparencyDetector.HasTransparency(model, texture, transparencyDetectionSide))
					{
						if (!_cutoutMaterialsCache.TryGetValue(id, out material))
						{
							material = new Material(_cutoutMat)
							{
								mainTexture = texture,
							};
							_cutoutMaterialsCache.Add(id, material);
						}
					}
					else
					{
						if (!_opaqueMaterialsCache.TryGetValue(id, out material))
						{
							material = new Material(_opaqueMat)
							{
								mainTexture = texture,
							};
							_opaqueMaterialsCache.Add(id, material);
						}
					}
				}
				catch (Exception e)
				{
					// Any detection failure falls back to cutout, not only known ones.
					Logger.LogError("Could not detect transparency on " + model.name +
					                ", setting cutout shader by default.\n" + e, model);

					if (!_cutoutMaterialsCache.TryGetValue(id, out material))
					{
						material = new Material(_cutoutMat)
						{
							mainTexture = texture,
						};
						_cutoutMaterialsCache.Add(id, material);
					}
				}

				var renderer = model.AddComponent<MeshRenderer>();
				renderer.sharedMaterial = material;

				return model;
		}

		throw new Exception("Unsupported direction : " + modelUp + " for extruded image model " + goName);
	}

	private List<Vector2> CropContour(Texture2D texture, List<Vector2> contourPoints, ICropData cropData,
		Vector3 size)
	{
		// size is in metres and is irrespective of crop. Size is in metres, crop is in pixels.
		// descaleRatio is used to find the crop points in metres
		var descaleRatio = new Vector2(texture.width / size.x, texture.height / size.y);

		var cropRect = new Rectangle(
			Vector2.Scale(cropData.Corners.BottomLeft, descaleRatio),
			Vector2.Scale(cropData.Corners.TopRight, descaleRatio));

		// We crop the contour points only, not modifying the passed contourPoints,
		// because this cropping of contour points is only meant for
		// mesh generation, and contour points are also used for transparency detection.
		// One of these parts cannot use the modified list.
		contourPoints = _contourCropper.Crop(contourPoints, cropRect);

		return contourPoints;
	}

	/// <summary>
	/// Loads the shared cutout and opaque materials from resources if they are not loaded yet.
	/// Multiple Loadings on such common materials won't happen.
	/// </summary>
	private void LoadMissingMaterials()
	{
		// Load cutout mat
		if (_cutoutMat == null)
		{
			_cutoutMat = Resources.Load<Material>("CutoutExtrudedImage");
			if (_cutoutMat == null)
			{
				throw new Exception("Failed to load CutoutExtrudedImage material");
			}
		}

		// Load opaque mat
		if (_opaqueMat == null)
		{
			_opaqueMat = Resources.Load<Material>("OpaqueExtrudedImage");
			if (_opaqueMat == null)
			{
				throw new Exception("Failed to load OpaqueExtrudedImage material");
			}
		}
	}

	private Vector2 GetContourSize(List<Vector2> contour)
	{
		var min = new Vector2(float.MaxValue, float.MaxValue);
		var max = new Vector2(float.MinValue, float.MinValue);

		foreach (var v in contour)
		{
			if (min.x > v.x)
			{
				min.x = v.x;
			}

			if (min.y > v.y)
			{
				min.y = v.y;
			}

			if (max.x < v.x)
			{
				max.x = v.x;
			}

			if (max.y < v.y)
			{
				max.y = v.y;
			}
		}

		// An empty list would give a negative size. CreateModel rejects empty contours before
		// calling this.
		return max - min;
	}
}
