/*
 * Moves a GameObject between the visible and invisible variants of its layer family, remembering
 * the last visible layer so plain invisible layers can return to it. Also offers a recursive layer
 * setter and a check for the four invisible layers.
 */
using System;
using LORREDOR.Displayer.Layers;
using UnityEngine;

public class LayerVisibility : MonoBehaviour
{
	/// <summary>
	/// Initialised in Awake and updated whenever SetLayerVisibility leaves a visible layer.
	/// </summary>
	public int previousGOLayer { get; set; }

	public virtual void Awake()
	{
		previousGOLayer = gameObject.layer;
	}

	public void SetLayerVisibility(bool isRaycastVisible, bool isVisible)
	{
		var curGOLayer = gameObject.layer;
		// From a plain invisible layer, becoming raycast-visible restores previousGOLayer rather
		// than a fixed layer.
		if (curGOLayer == LayerDefines.invisible || curGOLayer == LayerDefines.camRaycastInvisible)
		{
			gameObject.layer = !isVisible
				? LayerDefines.invisible
				: (isRaycastVisible ? previousGOLayer : LayerDefines.camRaycastInvisible);
		}
		else if (curGOLayer == LayerDefines.pickableInvisible || curGOLayer == LayerDefines.pickableCamRaycastInvisible)
		{
			gameObject.layer = !isVisible
				? LayerDefines.pickableInvisible
				: (isRaycastVisible ? LayerDefines.pickable : LayerDefines.pickableCamRaycastInvisible);
		}
		else if (curGOLayer == LayerDefines.pickable || curGOLayer == LayerDefines.pickableCollider)
		{
			gameObject.layer = !isVisible 
				? LayerDefines.pickableInvisible 
				: (isRaycastVisible ? curGOLayer : LayerDefines.pickableCamRaycastInvisible);
		}
		else if (curGOLayer == LayerDefines.snapCollider ||
		         curGOLayer == LayerDefines.defaultLayer ||
		         curGOLayer == LayerDefines.pickableCollider)
		{
			gameObject.layer = !isVisible
				? LayerDefines.invisible
				: (isRaycastVisible ? curGOLayer : LayerDefines.camRaycastInvisible);
		}
		else
		{
			Logger.LogError("Unhandled layer : " + LayerMask.LayerToName(curGOLayer) + "\n");
		}
		// Recorded only when the old layer was visible and the layer changed, so hiding an object
		// twice keeps the earlier visible layer.
		if (curGOLayer != gameObject.layer && !IsInvisibleLayer(curGOLayer))
		{
			previousGOLayer = curGOLayer;
		}
	}

	/// <summary>
	/// Sets the layer on t and then on every descendant depth first. func is called on each
	/// transform right after its layer is set.
	/// </summary>
	public static void SetLayerRecursively(Transform t, int layer, Action<Transform, int> func = null)
	{
		t.gameObject.layer = layer;
		if (func != null)
			func(t, layer);
		for(int i = 0; i < t.childCount; ++i)
		{
			SetLayerRecursively(t.GetChild(i), layer, func);
		}
	}
	
	public static bool IsInvisibleLayer(int layer)
	{
		if (layer == LayerDefines.invisible ||
			layer == LayerDefines.camRaycastInvisible ||
			layer == LayerDefines.pickableInvisible ||
			layer == LayerDefines.pickableCamRaycastInvisible)
		{
			return true;
		}

		return false;
	}
}
