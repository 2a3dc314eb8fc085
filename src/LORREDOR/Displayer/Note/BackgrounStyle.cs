/*
 * Serializable note background styles with explicit values 0 to 3, so stored numbers stay fixed if
 * members are reordered.
 */
using System;

namespace LORREDOR.Displayer.Note
{
	[Serializable]
	public enum BackgroundStyle
	{
		None = 0,
		Bubble = 1,
		BubbleAndArrow = 2,
		Arrow = 3
	}
}
