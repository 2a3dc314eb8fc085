/// <summary>
/// Contract for producing a URL string from a client base URL and an item id.
/// </summary>
public interface IItemSheetUrlProvider
{
    string GetUrl(string clientBaseUrl, string itemId);
}
