/*
 * Fetches a folder list over the network and hands it to a caller-supplied callback. Request
 * validates its arguments, BuildRequestURI turns the filter into a GET URL for either a catalog
 * tree (by guideline or composite id) or personal folders, and the response is routed to
 * OnFolderListAvailable. That handler deserializes either a CatalogTree, flattened by
 * GetAllFolders, or a plain FolderItem list, and invokes the callback once per response, with null
 * folders on any failure.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

public class FolderListRequester : IFolderListRequester
{
    private readonly ISerializer _serializer;
    private readonly INetwork _network;
    private readonly API _api;

    private FolderListRequester(INetwork network, API api, ISerializer serializer)
    {
        _network = network;
        _api = api;
        _serializer = serializer;
    }

    /// <summary>
    /// Shape of the catalog tree JSON; brands and folders are both read as IFolderItem,
    /// materialized as FolderItem through the concrete converter.
    /// </summary>
    public class CatalogTree
    {
        public class BrandInfo
        {
            [JsonProperty(PropertyName = "brand"), JsonConverter(typeof(ConcreteConverter<IFolderItem, FolderItem>))]
            public IFolderItem Brand { get; set; }

            [JsonProperty(PropertyName = "itemCount")]
            public int ItemCount { get; set; }
        }

        public class CatalogFolder
        {
            [JsonProperty(PropertyName = "folder"), JsonConverter(typeof(ConcreteConverter<IFolderItem, FolderItem>))]
            public IFolderItem Folder { get; set; }

            [JsonProperty(PropertyName = "itemCount")]
            public int ItemCount { get; set; }
        }


        [JsonProperty(PropertyName = "brands")]
        public List<BrandInfo> BrandsInfo { get; set; }

        [JsonProperty(PropertyName = "folders")]
        public List<CatalogFolder> CatalogFolders { get; set; }

        /// <summary>
        /// Flattens the tree into brands followed by folders, dropping the item counts. Throws if
        /// either list is null or empty, so a tree with brands but no folders yields nothing;
        /// OnFolderListAvailable catches this and reports null. Example: 2 brands and 3 folders
        /// give a 5-element list with the brands at indices 0 and 1.
        /// </summary>
        public List<IFolderItem> GetAllFolders()
        {
            List<IFolderItem> folders = new List<IFolderItem>();

            if (BrandsInfo?.Count > 0)
            {
                folders.AddRange(BrandsInfo.Select(brandInfo => brandInfo.Brand));
            }
            else
            {
                throw new Exception("No brands in the catalog tree");
            }

            if (CatalogFolders?.Count > 0)
            {
                folders.AddRange(CatalogFolders.Select(catalogFolder => catalogFolder.Folder));
            }
            else
            {
                throw new Exception("No folders in the catalog tree");
            }

            return folders;
        }
    }

    /// <summary>
    /// Argument checks run synchronously, and exceptions from BuildRequestURI also surface here
    /// before anything is sent; after that, results arrive only through the callback.
    /// </summary>
    public void Request(IFolderItemFilter filter, Action<List<IFolderItem>, List<string>> onFolderListReceivedCallback)
    {
        if (onFolderListReceivedCallback == null)
        {
            throw new ArgumentNullException("onFolderListReceivedCallback");
        }
        if (filter == null)
        {
            throw new ArgumentNullException("filter");
        }
        _network.SendRequestAsync(BuildRequestURI(filter), (response) => OnFolderListAvailable(response, filter, onFolderListReceivedCallback), Priority.HIGH, GetMethodType());
    }

    private string BuildRequestURI(IFolderItemFilter filter)
    {
        string requestURI;

        switch (filter.FoldersRequestType)
        {
            case FolderItemRequestType.CATALOG:

                // Exactly one of GuidelineId and Composite3dId must be non-empty; both or neither
                // is rejected.
                if (!String.IsNullOrEmpty(filter.GuidelineId) && !String.IsNullOrEmpty(filter.Composite3dId))
                {
                    throw new ArgumentException("Incoherent filter entries has been found : GuidelineId and Composite3dId should not be both specified");
                }
                else if (!String.IsNullOrEmpty(filter.GuidelineId))
                {
                    requestURI = _api.Url + "/privates/guidelines/" + filter.GuidelineId + "/catalog/tree";
                }
                else if (!String.IsNullOrEmpty(filter.Composite3dId))
                {
                    requestURI = _api.Url + "/privates/composite3D/" + filter.Composite3dId + "/catalog/tree";
                }
                else
                {
                    throw new ArgumentException("Filter entry is missing : either GuidelineId or Composite3dId should be specified");
                }

                // Types become repeated array-style query parameters, e.g. types A and B give
                // ?type[]=A&type[]=B; null or empty Types adds no query string.
                if (filter.Types?.Any() == true)
                {
                    requestURI += "?type[]=" + String.Join("&type[]=",filter.Types);
                }

                return requestURI;
            // Personal guidelines ignore the ids and Types in the filter.
            case FolderItemRequestType.PERSONAL_GUIDELINES:
                return _api.Url + "/guidelines/personalfolders";
            default:
                Logger.LogError("No folder request type specified in the filter");
                throw new ArgumentNullException("FoldersRequestType");
        }
    }

    private MethodType GetMethodType()
    {
        return MethodType.GET;
    }

    /// <summary>
    /// folders stays null unless the response succeeded, has a body and deserializes into a
    /// non-null result; each failure is logged and swallowed here.
    /// </summary>
    private void OnFolderListAvailable(IHttpResponse response, IFolderItemFilter filter, Action<List<IFolderItem>, List<string>> onFolderListReceivedCallback)
    {
        List<IFolderItem> folders = null;
        if (response.StatusDone && !string.IsNullOrEmpty(response.Text))
        {
            try
            {
                // The filter captured at request time decides which JSON shape to expect.
                if (filter.FoldersRequestType == FolderItemRequestType.CATALOG)
                {
                    CatalogTree tree = _serializer.Deserialize<CatalogTree>(response.Text);
                    if (tree == null)
                    {
                        throw new Exception("failed to deserialize catalog tree.");
                    }
                    folders = tree.GetAllFolders();
                }
                else
                {
                    folders = _serializer.DeserializeList<IFolderItem, FolderItem>(response.Text);
                    if (folders == null)
                    {
                        throw new Exception("failed to deserialize personal folders.");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Could not populate folder item list : " + e.Message);
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }
        // The callback runs once per response, success or not; its second list argument is always
        // null.
        onFolderListReceivedCallback(folders, null);
    }
}
