namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// An enum describing what controls exist in the UI menu.
    /// </summary>
    public enum ActionName
	{
		ViewPerspective,
		ViewFront,
		ViewBack,
		ViewLeft,
		ViewRight,
		ViewTop,
		Undo,
		Redo,
		AddOutlineTemplate0,
		Delete,
		DeleteOnlyParent,
		Group,
		UnGroup,
		HideSelected,
		HideUnselected,
		UnhideAll,
		Freeze,
		UnfreezeAll,
		CompositeSave,
		CompositeBreak,
		RotateAxis,
		SnapShot,
		/// <summary>
		/// Values jump from 21 to 23 here, then skip 25, 27 to 30, 33, 36 and 37; keep them fixed.
		/// </summary>
		CreateFloorPlan = 23,
		ImportItems,
		Save = 26,
		ExportXLSX = 31,
		ExportPNG,
		Settings = 34,
		Help,
		Warnings = 38,
		OpenGuidelineDoc
	}
}
