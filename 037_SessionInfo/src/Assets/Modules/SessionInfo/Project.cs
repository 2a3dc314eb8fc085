public enum Project
{
	SCREENSHOTER,
	DISPLAY
}
