/*
 * Loads Unity asset bundles by checksum, first from an in-memory cache and then from a file cache
 * or the network, depending on a loading flag. The bundle goes to the caller's callback. On a
 * memory miss, the private GetAssetBundle validates input and records one pending
 * AssetBundleRequest per checksum. Concurrent requests for the same checksum share that load and
 * chain their callbacks. Every load path that LoadAssetBundle starts ends in
 * EndAssetBundleLoading, which registers the bundle, fires the chained callbacks and drops the
 * pending entry. Awake and the injected Init must both run before any request, since they create
 * the dictionary, the services and the memory cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DataLoadingManager : MonoBehaviour
{
    /// <summary>
    /// Completion signature for BytesToAb: id carries the model3DId and version carries the
    /// checksum.
    /// </summary>
    private delegate void AbLoaded(AssetBundle bundle, string id, string version);

    /// <summary>
    /// CACHE reads only the file cache, CACHE_HTTP falls back to the network on a cache miss, and
    /// CACHE_HTTP_SAVE also writes downloaded bundles to the file cache. HTTP goes straight to the
    /// network. AutoSave matches no cache branch in LoadAssetBundle, so it is routed like HTTP.
    /// </summary>
    public enum LoadingFlag
    {
        CACHE_HTTP_SAVE,
        CACHE_HTTP,
        CACHE,
        HTTP,
        AutoSave
    }

    public static DataLoadingManager Instance
    {
        get => INSTANCE;
        private set => INSTANCE = value;
    }

    /// <summary>
    /// Unless Init changes it, this holds the enum default of 0, which is CACHE_HTTP_SAVE.
    /// </summary>
    public LoadingFlag DefaultLoadingFlag { get; set; }

    public void Awake()
    {
        // A second instance destroys only this component and returns before creating a dictionary,
        // so the first instance stays the one in use.
        if (Instance != null)
        {
            Logger.LogError("DataLoading manager must be a singleton!\n");
            Destroy(this);

            return;
        }

        Instance = this;
        _requestedAssetBundles = new Dictionary<string, AssetBundleRequest>();
    }

    //Callback : (ab, url)
    public void GetAssetBundle(string model3DId, string assetBundleUrl, string assetBundleChecksum,
                               Action<AssetBundle, string> onAssetBundleAvailableCallback)
    {
        // A memory hit calls the callback synchronously, before GetAssetBundle returns. A null
        // checksum misses here and is rejected by the private overload.
        var ab = _assetBundleInMemoryCache.TryGetAssetBundleByChecksum(assetBundleChecksum);

        if (ab != null)
            onAssetBundleAvailableCallback(ab, assetBundleUrl);
        else
            GetAssetBundle(model3DId, assetBundleUrl, assetBundleChecksum, onAssetBundleAvailableCallback,
                           DefaultLoadingFlag);
    }

    private void GetAssetBundle(string                 model3DId,
                                string                 assetBundleUrl,
                                string                 assetBundleChecksum,
                                Action<AssetBundle, string> onAssetBundleAvailableCallback,
                                LoadingFlag            flag)
    {
        Logger.Log("GetAssetBundle : " + assetBundleUrl, Logger.DebugMask.DATA_LOADING);

        // An empty URL is rejected only for HTTP. With cache flags, the file cache may still
        // satisfy the request without one.
        if (string.IsNullOrEmpty(assetBundleUrl) && flag == LoadingFlag.HTTP)
        {
            Logger.LogError("Error : trying to getAssetBundle but url is null, model3DId = '" + model3DId + "'");

            return;
        }

        if (string.IsNullOrEmpty(model3DId))
        {
            Logger.LogError("Error : trying to getAssetBundle but model3DId is null, url = '" + assetBundleUrl + "'");

            return;
        }

        if (onAssetBundleAvailableCallback == null)
        {
            Logger.LogError("Error : Trying to load assetbundle without callback, model3DId = '" + model3DId + "'");

            return;
        }

        if (string.IsNullOrEmpty(assetBundleChecksum))
        {
            Logger.LogError("Error : trying to getAssetBundle but checksum is null, model3DId = '" + model3DId
                            + "' url = '" + assetBundleUrl + "'");

            return;
        }

        // A caller joining a pending load has its own URL ignored. Its callback later receives the
        // first request's URL or the response URI.
        if (_requestedAssetBundles.ContainsKey(assetBundleChecksum)) //is requested
        {
            //ne pas DL 2 fois : on ajoute juste ce "listenner" a la callback
            var abRequest = _requestedAssetBundles[assetBundleChecksum];
            abRequest.OnAvailableCallback += onAssetBundleAvailableCallback;
        }
        else //add the request
        {
            // The entry must exist before loading starts, because the cache read-error path
            // reaches OnAbLoadedFromCache synchronously and indexes this dictionary.
            _requestedAssetBundles.Add(assetBundleChecksum,
                                       new AssetBundleRequest(onAssetBundleAvailableCallback, assetBundleUrl, flag));
            LoadAssetBundle(model3DId, assetBundleUrl, assetBundleChecksum, flag);
        }
    }

    /// <summary>
    /// Called by Zenject injection rather than by code in this class.
    /// </summary>
    [UsedImplicitly]
    [Inject]
    private void Init(INetwork         network,
                      ICacheStorage    fileCacheStorage,
                      ISessionInfo     sessionInfo)
    {
        _network = network;
        _cacheStorage = fileCacheStorage;
        _assetBundleInMemoryCache = new AssetBundleInMemoryCache();

        // DEV and ITEST environments bypass the file cache entirely by defaulting to HTTP.
        if (sessionInfo.Environment == LORREDORUrlParser.EnvironmentType.DEV
            || sessionInfo.Environment == LORREDORUrlParser.EnvironmentType.ITEST)
            DefaultLoadingFlag = LoadingFlag.HTTP;
    }

    private void LoadAssetBundle(string model3DId, string assetBundleUrl, string assetBundleChecksum, LoadingFlag flag)
    {
        // Without a storage service every request is downgraded to a network download, whatever
        // its flag.
        if (_cacheStorage == null)
            flag = LoadingFlag.HTTP;

        //we check wheter we should write or read files
        if (flag == LoadingFlag.CACHE || flag == LoadingFlag.CACHE_HTTP || flag == LoadingFlag.CACHE_HTTP_SAVE)
            TryGetAssetBundleOnCache(model3DId, assetBundleUrl, assetBundleChecksum);
        else
            TryGetAssetBundleByRequest(model3DId, assetBundleUrl, assetBundleChecksum);
    }

    private void TryGetAssetBundleOnCache(string model3DId, string assetBundleUrl, string assetChecksum)
    {
        Logger.Log("TryGetAssetBundleOnCache : " + model3DId, Logger.DebugMask.DATA_LOADING);

        // Files are keyed by model3DId, but the stored version must also match the checksum, so a
        // stale file counts as a miss.
        if (_cacheStorage.Has(model3DId) && _cacheStorage.MatchesVersion(model3DId, assetChecksum))
            GetAssetBundleOnCache(model3DId, assetChecksum);
        else
            AssetBundleLoadingOnCacheFail(model3DId, assetBundleUrl, assetChecksum);
    }

    private void GetAssetBundleOnCache(string model3DId, string assetChecksum)
    {
        try
        {
            var bundleBytes = _cacheStorage.Get(model3DId);
            StartCoroutine(BytesToAb(bundleBytes, model3DId, assetChecksum, OnAbLoadedFromCache));
        }
        catch (Exception e)
        {
            Logger.LogError("AssetBundle file read error!\n" + e);
            // A read exception is handled like a corrupt bundle: the entry is deleted and the
            // network fallback is considered.
            OnAbLoadedFromCache(null, model3DId, assetChecksum);
        }
    }

    private IEnumerator BytesToAb(byte[] data, string id, string version, AbLoaded abLoaded)
    {
        AssetBundle bundle = null;
        // The coroutine waits for the asynchronous load to finish before reading the result. Unity
        // leaves assetBundle null when the bytes are not a valid bundle.
        var bundleCreateRequest = AssetBundle.LoadFromMemoryAsync(data);
        yield return bundleCreateRequest;

        if (bundleCreateRequest != null)
            bundle = bundleCreateRequest.assetBundle;

        abLoaded(bundle, id, version);
    }

    private void OnAbLoadedFromCache(AssetBundle bundle, string model3DId, string assetChecksum)
    {
        // The cache path does not carry the URL, so it is read back from the pending request.
        var assetBundleUrl = _requestedAssetBundles[assetChecksum].Url;

        if (bundle == null)
        {
            // Deleting the unreadable file keeps later loads from hitting the same bad entry.
            _cacheStorage.Delete(model3DId);
            AssetBundleLoadingOnCacheFail(model3DId, assetBundleUrl, assetChecksum);
        }
        else
        {
            EndAssetBundleLoading(bundle, model3DId, assetChecksum, assetBundleUrl);
        }
    }

    private void TryGetAssetBundleByRequest(string model3DId, string assetBundleUrl, string checksum)
    {
        Logger.Log("TryGetAssetBundleByRequest : " + model3DId, Logger.DebugMask.DATA_LOADING);

        // The lambda captures checksum and model3DId, so the response can be matched to its
        // pending request.
        _network.SendRequestAsync(assetBundleUrl,
                                  response => OnAssetBundleResponseAvailable(response, checksum, model3DId));
    }

    private void OnAssetBundleResponseAvailable(IHttpResponse response, string assetChecksum,
                                                string model3DId)
    {
        Logger.Log("OnAssetBundleResponseAvailable", Logger.DebugMask.DATA_LOADING);

        if (response.StatusDone) //if we have downloaded the asset
            StartCoroutine(BytesToAb(response.Bytes, model3DId, assetChecksum,
                                     (bundle, id, version) =>
                                     {
                                         // Callbacks on this path receive the response's
                                         // RequestURI as the URL.
                                         OnAbLoadedFromRequest(response.Bytes, bundle, id, version,
                                                               response.RequestURI);
                                     }));
        else
        {
            Logger.LogError("Error when downloading asset bundle : " + response.RequestURI + "\n");
            EndAssetBundleLoading(null, model3DId, assetChecksum, response.RequestURI);
        }
    }

    private void OnAbLoadedFromRequest(byte[] data, AssetBundle bundle, string model3DId, string assetChecksum,
                                       string assetBundleUrl)
    {
        var request = _requestedAssetBundles[assetChecksum];

        // Only bytes that parsed into a bundle are saved, and only for CACHE_HTTP_SAVE. A save
        // failure is logged, and the bundle is still delivered.
        if (bundle != null && request.Flag == LoadingFlag.CACHE_HTTP_SAVE) //wanna cache asset
            try
            {
                _cacheStorage.Set(data, model3DId, assetChecksum);
            }
            catch (Exception e)
            {
                Logger.LogError("Could not save assetbundle file in cache!\n" + e);
            }

        EndAssetBundleLoading(bundle, model3DId, assetChecksum, assetBundleUrl);
    }

    private void AssetBundleLoadingOnCacheFail(string model3DId, string assetBundleUrl, string assetChecksum)
    {
        Logger.Log("AssetBundleLoadingOnCacheFail", Logger.DebugMask.DATA_LOADING);

        // The fallback decision uses the flag stored with the pending request, not the one passed
        // to LoadAssetBundle.
        if (_requestedAssetBundles[assetChecksum].Flag == LoadingFlag.CACHE_HTTP
            || _requestedAssetBundles[assetChecksum].Flag == LoadingFlag.CACHE_HTTP_SAVE)
            TryGetAssetBundleByRequest(model3DId, assetBundleUrl, assetChecksum);
        else
            EndAssetBundleLoading(null, model3DId, assetChecksum, assetBundleUrl);
    }

    private void EndAssetBundleLoading(AssetBundle bundle, string model3DId, string assetChecksum,
                                       string assetBundleUrl)
    {
        Logger.Log("EndAssetBundleLoading : " + model3DId, Logger.DebugMask.DATA_LOADING);

        // A null bundle is still forwarded, so every callback must handle null.
        if (bundle == null)
            Logger.LogError("Fail to load AB, Bundle with model3DId : " + model3DId + ", is null !\n");

        // Registration happens before the callbacks run, so a callback that requests the same
        // checksum again gets a memory hit. RegisterAssetBundle ignores null bundles and checksums
        // already registered.
        _assetBundleInMemoryCache.RegisterAssetBundle(bundle, assetChecksum);
        _requestedAssetBundles[assetChecksum].OnAvailableCallback(bundle, assetBundleUrl);
        _requestedAssetBundles.Remove(assetChecksum);
    }

    /// <summary>
    /// Each cached bundle is unloaded with Unload(false), which keeps objects already loaded from
    /// it, and the memory cache is emptied. Pending requests are not touched.
    /// </summary>
    public void UnloadAllRegisteredAssetBundles()
    {
        _assetBundleInMemoryCache.UnloadAllRegisteredAssetBundles();
    }

    private static DataLoadingManager INSTANCE;

    private ICacheStorage _cacheStorage;
    private Dictionary<string, AssetBundleRequest> _requestedAssetBundles;
    private INetwork _network;
    private AssetBundleInMemoryCache _assetBundleInMemoryCache;

    /// <summary>
    /// One in-flight load. The callback is settable so joining callers can be added with +=, while
    /// the URL and flag stay fixed from the first caller.
    /// </summary>
    private class AssetBundleRequest
    {
        public AssetBundleRequest(Action<AssetBundle, string> onAvailableCallback, string url, LoadingFlag flag)
        {
            OnAvailableCallback = onAvailableCallback;
            _url = url;
            _flag = flag;
        }

        public Action<AssetBundle, string> OnAvailableCallback { get; set; }

        public string Url => _url;

        public LoadingFlag Flag => _flag;

        private readonly LoadingFlag _flag;
        private readonly string _url;
    }
}
