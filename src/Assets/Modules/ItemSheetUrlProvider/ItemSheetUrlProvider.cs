/// <summary>
/// Joins the base URL, "/catalog/" and the item id as given; for example, base and 42 give
/// base/catalog/42.
/// </summary>
public class ItemSheetUrlProvider : IItemSheetUrlProvider
{
    public string GetUrl(string clientBaseUrl, string itemId)
    {
        return clientBaseUrl + "/catalog/" + itemId;        
    }
}
