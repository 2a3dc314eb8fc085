/*
 * Fetches the catalog items matching a filter over the network and reports them, together with the
 * requested ids that did not come back. Request validates its arguments, builds the query and
 * sends a high-priority request, and OnCatalogItemsAvailable handles the reply. On a failed
 * request or unparsable body, the callback gets null items and all requested ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Requests the catalog items that meet a filter; the ids asked for and not received are answered as unavailable.
/// </summary>
public class CatalogItemListRequester : ICatalogItemListRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly ISerializer _serializer;

    private CatalogItemListRequester(INetwork network, API api, ISerializer serializer)
    {
        _network = network;
        _api = api;
        _serializer = serializer;
    }

    public void Request(ICatalogItemFilter filter, string provenanceId, Action<List<ICatalogItem>, List<string>> onCatalogItemsReceived)
    {
        if (filter == null)
        {
            throw new ArgumentNullException(nameof(filter));
        }
        if (onCatalogItemsReceived == null)
        {
            throw new ArgumentNullException(nameof(onCatalogItemsReceived));
        }

        var query = ElementFilterQuery.Build(_serializer, filter, new[] { new KeyValuePair<string, string>("provenanceId", provenanceId) });
        _network.SendRequestAsync(_api.Url + "/privates/catalog/items" + query, response => OnCatalogItemsAvailable(response, filter, onCatalogItemsReceived), Priority.HIGH);
    }

    private void OnCatalogItemsAvailable(IHttpResponse response, ICatalogItemFilter filter, Action<List<ICatalogItem>, List<string>> onCatalogItemsReceived)
    {
        // Null when the filter has no ids, so the unavailable list handed back is null too.
        var requestedIds = filter.Ids?.ToList();
        if (!response.StatusDone)
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
            onCatalogItemsReceived(null, requestedIds);
            return;
        }

        List<ICatalogItem> items;
        try
        {
            var itemList = new CatalogItemList();
            itemList.Populate(response.Text);
            // A missing element list becomes empty so the id comparison below cannot dereference
            // null.
            items = itemList.Elements ?? new List<ICatalogItem>();
        }
        catch (Exception e)
        {
            Logger.LogError("Catalog items deserialization failed: " + e.Message + "\nSerialized content: " + response.Text);
            onCatalogItemsReceived(null, requestedIds);
            return;
        }

        // For example, requesting a, b, c and receiving a and c yields [b]; each id scans all
        // items.
        var unavailableIds = requestedIds?.Where(id => items.All(item => item.Id != id)).ToList();
        onCatalogItemsReceived(items, unavailableIds);
    }
}
