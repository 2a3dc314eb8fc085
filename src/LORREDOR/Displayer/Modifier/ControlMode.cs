/*
 * Two control modes with fixed values: MeasurementDrawing is 0, Anchor is 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.Displayer.Modifier
{
	public enum ControlMode
	{
		MeasurementDrawing = 0,
		Anchor = 1
	}
}
