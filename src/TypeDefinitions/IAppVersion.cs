/// <summary>
/// Contract for asking whether the running build is a release build.
/// </summary>
public interface IAppVersion
{
	bool IsReleaseBuild();
}
