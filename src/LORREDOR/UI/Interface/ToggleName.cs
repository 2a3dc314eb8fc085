namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// An enum describing what toggles exist in the UI menu.
    /// </summary>
    public enum ToggleName
    {
		HideNearbyObjects,
		/// <summary>
		/// Value 1 is not assigned; the explicit values keep the numbers of later members fixed.
		/// </summary>
		Focal = 2,
		ImportItems,
		Snap,
		Starify,
		ShowGrid,
		ShowBackground,
		ShowRulers,
		ShowAnnotations,
		ShowCamera,
		FlatViewSwitch = 11,
        ShowOpeningsLibrary = 12
    }
}
