/*
 * Fetches the instance's item type list from the API and copies each entry's available and used
 * flags onto the matching application item types. Request stores the callback and sends the call;
 * the answer handler updates the shared IItemTypes in place and passes it, or null on any failure,
 * to that callback.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Asks the instance which item types it supports and uses, and sets these flags on the application's item types.
/// </summary>
public class ItemTypesRequester : IItemTypesRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly IItemTypes _itemTypes;
    private readonly ISerializer _serializer;
    private Action<IItemTypes> _onItemTypesAvailable;

    private ItemTypesRequester(INetwork network, API api, IItemTypes itemTypes, ISerializer serializer)
    {
        _network = network;
        _api = api;
        _itemTypes = itemTypes;
        _serializer = serializer;
    }

    public void Request(Action<IItemTypes> onItemTypesAvailable)
    {
        // Only one callback is held: a second Request before the first answer replaces it, and
        // both answers then reach the new one.
        _onItemTypesAvailable = onItemTypesAvailable ?? throw new ArgumentNullException(nameof(onItemTypesAvailable));
        _network.SendRequestAsync(_api.Url + "/privates/catalog/itemtypes", OnItemTypesRequestAnswered);
    }

    private void OnItemTypesRequestAnswered(IHttpResponse response)
    {
        IItemTypes result = _itemTypes;
        if (response.StatusDone)
        {
            try
            {
                var itemTypeInfos = _serializer.Deserialize<List<ItemTypeInfo>>(response.Text);
                foreach (var itemType in _itemTypes.All)
                {
                    // Matching is by exact, case-sensitive name; a type absent from the answer
                    // gets both flags false.
                    var info = itemTypeInfos.Find(i => i.Name == itemType.Name);
                    itemType.IsAvailable = info?.Available == true;
                    itemType.IsUsed = info?.Used == true;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Item types deserialization failed: " + e.Message + "\nSerialized content: " + response.Text);
                // Flags set before the exception stay set, even though the callback receives null.
                result = null;
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
            result = null;
        }

        _onItemTypesAvailable(result);
    }

    private class ItemTypeInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "available")]
        public bool Available { get; set; }

        [JsonProperty(PropertyName = "used")]
        public bool Used { get; set; }
    }
}
