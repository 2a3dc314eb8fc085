/*
 * Declares the contract for turning a texture and its contour into a named, extruded GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IExtrudedImageModelProvider
{
	/// <summary>
	/// The shown implementation throws on a null texture, empty contour or name, non-positive size,
	/// or directions other than Up and ZUp.
	/// </summary>
	GameObject CreateModel(Texture2D texture, List<Vector2> contourPoints, ICropData cropData, Vector3 size,
		int edgeRoundingLevel, Vector3 pivot, Direction modelUp, float localUpOffsetFromPivot, Color vertexColor,
		string goName);
}
