/// <summary>
/// Identifies which application a session is built for; each shown subclass constructor fixes one
/// value.
/// </summary>
public enum Project
{
	SCREENSHOTER,
	DISPLAY,
	PET_CARE
}
