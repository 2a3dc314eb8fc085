/// <summary>
/// Builds a Translation for a requested locale string, or a fallback one.
/// </summary>
public interface ITranslationLoader
{
	Translation LoadRequestedOrDefault(string localeCodeString);
}
