/// <summary>
/// Enumerates two edit contexts, GUIDELINE and COMPOSITE.
/// </summary>
public enum EditContext
{
	GUIDELINE,
	COMPOSITE
}
