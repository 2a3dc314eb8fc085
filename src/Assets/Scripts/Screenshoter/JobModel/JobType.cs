/// <summary>
/// Kinds of screenshoter job; RunJob treats every value except CompositeThumbnails as a guideline
/// document.
/// </summary>
public enum JobType
{
	CompositeThumbnails,
	GuidelineDocument,
	ExportScreenshot
}
