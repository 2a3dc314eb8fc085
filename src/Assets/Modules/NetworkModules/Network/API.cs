/// <summary>
/// Base address of the backend API, set from the session info.
/// </summary>
public class API
{
    /// <summary>
    /// Stored as given, with no check or normalisation.
    /// </summary>
    public string Url { get; set; }
}
