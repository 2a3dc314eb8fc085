/// <summary>
/// Implementations may throw when their settings are incomplete, as PNGExportModel does.
/// </summary>
public interface IExportModel
{
    /// <summary>
    /// Serializes the current model to a string.
    /// </summary>
    string Serialize();
}
