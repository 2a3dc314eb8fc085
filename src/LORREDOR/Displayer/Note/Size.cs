/*
 * Serializable note sizes Small, Medium and Large, numbered 0 to 2 by position.
 */
using System;

namespace LORREDOR.Displayer.Note
{
	[Serializable]
	public enum Size
	{
		Small,
		Medium,
		Large
	}
}
