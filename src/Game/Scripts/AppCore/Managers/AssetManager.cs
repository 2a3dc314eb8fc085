/*
 * A Unity singleton that hands out clones of cached prefab templates and downloads textures into
 * reference-counted low- and high-definition pools. It also batches catalog-item requests and
 * loads bay themes one batch at a time. Catalog requests flow from RequestLibEntry into a queue,
 * which Update drains into batches. Each batch is split by provenance into catalog queries,
 * followed by an asset-bundle location query, and ends in OnCatalogItemsReceived, which builds
 * LibEntry objects and fires the stored callbacks. Texture and bay-theme requests for an id
 * already in flight are merged rather than sent again. Awake must run first because it creates
 * every collection, and the Zenject-injected Init supplies the network and provider services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORREDOR.Displayer.Resources;
using LORREDOR.Displayer.Themes;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[AddComponentMenu("LORREDOR/Displayer/Managers/Asset manager")]
public class AssetManager : MonoBehaviour
{
	/// <summary>
	/// Instantiated in Start and registered as the bay theme with id "-1", which GetDefaultBayTheme
	/// returns.
	/// </summary>
	public GameObject m_g2dDefaultThemeObject;
	/// <summary>
	/// Source prefab for GetG2DTemplate; its prepared, inactive copy is cached in the next field.
	/// </summary>
	public GameObject m_g2dTemplate;
	private GameObject m_g2dTemplateInstance;
	/// <summary>
	/// Source prefab for GetCube; the prepared, inactive copy is kept in m_cubeInstance.
	/// </summary>
	public GameObject m_cube;
	private GameObject m_cubeInstance;
	public GameObject m_sphere;
	/// <summary>
	/// Fallback used when a texture download fails. It is registered as non-destroyable and never
	/// compressed or contoured.
	/// </summary>
	public Texture2D m_defaultTexture;
	public Texture2D m_transparentTexture;
	/// <summary>
	/// Looked up by GameObject name in GetInternalPrefab; the first prefab with a matching name
	/// wins.
	/// </summary>
	public List<GameObject> m_internalPrefabs =
		new List<GameObject>();

	/// <summary>
	/// Prepared inactive templates of internal prefabs, keyed by prefab name, built on first use.
	/// </summary>
	private Dictionary<string, GameObject> m_internalPrefabsInstances =
		new Dictionary<string, GameObject>();

	/// <summary>
	/// Sum of both texture pools' sizes, refreshed whenever an entry is registered or removed.
	/// </summary>
	public int m_registeredTexturesCount;

	// Singleton only available at runtime
	private static AssetManager m_instance;

	/// <summary>
	/// Raised after each library entry is added to LibEntry.Library, whether or not any caller was
	/// waiting for it.
	/// </summary>
	public event Action OnResourceLoaded;

	/// <summary>
	/// Pending texture downloads keyed by texture id. The LD and HD request paths share this one
	/// map, so a request for an id that is already pending joins that download regardless of
	/// resolution.
	/// </summary>
	private Dictionary<string, TextureRequest> m_requestedTextures;

	/// <summary>
	/// Low-definition textures keyed by texture id; an entry is removed when its reference count
	/// reaches zero.
	/// </summary>
	private Dictionary<string, Texture2DResource> m_loadedTextures;

	/// <summary>
	/// High-definition textures keyed by texture id, with the same reference-counting rule as the
	/// low-definition pool.
	/// </summary>
	private Dictionary<string, Texture2DResource> m_loadedHDTextures;
        

	/// <summary>
	/// Id and provenance pairs waiting for a slot in the batch that Update fills.
	/// </summary>
	private Queue<KeyValuePair<string, ItemProvenance>> m_requestedLibraryEntries;

	/// <summary>
	/// Highest length the request queue has reached; used as the denominator of
	/// LibraryEntriesLoadingProgress.
	/// </summary>
	private int m_requestedLibraryEntriesMaxCount;

	/// <summary>
	/// Total catalog items received so far; the numerator of LibraryEntriesLoadingProgress.
	/// </summary>
	private int m_receivedLibraryEntriesCount;

	/// <summary>
	/// The batch being filled; it is sent when it reaches MaxLibraryEntriesProcessedSimultaneously
	/// or after the idle timeout in Update.
	/// </summary>
	private List<KeyValuePair<string, ItemProvenance>> m_requestedLibraryEntriesToProcess;

	/// <summary>
	/// Callbacks waiting for each library entry id. Having a key here means a request is
	/// outstanding, and repeat requests are combined into one multicast delegate.
	/// </summary>
	private Dictionary<string, Action<LibEntry>> m_onLibEntryAvailableCallbacks;

    /// <summary>
    /// Cap on how many queued items Update instantiates in a single frame.
    /// </summary>
    public int m_maxLoadedItemsAtOncePerFrame = 5;

	/// <summary>
	/// Seconds a partial batch has waited with no new queued entries; Update flushes it once this
	/// passes 2.
	/// </summary>
	private float m_lastRequestedLibEntriesElapsedTime;

	/// <summary>
	/// Batch size is chosen on first read and cached: 32 when a GuidelineManager instance exists,
	/// otherwise 64. A backing value of zero means it has not been chosen yet.
	/// </summary>
	public int MaxLibraryEntriesProcessedSimultaneously
	{
		get
		{
			if(_maxLibraryEntriesProcessedSimultaneously == 0)
			{
				if(GuidelineManager.GetInstance() != null)
				{
					_maxLibraryEntriesProcessedSimultaneously = 32;
				}
				else
				{
					_maxLibraryEntriesProcessedSimultaneously = 64;
				}
			}

			return _maxLibraryEntriesProcessedSimultaneously;
		}
	}

	private int _maxLibraryEntriesProcessedSimultaneously;

	/// <summary>
	/// True while a bay-theme batch is loading; RequestBayThemes queues new batches instead of
	/// starting them while this is set.
	/// </summary>
	private bool m_isRequestingBayThemes = false;

	/// <summary>
	/// Bay-theme batches requested while another was loading, started one at a time in FIFO order
	/// by OnBayThemesAvailable.
	/// </summary>
	private Queue<BayThemesToRequest> m_bayThemesToRequest;

	/// <summary>
	/// Callback of the batch currently loading, invoked once every entry in it has finished.
	/// </summary>
	private Action m_onBayThemesAvailable;

	/// <summary>
	/// Bay theme entries whose resources are still loading; the batch is complete when this list
	/// becomes empty.
	/// </summary>
	private List<BayThemeEntry> m_loadingBayThemesEntries;

	/// <summary>
	/// Loaded bay themes keyed by id, including the default theme "-1" added in Start.
	/// </summary>
	private Dictionary<string, BayThemeEntry> m_bayThemeEntries;

	/// <summary>
	/// Items waiting for their visual representation; Update processes at most
	/// m_maxLoadedItemsAtOncePerFrame of them each frame.
	/// </summary>
	private Queue<DummyLibItem> m_itemsToLoad;

	/// <summary>
	/// One-shot completion callbacks per queued item, removed after they run.
	/// </summary>
	private Dictionary<DummyLibItem, Action> m_onItemLoadedCallbacks;

	/// <summary>
	/// Running total of items processed by Update, shown only in the OnGUI overlay.
	/// </summary>
	private int m_loadedItemCount;

	/// <summary>
	/// Services supplied by the injected Init method; they are unset until Zenject injects this
	/// component.
	/// </summary>
	private INetwork _network;
	private ElementFilterFactory<ICatalogItemFilter> _catalogFilterFactory;
	private ICatalogItemListRequester _itemListRequester;
	private ElementFilterFactory<IAssetFilter> _assetFilterFactory;
	private IAssetBundleResourceLocationListRequester _assetBundleLocationsRequester;
	private IItemTypes _itemTypes;
	private IExtrudedImageModelProvider _extrudedImageModelProvider;
	private ContourExtractorFactory _contourFactory;
	private ITwoSidedModelProvider _twoSidedModelProvider;
	private IVisualModelProvider _visualModelProvider;
	private IFloorplanModelProvider _floorplanModelProvider;
	private IBayPartModelsProvider _bayPartModelsProvider;
	private IGlorifierModelProvider _glorifierModelProvider;
	private LazyInject<IPlanogramTexturesRequester> _planogramTexturesRequester;
	private LazyInject<ISessionInfo> _sessionInfo;
	/// <summary>
	/// Returns null until the first Awake has run.
	/// </summary>
	public static AssetManager GetInstance()
	{
		return m_instance;
	}

	/// <summary>
	/// A second instance logs an error and destroys only its own component, leaving its GameObject
	/// in place. Every collection is created here, so the request methods and Update depend on
	/// Awake having run.
	/// </summary>
	public void Awake()
	{
		if (m_instance != null)
		{
			Logger.LogError("Asset manager must be a singleton!\n");
			Destroy(this);
			return;
		}

		m_instance = this;

		Logger.Log("Asset manager initialized\n", Logger.DebugMask.AssetManager);

		m_requestedTextures = new Dictionary<string, TextureRequest>();
        m_loadedTextures = new Dictionary<string, Texture2DResource>();
        m_loadedHDTextures = new Dictionary<string, Texture2DResource>();
        m_requestedLibraryEntries =
			new Queue<KeyValuePair<string, ItemProvenance>>();

		m_requestedLibraryEntriesToProcess =
			new List<KeyValuePair<string, ItemProvenance>>();

	    m_onLibEntryAvailableCallbacks =
		    new Dictionary<string, Action<LibEntry>>();

		// bay themes
		m_bayThemesToRequest = new Queue<BayThemesToRequest>();
		m_loadingBayThemesEntries = new List<BayThemeEntry>();
		m_bayThemeEntries = new Dictionary<string, BayThemeEntry>();

	    // items
	    m_itemsToLoad = new Queue<DummyLibItem>();
	    m_onItemLoadedCallbacks = new Dictionary<DummyLibItem, Action>();
    }

	/// <summary>
	/// The default theme has id "-1" and an empty URL, so it is never downloaded. Without the
	/// default theme object, GetDefaultBayTheme logs an error and returns null.
	/// </summary>
	public void Start()
	{
		// bay theme default
		if (m_g2dDefaultThemeObject != null)
		{
			var defaultTheme = new BayThemeEntry("-1", string.Empty);
			defaultTheme.SetThemeTemplateObject(Instantiate(m_g2dDefaultThemeObject));
			m_bayThemeEntries.Add("-1", defaultTheme);
		}
        
    }

    /// <summary>
    /// Appended to every bay-theme resource URL built in RequestBayThemeEntryResources.
    /// </summary>
    public string GetAssetSuffix()
	{
		return "_unity5-4.assetbundle";
	}

	/// <summary>
	/// Clones the prefab and gives each distinct shared material its own copy, so later material
	/// changes do not touch the prefab's materials. The map makes renderers that shared a material
	/// in the source share the same copy in the clone. The result is left inactive so it can serve
	/// as a template for further clones.
	/// </summary>
	private GameObject PrepareInstance(GameObject go)
	{
		var instance = Instantiate(go);
		var renderers = instance.GetComponentsInChildren<MeshRenderer>();

		var instantiatedMaterials = new Dictionary<Material, Material>();

		foreach (var renderer in renderers)
		{
			foreach (var mat in renderer.sharedMaterials)
			{
				if (!instantiatedMaterials.ContainsKey(mat))
				{
					instantiatedMaterials[mat] = Instantiate(mat);
				}
			}
		}

		// The array is copied, edited and assigned back because changing elements of the returned
		// array alone does not update the renderer.
		foreach (var renderer in renderers)
		{
			var mats = renderer.sharedMaterials;
			for (var i = 0; i < mats.Length; ++i)
			{
				mats[i] = instantiatedMaterials[mats[i]];
			}

			renderer.sharedMaterials = mats;
		}

		instance.SetActive(false);

		return instance;
	}

	/// <summary>
	/// The template is prepared once, on the first call. Each call then returns a new, active clone
	/// that the caller owns.
	/// </summary>
	public GameObject GetCube()
	{
		if (m_cubeInstance == null)
		{
			m_cubeInstance = PrepareInstance(m_cube);
		}

		var go = Instantiate(m_cubeInstance);
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// Works like GetCube, built from the g2d template prefab.
	/// </summary>
	public GameObject GetG2DTemplate()
	{
		if (m_g2dTemplateInstance == null)
		{
			m_g2dTemplateInstance = PrepareInstance(m_g2dTemplate);
		}

		var go = Instantiate(m_g2dTemplateInstance);
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// An unknown name logs an error and returns null. Otherwise the prepared template is cached
	/// per name and each call returns a new, active clone.
	/// </summary>
	public GameObject GetInternalPrefab(string name)
	{
		GameObject template = null;

		foreach (var internalPrefab in m_internalPrefabs)
		{
			if (internalPrefab.name.Equals(name))
			{
				template = internalPrefab;
				break;
			}
		}

		if (template == null)
		{
			Debug.LogError(name + " is not listed in the AssetManager's internal prefabs!");
			return null;
		}

		GameObject instance;
		if (!m_internalPrefabsInstances.TryGetValue(template.name, out instance))
		{
			instance = PrepareInstance(template);
			m_internalPrefabsInstances.Add(template.name, instance);
		}

		var go = Instantiate(instance);
		go.SetActive(true);
		return go;
	}

	public IVisualModelProvider GetVisualModelProvider()
	{
		return _visualModelProvider;
	}

	public IFloorplanModelProvider GetFloorplanModelProvider()
	{
		return _floorplanModelProvider;
	}

	public IExtrudedImageModelProvider GetExtrudedImageModelProvider()
	{
		return _extrudedImageModelProvider;
	}

	public IBayPartModelsProvider GetBayPartModelsProvider()
	{
		return _bayPartModelsProvider;
	}

	public IGlorifierModelProvider GetGlorifierModelProvider()
	{
		return _glorifierModelProvider;
	}

	/// <summary>
	/// Reading Value resolves the lazily injected requester on first use.
	/// </summary>
	public IPlanogramTexturesRequester GetPlanogramTexturesRequester()
	{
		return _planogramTexturesRequester.Value;
	}

	/// <summary>
	/// Moves queued entries into the batch until it is full. A full batch is sent at once. When the
	/// queue is empty but a partial batch remains, the batch is sent after more than 2 seconds.
	/// Example with a batch size of 64 and 100 queued entries: 64 are sent this frame, and the
	/// remaining 36 wait for the timeout. The timer is reset only when a full batch empties the
	/// queue; after a timed flush it stays above 2, so a later partial batch goes out on the next
	/// frame.
	/// </summary>
	public void Update()
	{
		if(m_requestedLibraryEntries.Count > 0)
		{
			while(m_requestedLibraryEntriesToProcess.Count < MaxLibraryEntriesProcessedSimultaneously &&
				m_requestedLibraryEntries.Count > 0)
			{
				m_requestedLibraryEntriesToProcess.Add(m_requestedLibraryEntries.Dequeue());
			}

			if (m_requestedLibraryEntriesToProcess.Count == MaxLibraryEntriesProcessedSimultaneously)
			{
				ProcessRequestedLibEntries();

				if (m_requestedLibraryEntries.Count == 0)
				{
					m_lastRequestedLibEntriesElapsedTime = 0f;
				}
			}
		}
		else if (m_requestedLibraryEntriesToProcess.Count > 0)
		{
			m_lastRequestedLibEntriesElapsedTime += Time.deltaTime;
			if (m_lastRequestedLibEntriesElapsedTime > 2f)
			{
				ProcessRequestedLibEntries();
			}
		}

		// Spreads item instantiation over frames. Each dequeued item is instantiated, scaled, and
		// then has its completion callback invoked.
		if (m_itemsToLoad.Count > 0)
		{
			for (var i = 0; m_itemsToLoad.Count > 0 &&  i < m_maxLoadedItemsAtOncePerFrame; i++)
			{
				var item = m_itemsToLoad.Dequeue();
				InstantiateVisualRepresentation(item);
				ApplySerializedScale(item);
				OnItemContentLoaded(item);

				++m_loadedItemCount;

			}
		}
	}

	/// <summary>
	/// Debug overlay drawn only in screenshot mode: a 700-pixel-wide strip near the top right
	/// showing queue and load counts.
	/// </summary>
	void OnGUI()
	{
		if (ScreenshoterManager.GetInstance() != null)
		{
			GUI.Box(new Rect(Screen.width - 700, 60f, 700f, 25f), string.Empty);
			GUILayout.BeginArea(new Rect(Screen.width - 680, 60f, 680f, 25f));
			GUILayout.BeginHorizontal();
			GUILayout.Label("[AssetManager items to load: " + m_itemsToLoad.Count.ToString() +
			                "  full count : " + m_loadedItemCount.ToString() +
			                "]  [SceneManager loaded item count: " + SceneManager.GetInstance().LoadedItemFullCount.ToString() +
			                "]  time: " + Time.timeSinceLevelLoad.ToString());
			GUILayout.EndHorizontal();
			GUILayout.EndArea();
		}
	}

	/// <summary>
	/// Received items divided by the peak queue length, or 0 if nothing was ever queued. Example: a
	/// peak of 40 with 10 received gives 0.25.
	/// </summary>
	public float LibraryEntriesLoadingProgress
	{
		get
		{
			if (m_requestedLibraryEntriesMaxCount > 0)
			{
				return (float)m_receivedLibraryEntriesCount / m_requestedLibraryEntriesMaxCount;
			}

			return 0f;
		}
	}

	/// <summary>
	/// A null or unknown id logs an error and returns null. Use HasBayTheme to check without
	/// logging.
	/// </summary>
	public BayThemeEntry GetBayTheme([CanBeNull] string themeId)
	{
		BayThemeEntry bayThemeEntry = null;

		if (themeId == null || !m_bayThemeEntries.TryGetValue(themeId, out bayThemeEntry))
		{
			Logger.LogError("Unable to find bay theme entry with id : " + themeId + "\n");
		}

		return bayThemeEntry;
	}

	public BayThemeEntry GetDefaultBayTheme()
	{
		return GetBayTheme("-1");
	}

	public bool HasBayTheme([CanBeNull] string themeId)
	{
		return themeId != null && m_bayThemeEntries.ContainsKey(themeId);
	}

	/// <summary>
	/// Zenject calls this method to inject dependencies. The two LazyInject parameters are resolved
	/// only when their Value is first read.
	/// </summary>
	[Inject, UsedImplicitly]
	private void Init(
		INetwork network,
		ElementFilterFactory<ICatalogItemFilter> catalogItemFilterFactory,
		ICatalogItemListRequester itemListRequester,
		ElementFilterFactory<IAssetFilter> assetFilterFactory,
		IAssetBundleResourceLocationListRequester assetBundleLocationsRequester,
		IItemTypes itemTypes,
		IExtrudedImageModelProvider extrudedImageModelProvider,
		ContourExtractorFactory contourFactory,
		LazyInject<ISessionInfo> sessionInfo,
		ITwoSidedModelProvider twoSidedModelProvider,
		IVisualModelProvider visualModelProvider,
		IFloorplanModelProvider floorplanModelProvider,
		IBayPartModelsProvider bayPartModelsProvider,
		IGlorifierModelProvider glorifierModelProvider,
		LazyInject<IPlanogramTexturesRequester> planogramTexturesRequester)
	{
		_network = network;
		_catalogFilterFactory = catalogItemFilterFactory;
		_itemListRequester = itemListRequester;
		_assetFilterFactory = assetFilterFactory;
		_assetBundleLocationsRequester = assetBundleLocationsRequester;
		_itemTypes = itemTypes;
		_sessionInfo = sessionInfo;
		_extrudedImageModelProvider = extrudedImageModelProvider;
		_contourFactory = contourFactory;
		_twoSidedModelProvider = twoSidedModelProvider;
		_visualModelProvider = visualModelProvider;
		_floorplanModelProvider = floorplanModelProvider;
		_bayPartModelsProvider = bayPartModelsProvider;
		_glorifierModelProvider = glorifierModelProvider;
		_planogramTexturesRequester = planogramTexturesRequester;
	}

	/// <summary>
	/// Linear scan of the current loading batch, used to skip duplicate ids within one request.
	/// </summary>
	private bool IsBayThemeEntryLoading(string id)
	{
		for (int i = 0; i < m_loadingBayThemesEntries.Count; ++i)
		{
			if (m_loadingBayThemesEntries[i].Id == id)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Completion callback for each theme entry. It moves the entry from the loading list into the
	/// loaded map, and the last one to finish ends the batch. The explicit cast throws for any
	/// other theme type, while null passes through and is logged.
	/// </summary>
	private void OnBayThemeEntryResourcesLoaded(VisualElementThemeEntry visualElementThemeEntry)
	{
		BayThemeEntry bayThemeEntry = (BayThemeEntry) visualElementThemeEntry;
		if (bayThemeEntry != null && bayThemeEntry.Id != null)
		{
			if (m_loadingBayThemesEntries.Contains(bayThemeEntry))
			{
				m_bayThemeEntries.Add(bayThemeEntry.Id, bayThemeEntry);
				m_loadingBayThemesEntries.Remove(bayThemeEntry);

				if (m_loadingBayThemesEntries.Count == 0)
				{
					OnBayThemesAvailable();
				}
			}
			else
			{
				Logger.LogError("Bay theme entry is not in loading list!\n");
			}
		}
		else
		{
			Logger.LogError("Invalid bay theme entry!\n");
		}
	}

	/// <summary>
	/// The flag is cleared before the callback runs, so a RequestBayThemes call made inside the
	/// callback starts at once instead of being queued. The next queued batch is started
	/// afterwards.
	/// </summary>
	private void OnBayThemesAvailable()
	{
		m_isRequestingBayThemes = false;
		m_onBayThemesAvailable.Invoke();

		if (m_bayThemesToRequest.Count > 0)
		{
			var bayThemesToRequest = m_bayThemesToRequest.Dequeue();
			RequestBayThemesInternal(bayThemesToRequest.bayThemesIds, bayThemesToRequest.onAvailableCallback);
		}
	}

	/// <summary>
	/// Drops null ids and ids already loaded. Example: ["-1", "7", null] with only "-1" loaded
	/// requests just "7". If nothing is left to load, the callback runs synchronously through
	/// OnBayThemesAvailable.
	/// </summary>
	private void RequestBayThemesInternal(List<string> bayThemesIds, Action onBayThemesAvailable)
	{
		List<string> bayThemesIdToRequest = new List<string>();

        for (var i = 0; i < bayThemesIds.Count; ++i)
		{
			string bayThemesId = bayThemesIds[i];
			if (bayThemesId != null && !m_bayThemeEntries.ContainsKey(bayThemesId))
			{
				bayThemesIdToRequest.Add(bayThemesId);
			}
		}

		m_onBayThemesAvailable = onBayThemesAvailable;
		if (bayThemesIdToRequest.Count > 0)
		{
			m_isRequestingBayThemes = true;
			RequestBayThemeEntryResources(bayThemesIdToRequest);
		}
		else
		{
			OnBayThemesAvailable();
		}
	}

	/// <summary>
	/// Builds one entry per id under ClientBaseUrl + "/resource/visualElementTheme/{id}/style" +
	/// suffix. All entries are added before any load starts, so the list cannot reach zero and
	/// signal completion while entries are still being added.
	/// </summary>
	private void RequestBayThemeEntryResources(List<string> bayThemesIdsToRequest)
	{
		m_loadingBayThemesEntries.Clear();
		string resourceSuffix = GetAssetSuffix();
		foreach (string bayThemesId in bayThemesIdsToRequest)
		{
            if (!m_bayThemeEntries.ContainsKey(bayThemesId) && !IsBayThemeEntryLoading(bayThemesId))
			{
				var url = _sessionInfo.Value.ClientBaseUrl + "/resource/visualElementTheme/" + bayThemesId + "/style" + resourceSuffix;
				var newBayThemeEntry = new BayThemeEntry(bayThemesId, url);
				m_loadingBayThemesEntries.Add(newBayThemeEntry);
			}
		}

		if (m_loadingBayThemesEntries.Count > 0)
		{
			foreach (BayThemeEntry bayThemeEntry in m_loadingBayThemesEntries)
			{
				bayThemeEntry.LoadResources(OnBayThemeEntryResourcesLoaded);
			}
		}
		else
		{
			OnBayThemesAvailable();
		}
	}

	/// <summary>
	/// Only one bay-theme batch loads at a time; later calls wait in m_bayThemesToRequest.
	/// </summary>
	public void RequestBayThemes(List<string> bayThemesIds, Action onBayThemesAvailable)
	{
		if (m_isRequestingBayThemes)
		{
			m_bayThemesToRequest.Enqueue(new BayThemesToRequest(bayThemesIds, onBayThemesAvailable));
		}
		else
		{
			RequestBayThemesInternal(bayThemesIds, onBayThemesAvailable);
		}
	}

	/// <summary>
	/// Sends the response text to the callback. If sending the request throws, the error is logged
	/// and the callback receives null.
	/// </summary>
	public void RequestItemCompositeSource(string itemId, string itemCompositeSourceUrl, Action<string> onSourceAvailable)
	{
		try {
			_network.SendRequestAsync(
				itemCompositeSourceUrl,
				r => { onSourceAvailable(r.Text); },
				Priority.HIGH);
		}
		catch (Exception ex) {
			Logger.LogError("Error while requesting source for composite " + itemId + "\n" + ex.Message);
			if (onSourceAvailable != null)
			{
				onSourceAvailable(null);
			}
		}
	}

	/// <summary>
	/// The pool is chosen by the current HD setting. The reference this adds is released through
	/// RemoveReferenceOnTexture, which chooses the pool again from the setting at that moment.
	/// </summary>
	public Texture2DResource GetTexture(string textureId)
	{
		return UseHDTexture() ? GetHDTexture(textureId) : GetLDTexture(textureId);
	}
	
	/// <summary>
	/// Returns only textures that are already loaded: a miss returns null and does not start a
	/// download. A hit adds one reference, which the caller owns.
	/// </summary>
	public Texture2DResource GetLDTexture(string textureId)
	{
		if (string.IsNullOrEmpty(textureId))
		{
			return null;
		}

		Texture2DResource texture2DResource;
		if (m_loadedTextures.TryGetValue(textureId, out texture2DResource))
		{
			texture2DResource.AddReference();
			return texture2DResource;
		}

		return null;
	}
	
	public Texture2DResource GetHDTexture(string textureId)
	{
		if (string.IsNullOrEmpty(textureId))
		{
			return null;
		}

		Texture2DResource texture2DResource;
		if (m_loadedHDTextures.TryGetValue(textureId, out texture2DResource))
		{
			texture2DResource.AddReference();
			return texture2DResource;
		}

		return null;
	}

	public void RemoveReferenceOnTexture(string textureId)
	{
		if (UseHDTexture())
			RemoveReferenceOnHDTexture(textureId);
		else
			RemoveReferenceOnLDTexture(textureId);
	}

	/// <summary>
	/// Releases one reference and drops the pool entry when the count reaches zero. An unknown id
	/// only logs a warning, while the HD variant logs an error.
	/// </summary>
	public void RemoveReferenceOnLDTexture(string textureId)
	{
		Texture2DResource texture2DResource;
		if (!string.IsNullOrEmpty(textureId)
			&& m_loadedTextures.TryGetValue(textureId, out texture2DResource))
		{
			texture2DResource.RemoveReference();

			if (texture2DResource.GetReferencesCount() == 0)
			{
				m_loadedTextures.Remove(textureId);
				m_registeredTexturesCount = m_loadedTextures.Count + m_loadedHDTextures.Count;
			}
		}
		else
		{
			Logger.LogWarning("Unable to destroy 2d texture resource : " + textureId + " as it does not exist!\n");
		}
	}

	public void RemoveReferenceOnHDTexture(string textureId)
	{
		Texture2DResource hdTexture2DResource;
		if (!string.IsNullOrEmpty(textureId)
		    && m_loadedHDTextures.TryGetValue(textureId, out hdTexture2DResource))
		{
			hdTexture2DResource.RemoveReference();

			if (hdTexture2DResource.GetReferencesCount() == 0)
			{
				m_loadedHDTextures.Remove(textureId);
				m_registeredTexturesCount = m_loadedTextures.Count + m_loadedHDTextures.Count;
			}
		}
		else
		{
			Logger.LogError("Unable to destroy 2d texture resource : " + textureId + " as it does not exist!\n");
		}
	}

	/// <summary>
	/// A null location answers the callback at once with (null, null). Otherwise the HD or LD URL
	/// is chosen by the same setting GetTexture uses.
	/// </summary>
	public void RequestTexture(IImageLocation textureLocation, Action<Texture2DResource, string> onTextureAvailableCallback, bool compress = false, bool extractContour = false)
	{
		if (textureLocation == null)
		{
			Logger.LogError("Texture request info are null : can't request texture");
			if (onTextureAvailableCallback != null)
			{
				onTextureAvailableCallback(null, null);
			}
			return;
		}

		if (UseHDTexture())
			RequestHDTexture(textureLocation.Id, textureLocation.HidefURL, onTextureAvailableCallback, compress, extractContour);
		else
			RequestLDTexture(textureLocation.Id, textureLocation.LodefURL, onTextureAvailableCallback, compress, extractContour);
	}
	
	/// <summary>
	/// The first request for an id adds the id as a query parameter so OnLDTextureReceived can
	/// recover it from the response URL. Example: "img/t.png" becomes "img/t.png?textureId=42", and
	/// "img/t.png?s=1" becomes "img/t.png?s=1&amp;textureId=42". Later requests only add their
	/// callback and can turn contour extraction on. The compress flag is fixed by the first
	/// request.
	/// </summary>
	public void RequestLDTexture(string textureId, string textureURL, Action<Texture2DResource, string> onTextureAvailableCallback, bool compress, bool extractContour)
	{
		if (string.IsNullOrEmpty(textureId))
		{
			if (onTextureAvailableCallback != null)
			{
				onTextureAvailableCallback.Invoke(null, null);
			}
			return;
		}

		if (!m_requestedTextures.ContainsKey(textureId))
		{
			if (textureURL.Contains('?'))
			{
				textureURL = textureURL + "&textureId=" + textureId;
			}
			else
			{
				textureURL = textureURL + "?textureId=" + textureId;
			}

			_network.SendRequestAsync(
				textureURL,
				OnLDTextureReceived,
				Priority.HIGH
			);

            m_requestedTextures.Add(textureId, new TextureRequest(onTextureAvailableCallback, compress, extractContour));
		}
		else
		{
			if (extractContour && !m_requestedTextures[textureId].ExtractContour)
			{
				m_requestedTextures[textureId].ExtractContour = true;
			}
			m_requestedTextures[textureId].onAvailableCallback += onTextureAvailableCallback;
		}
	}
	
	/// <summary>
	/// Same merging and URL scheme as RequestLDTexture, answered by OnHDTextureReceived and stored
	/// in the HD pool.
	/// </summary>
	public void RequestHDTexture(string textureId, string textureURL, Action<Texture2DResource, string> onTextureAvailableCallback, bool compress, bool extractContour)
	{
		if (string.IsNullOrEmpty(textureId))
		{
			if (onTextureAvailableCallback != null)
			{
				onTextureAvailableCallback.Invoke(null, null);
			}
			return;
		}

		if (!m_requestedTextures.ContainsKey(textureId))
		{
			if (textureURL.Contains('?'))
			{
				textureURL = textureURL + "&textureId=" + textureId;
			}
			else
			{
				textureURL = textureURL + "?textureId=" + textureId;
			}

			_network.SendRequestAsync(
				textureURL,
				OnHDTextureReceived,
				Priority.HIGH
			);

			m_requestedTextures.Add(textureId, new TextureRequest(onTextureAvailableCallback, compress, extractContour));
		}
		else
		{
			if (extractContour && !m_requestedTextures[textureId].ExtractContour)
			{
				m_requestedTextures[textureId].ExtractContour = true;
			}
			m_requestedTextures[textureId].onAvailableCallback += onTextureAvailableCallback;
		}
	}
	
	/// <summary>
	/// The id is everything after the last "textureId=", so the parameter has to stay at the end of
	/// the URL. The pending entry is removed before any callback runs, so a request made during the
	/// callbacks starts a fresh download.
	/// </summary>
	private void OnLDTextureReceived(IHttpResponse response)
	{
		var requestedTextureURL = response.RequestURI;
		var textureIdURLIndex = requestedTextureURL.LastIndexOf("textureId=");
		string textureId = null;
		var textureRetrieved = m_defaultTexture;

		if (textureIdURLIndex != -1)
		{
			textureId = requestedTextureURL.Substring(textureIdURLIndex + "textureId=".Length);
		}

		if(string.IsNullOrEmpty(textureId))
		{
			Logger.LogError("Unable to find texture id in URL " + requestedTextureURL);
			return;
		}

		TextureRequest request = null;
		if(!m_requestedTextures.TryGetValue(textureId, out request))
		{
			Logger.LogError("Unable to find requested texture available callback for "+ textureId);
			return;
		}
		else
		{
			m_requestedTextures.Remove(textureId);
		}

        if (response.StatusDone)
		{
			textureRetrieved = response.Texture;
		}
		else
		{
			Logger.LogError("Error downloading texture : " + requestedTextureURL + "\n");
		}

		// A null texture falls back to the default one. In screenshot mode an unnamed 8 by 8
		// texture is replaced as well.
		if (textureRetrieved == null || ScreenshoterManager.GetInstance() != null && (textureRetrieved.name.Length == 0 && textureRetrieved.width == 8 &&textureRetrieved.height == 8))
		{
			Logger.LogError("Error downloading texture : " + requestedTextureURL + " replacing by default texture\n");
			textureRetrieved = m_defaultTexture;
		}

		textureRetrieved.wrapMode = TextureWrapMode.Clamp;

		List<Vector2> contour = null;
		if(request.ExtractContour && textureRetrieved != m_defaultTexture)
		{
			try
			{
				contour = GetContour(textureRetrieved);
			}
			catch(Exception e)
			{
				Logger.LogError("Couldn't get contour from texture " + textureId + "\n" + e);
			}
		}

		// Compression is done only when both dimensions are multiples of 4, matching the 4 by 4
		// blocks of block compression. The mean colour is sampled before Apply(false, true) makes
		// the texture unreadable. Example, 256 by 128: pixels (85,42), (170,42), (170,85) and
		// (85,85) are averaged.
		Color meanColor = Color.white;
		if(request.compress &&
		   textureRetrieved != m_defaultTexture &&
		   textureRetrieved.width % 4 == 0 &&
		   textureRetrieved.height % 4 == 0)
		{
			var xSample1 = textureRetrieved.width/3;
			var xSample2 = 2*textureRetrieved.width/3;
			var ySample1 = textureRetrieved.height/3;
			var ySample2 = 2*textureRetrieved.height/3;

			meanColor = 0.25f * (
				textureRetrieved.GetPixel(xSample1, ySample1) +
				textureRetrieved.GetPixel(xSample2, ySample1) +
				textureRetrieved.GetPixel(xSample2, ySample2) +
				textureRetrieved.GetPixel(xSample1, ySample2));

			textureRetrieved.Compress(true);

			textureRetrieved.Apply(false, true);
		}

		// Each merged requester gets one reference. Three requests for id "42" before the response
		// give a count of 3, and the combined callback then invokes all three.
		var count = request.onAvailableCallback.GetInvocationList().Length;
		var resource = RegisterTexture(textureId, textureRetrieved, meanColor, contour, count, textureRetrieved != m_defaultTexture);

		request.onAvailableCallback(resource, requestedTextureURL);
	}
	
	/// <summary>
	/// Mirrors OnLDTextureReceived for the HD pool. Unlike that path, only a missing "textureId="
	/// marker is rejected here, not an empty id after it.
	/// </summary>
	private void OnHDTextureReceived(IHttpResponse response)
	{
		var requestedTextureURL = response.RequestURI;
		var textureIdURLIndex = requestedTextureURL.LastIndexOf("textureId=");
		string textureId = null;
		var textureRetrieved = m_defaultTexture;

		if (textureIdURLIndex != -1)
		{
			textureId = requestedTextureURL.Substring(textureIdURLIndex + "textureId=".Length);
		}
		else
		{
			Logger.LogError("Unable to find texture id in URL " + requestedTextureURL);
			return;
		}

		TextureRequest request = null;
		if(!m_requestedTextures.TryGetValue(textureId, out request))
		{
			Logger.LogError("Unable to find requested texture available callback for "+ textureId);
			return;
		}
		else
		{
			m_requestedTextures.Remove(textureId);
		}

		if (response.StatusDone)
		{
			textureRetrieved = response.Texture;
		}
		else
		{
			Logger.LogError("Error downloading texture : " + requestedTextureURL + "\n");
		}

		if (textureRetrieved == null || ScreenshoterManager.GetInstance() != null && (textureRetrieved.name.Length == 0 && textureRetrieved.width == 8 &&textureRetrieved.height == 8))
		{
			Logger.LogError("Error downloading texture : " + requestedTextureURL + " replacing by default texture\n");
			textureRetrieved = m_defaultTexture;
		}

		textureRetrieved.wrapMode = TextureWrapMode.Clamp;

		List<Vector2> contour = null;
		if(request.ExtractContour && textureRetrieved != m_defaultTexture)
		{
			try
			{
				contour = GetContour(textureRetrieved);
			}
			catch(Exception e)
			{
				Logger.LogError("Couldn't get contour from texture " + textureId + "\n" + e);
			}
		}

		Color meanColor = Color.white;
		if(request.compress &&
		   textureRetrieved != m_defaultTexture &&
		   textureRetrieved.width % 4 == 0 &&
		   textureRetrieved.height % 4 == 0)
		{
			var xSample1 = textureRetrieved.width/3;
			var xSample2 = 2*textureRetrieved.width/3;
			var ySample1 = textureRetrieved.height/3;
			var ySample2 = 2*textureRetrieved.height/3;

			meanColor = 0.25f * (
				textureRetrieved.GetPixel(xSample1, ySample1) +
				textureRetrieved.GetPixel(xSample2, ySample1) +
				textureRetrieved.GetPixel(xSample2, ySample2) +
				textureRetrieved.GetPixel(xSample1, ySample2));

			textureRetrieved.Compress(true);

			textureRetrieved.Apply(false, true);
		}

		var count = request.onAvailableCallback.GetInvocationList().Length;
		var resource = RegisterHDTexture(textureId, textureRetrieved, meanColor, contour, count, textureRetrieved != m_defaultTexture);

		request.onAvailableCallback(resource, requestedTextureURL);
	}

	/// <summary>
	/// A new resource receives referencesCount - 1 extra references. If the id is already loaded,
	/// the existing resource is reused and receives the full count. An empty id returns null.
	/// </summary>
	private Texture2DResource RegisterTexture(
		string textureId,
		Texture2D texture,
		Color meanColor,
		List<Vector2> contour,
		int referencesCount,
		bool destroyable
	)
	{
		if (string.IsNullOrEmpty(textureId))
		{
			return null;
		}

		if (!m_loadedTextures.ContainsKey(textureId))
		{
			var texture2DResource = new Texture2DResource(texture, meanColor, destroyable, contour);

			for (var i = 0; i < referencesCount - 1; ++i)
			{
				texture2DResource.AddReference();
			}

			m_loadedTextures.Add(textureId, texture2DResource);
            m_registeredTexturesCount = m_loadedTextures.Count + m_loadedHDTextures.Count;

            return texture2DResource;
		}

		Texture2DResource alreadyPresent;
		m_loadedTextures.TryGetValue(textureId, out alreadyPresent);
		AddReferencesOnAlreadyPresent(alreadyPresent, texture, referencesCount, destroyable);

		return alreadyPresent;
	}
	
	/// <summary>
	/// An empty id or an id already registered takes the error path. The duplicate case reuses the
	/// existing resource in the same way as RegisterTexture.
	/// </summary>
	private Texture2DResource RegisterHDTexture(
		[CanBeNull] string textureId,
		[NotNull] Texture2D texture,
		[NotNull] Color meanColor,
		[CanBeNull] List<Vector2> contour,
		int referencesCount,
		bool destroyable
	)
	{
		if (!string.IsNullOrEmpty(textureId) && !m_loadedHDTextures.ContainsKey(textureId))
		{
			var hdTexture2DResource = new Texture2DResource(texture, meanColor, destroyable, contour);

			for (var i = 0; i < referencesCount - 1; ++i)
			{
				hdTexture2DResource.AddReference();
			}

			m_loadedHDTextures.Add(textureId, hdTexture2DResource);
			m_registeredTexturesCount = m_loadedTextures.Count + m_loadedHDTextures.Count;

			return hdTexture2DResource;
		}

		Logger.LogError("HD Texture " + textureId + " is already registered!");
		Texture2DResource alreadyPresent;
		m_loadedHDTextures.TryGetValue(textureId, out alreadyPresent);
		AddReferencesOnAlreadyPresent(alreadyPresent, texture, referencesCount, destroyable);

		return alreadyPresent;
	}

	/// <summary>
	/// Adds the references to the existing resource. The newly downloaded texture is destroyed if
	/// it is destroyable and is not the texture the existing resource already holds.
	/// </summary>
	private void AddReferencesOnAlreadyPresent(Texture2DResource alreadyPresent, Texture2D texture, int referencesCount, bool destroyable)
	{
		if (alreadyPresent == null)
		{
			return;
		}

		for (var i = 0; i < referencesCount; ++i)
		{
			alreadyPresent.AddReference();
		}

		if (destroyable && texture != alreadyPresent.texture)
		{
			Destroy(texture);
		}
	}

	/// <summary>
	/// Groups the batch by provenance and sends one catalog request per group. Example: three ids
	/// from provenance A and two from B give two requests. The batch is then cleared.
	/// </summary>
	private void ProcessRequestedLibEntries()
	{
		foreach (var provenanceEntriesPair in m_requestedLibraryEntriesToProcess
			.GroupBy(l => l.Value)
			.ToDictionary(g => g.Key, g => g.ToList()))
		{
			RequestLibEntries(provenanceEntriesPair.Value.Select(l => l.Key).ToList(), provenanceEntriesPair.Key);
		}
		m_requestedLibraryEntriesToProcess.Clear();
	}

	/// <summary>
	/// Every query filters by id and includes out-of-scope items. The request type depends on the
	/// provenance. Planogram requests also turn on assortment filtering and, in the DISPLAY
	/// project, scope to the session element as a campaign guideline or a campaign. Other
	/// provenance types add no request type.
	/// </summary>
	private void RequestLibEntries(List<string> libEntriesIds, ItemProvenance provenance)
	{
		if (libEntriesIds == null || libEntriesIds.Count <= 0)
		{
			Logger.LogWarning("No library entry requests to process!");
			return;
		}

		Logger.Log("Request " + libEntriesIds.Count + " item VO(s) - Time : " + Time.time + "\n", Logger.DebugMask.Network);

		var filter = new Dictionary<ElementFilter.FilterCategory, List<string>>
		{
			{
				ElementFilter.FilterCategory.ID, libEntriesIds
			},
			{
				ElementFilter.FilterCategory.ShowAlsoOutOfClientScope, new List<string>
				{
					"true"
				}
			}
		};

		switch (provenance.Type)
		{
			case ItemProvenanceType.Campaign:
				filter.Add(ElementFilter.FilterCategory.REQUEST_TYPE, new List<string>()
				{
					CatalogItemRequestType.Default.ToString()
				});
				break;

			case ItemProvenanceType.CampaignCategory:
				filter.Add(ElementFilter.FilterCategory.REQUEST_TYPE, new List<string>()
				{
					CatalogItemRequestType.CategoryPage.ToString()
				});
				break;

			case ItemProvenanceType.CampaignSubCategory:
				filter.Add(ElementFilter.FilterCategory.REQUEST_TYPE, new List<string>()
				{
					CatalogItemRequestType.SubCategoryPage.ToString()
				});
				break;

			case ItemProvenanceType.Planogram:
				filter.Add(ElementFilter.FilterCategory.REQUEST_TYPE, new List<string>()
				{
					CatalogItemRequestType.Shelf.ToString()
				});
				filter.Add(ElementFilter.FilterCategory.PlanogramAssortmentFiltering, new List<string>(){"true"});

				if (_sessionInfo.Value.Project == Project.DISPLAY)
				{
					filter.Add(ElementFilter.FilterCategory.IncludeToClosedObjects, new List<string>(){"true"});
					filter.Add(ElementFilter.FilterCategory.Strict, new List<string>(){"false"});
					if (_sessionInfo.Value.GuidelineContext)
					{
						filter.Add(ElementFilter.FilterCategory.CampaignGuidelineId, new List<string>()
						{
							_sessionInfo.Value.ElementId
						});
					}
					else
					{
						filter.Add(ElementFilter.FilterCategory.CampaignId, new List<string>()
						{
							_sessionInfo.Value.ElementId
						});
					}
				}

				break;
		}

		// If building the filter or sending the request throws, all ids are passed as unavailable,
		// so their waiting callbacks receive null.
		try
		{
			var catalogItemFilter = _catalogFilterFactory.Create(filter);
			_itemListRequester.Request(catalogItemFilter, provenance.Id, RequestAssetBundleResourceLocations);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Could not request catalog items.\n" + e.Message);
			OnCatalogItemsReceived(null, libEntriesIds);
		}
	}

	/// <summary>
	/// Collects each item's own 3D model and those of its variants, ignoring nulls. If there are
	/// none, it skips straight to OnCatalogItemsReceived. Otherwise it queries locations for the
	/// distinct model ids, gives each model the first matching location or null, and then
	/// continues.
	/// </summary>
	private void RequestAssetBundleResourceLocations(List<ICatalogItem> items, List<string> unavailableItemsId)
	{
		var models = items?.Where(ci => ci != null)
			.SelectMany(ci => (ci.VariantInfoLists?.All ?? new List<IVariantInfo>()).Select(v => v.Model3D).Append(ci.Model3D))
			.Where(m => m != null).ToList();
		if (models == null || models.Count == 0)
		{
			OnCatalogItemsReceived(items, unavailableItemsId);
			return;
		}

		var filter = _assetFilterFactory.Create(new Dictionary<ElementFilter.FilterCategory, List<string>>
		{
			{
				ElementFilter.FilterCategory.MODEL3D_IDS, models.Select(m => m.Id).Distinct().ToList()
			}
		});
		_assetBundleLocationsRequester.Request(filter, locations =>
		{
			foreach (var model in models)
			{
				model.AssetBundleResourceLocation = locations?.FirstOrDefault(l => l.Model3dId == model.Id);
			}
			OnCatalogItemsReceived(items, unavailableItemsId);
		});
	}

	/// <summary>
	/// Adds received items to the progress count and answers unavailable ids with null. Composite
	/// objects become lib entries at once, and items with variant info build their visual
	/// representation asynchronously first. Items with neither are reported as unavailable.
	/// </summary>
	private void OnCatalogItemsReceived(List<ICatalogItem> items, List<string> unavailableItemsId)
	{
		var itemsCount = 0;
		if (items != null)
		{
			itemsCount = items.Count;
			m_receivedLibraryEntriesCount += items.Count;
		}

		var unavailableItemsCount = 0;
		if (unavailableItemsId != null)
		{
			unavailableItemsCount = unavailableItemsId.Count;
		}

		Logger.Log("Received " + itemsCount + " catalog item(s) - " +
			"Not received " + unavailableItemsCount + " catalog item(s) - " +
			"Time : " + Time.time + "\n", Logger.DebugMask.Network);

		if (unavailableItemsId != null && unavailableItemsId.Count > 0)
		{
			foreach (var itemId in unavailableItemsId)
			{
				OnCatalogItemUnavailable(itemId);
			}
		}

		if (items == null)
		{
			Logger.LogError("No catalog items received!\n");
			return;
		}

		foreach (var ci in items)
		{
			if (ci == null)
			{
				Logger.LogError("Received catalog item is null!");
				continue;
			}

			if (ci.Id == null)
			{
				Logger.LogError("Received item external id is null!");
				continue;
			}

			Logger.Log("Item " + ci.Id + " received, has variant info " + ci.HasVariantInfo, Logger.DebugMask.AssetManager);

			if (ci.Type.Equals(_itemTypes.CompositeObject3D.Name))
			{
				var newLibEntry = new LibEntry(ci);
				OnCatalogItemResourcesAvailable(newLibEntry);
			}
			else if (ci.HasVariantInfo)
			{
				var newLibEntry = new LibEntry(ci);
				newLibEntry.CreateVisualRepresentation(OnCatalogItemResourcesAvailable);
			}
			else
			{
				Logger.LogError(ci.Id + " does not have a variant or a 3d model, cannot be created!");
				OnCatalogItemUnavailable(ci.Id);
			}
		}
	}

	/// <summary>
	/// Screenshot mode always uses HD. Otherwise the user setting decides, and any error reading it
	/// falls back to low definition.
	/// </summary>
	private bool UseHDTexture()
	{
		var useHD = false;
		try
		{
			if (ScreenshoterManager.GetInstance() != null)
				useHD = true;
			else
				UserSettings.GetInstance().GetSetting(Setting.HD, ref useHD);
		}
		catch (Exception e)
		{
			Logger.LogError("Could not get HD setting: " + e.Message);
		}

		return useHD;
	}

	/// <summary>
	/// Waiting callbacks receive null and are removed, so a later RequestLibEntry for the same id
	/// queues a new request.
	/// </summary>
	private void OnCatalogItemUnavailable(string itemId)
	{
		Logger.LogError("LibEntry " + itemId + " unavailable!\n");

		Action<LibEntry> libEntryAvailableCallback;
		if (!string.IsNullOrEmpty(itemId) && m_onLibEntryAvailableCallbacks.TryGetValue(itemId, out libEntryAvailableCallback))
		{
			if (libEntryAvailableCallback != null)
			{
                libEntryAvailableCallback(null);
			}
            else
			{
				Logger.LogError("No lib entry available callbacks!\n");
			}

            m_onLibEntryAvailableCallbacks.Remove(itemId);
		}
        else
		{
			Logger.LogError("No callback from item id : " + itemId + "\n");
		}
	}

	/// <summary>
	/// Adds the entry to the static LibEntry.Library unless the id is already there, in which case
	/// the existing entry is kept and an error is logged. The new entry is still passed to the
	/// waiting callbacks, which are then removed, and OnResourceLoaded is raised.
	/// </summary>
	private void OnCatalogItemResourcesAvailable(LibEntry libEntry)
	{
		Logger.Log("LibEntry " + libEntry.CatalogItem.Id + " resources available\n", Logger.DebugMask.AssetManager);

		if(!LibEntry.Library.ContainsKey(libEntry.CatalogItem.Id))
		{
			LibEntry.Library.Add(libEntry.CatalogItem.Id, libEntry);
		}
		else
		{
			Logger.LogError("LibEntry with id : " + libEntry.CatalogItem.Id + " already exists in library!\n");
		}

		Action<LibEntry> libEntryAvailableCallback;
        if (m_onLibEntryAvailableCallbacks.TryGetValue(libEntry.CatalogItem.Id, out libEntryAvailableCallback))
        {
	        if (libEntryAvailableCallback != null)
	        {
		        libEntryAvailableCallback(libEntry);
	        }
	        else
	        {
		        Logger.LogError("No lib entry available callbacks!\n");
	        }

			m_onLibEntryAvailableCallbacks.Remove(libEntry.CatalogItem.Id);
        }

		OnResourceLoaded?.Invoke();
	}

	/// <summary>
	/// A null callback is rejected and an empty id is answered with null at once. An id that
	/// already has waiting callbacks only gains this callback. Otherwise the callback is stored,
	/// the pair is queued, and the peak queue length is updated. The request does not check
	/// LibEntry.Library first.
	/// </summary>
	public void RequestLibEntry(string libEntryId, ItemProvenance itemProvenance, Action<LibEntry> onLibEntryAvailableCallback)
	{
		if (onLibEntryAvailableCallback == null)
		{
			Logger.LogError("Action<LibEntry> is null!");
			return;
		}

		if (string.IsNullOrEmpty(libEntryId))
		{
			Logger.LogError("Requested libentry id is null!");
			onLibEntryAvailableCallback(null);
			return;
		}

		if (m_onLibEntryAvailableCallbacks.ContainsKey(libEntryId))
		{
            m_onLibEntryAvailableCallbacks[libEntryId] += onLibEntryAvailableCallback;
			return;
		}
		else
		{
			m_onLibEntryAvailableCallbacks.Add(libEntryId, onLibEntryAvailableCallback);
		}

        var kvPair = new KeyValuePair<string, ItemProvenance>(libEntryId, itemProvenance);
        if(!m_requestedLibraryEntries.Contains(kvPair))
		{
			m_requestedLibraryEntries.Enqueue(kvPair);
			if(m_requestedLibraryEntries.Count > m_requestedLibraryEntriesMaxCount)
			{
				m_requestedLibraryEntriesMaxCount = m_requestedLibraryEntries.Count;
			}
			Logger.Log("Request lib entry : " + libEntryId + "\n", Logger.DebugMask.AssetManager);
		}


	}

	/// <summary>
	/// Queues the item together with its one-shot callback. An item already in the queue is logged
	/// and its new callback is not stored.
	/// </summary>
	public void RequestLoadItemContent(DummyLibItem item, Action onLoadedCallback)
	{
		if (!m_itemsToLoad.Contains(item))
		{
			m_itemsToLoad.Enqueue(item);
			m_onItemLoadedCallbacks.Add(item, onLoadedCallback);
		}
		else
		{
			Logger.LogError("Item already requested to load content!\n");
		}
	}

	/// <summary>
	/// Parents the new root under the item at zero local position and rotation, and records the
	/// item's transform as a reference on the lib entry. If the lib entry or its instance is
	/// missing, the loaded callback runs here.
	/// </summary>
	private void InstantiateVisualRepresentation(DummyLibItem item)
	{
		if (item == null)
		{
			Logger.LogError("Item is null!\n");
			return;
		}

		if (item.Model.LibEntry == null)
		{
			Logger.LogError("Unable to load item  " + item.m_id + " content as lib entry is undefined!\n");
			OnItemContentLoaded(item);
			return;
		}

		var visualRepresentation = item.Model.LibEntry.Instantiate();

		if (visualRepresentation == null)
		{
			Logger.LogError("Unable to load item  " + item.m_id + " content as lib entry : " + item.Model.LibEntry.CatalogItem.Id + " root transform is undefined!\n");
			OnItemContentLoaded(item);
			return;
		}

		item.Model.LibEntry.AddReference(item.transform);
		var root = visualRepresentation.Root;

		root.parent = item.transform;
		root.localPosition = Vector3.zero;
		root.localRotation = Quaternion.identity;

		item.VisualRepresentation = visualRepresentation;
	}

	/// <summary>
	/// Multiplies the root's own local scale componentwise by the item's scale, treating any NaN
	/// component as (1, 1, 1). Example: root (2, 1, 1) with item scale (0.5, 3, 1) gives (1, 3, 1).
	/// </summary>
	private void ApplySerializedScale(DummyLibItem item)
	{
		if (item?.VisualRepresentation == null)
		{
			return;
		}

		var root = item.VisualRepresentation.Root;
		var saved = root.localScale;

		var sceneScale = item.Scale;
		if (float.IsNaN(sceneScale.x) || float.IsNaN(sceneScale.y) || float.IsNaN(sceneScale.z))
		{
			Logger.LogError("Item : " + item.m_id + " scene scale is invalid : " + sceneScale + "  Reset to (1, 1, 1)\n", root);
			sceneScale = Vector3.one;
		}

		saved.Scale(sceneScale);

		root.localScale = saved;
	}

	/// <summary>
	/// The callback runs once and is then removed. A missing callback only logs an error.
	/// </summary>
	private void OnItemContentLoaded(DummyLibItem item)
	{
		Action onLoadedCallback = null;

		if (m_onItemLoadedCallbacks.TryGetValue(item, out onLoadedCallback))
		{
			onLoadedCallback();
			m_onItemLoadedCallbacks.Remove(item);
		}
		else
		{
			Logger.LogError("Unable to find on item content loaded callback!\n");
		}
	}

	/// <summary>
	/// Builds an unparented GameObject whose mesh the provider derives from the variant's pivot,
	/// size, Y offset, up axis and crop data. The caller owns the returned transform.
	/// </summary>
	public Transform GenerateTwoSided(IVariantInfo variantInfo, Material material)
	{
		if (variantInfo == null)
			throw new ArgumentNullException("variantInfo");

		if (material == null)
			throw new ArgumentNullException("material");

		var go = new GameObject("TwoSided");
		go.AddComponent<MeshFilter>().sharedMesh =
			_twoSidedModelProvider.GetMesh(variantInfo.ModelPivot, variantInfo.Size, variantInfo.YOffset, variantInfo.ModelUp, variantInfo.CropData);

		go.AddComponent<MeshRenderer>().sharedMaterial = material;
		return go.transform;
	}

	/// <summary>
	/// A texture that is not readable is first passed through GraphicUtils.BlitToTexture2D in
	/// RGBA32, and the contour is taken from the result.
	/// </summary>
	public List<Vector2> GetContour(Texture2D texture)
	{
		if(!texture.isReadable)
		{
			texture = GraphicUtils.BlitToTexture2D(texture,
				TextureFormat.RGBA32, false, -1, -1, RenderTextureFormat.ARGB32);
		}

		return _contourFactory
			.Create()
			.GetContour(texture, 0.01f);
	}

    /// <summary>
    /// Pending download state: merged callbacks, a compress flag fixed by the first request, and a
    /// contour flag that later requests can turn on.
    /// </summary>
    private class TextureRequest
    {
	    public Action<Texture2DResource, string> onAvailableCallback;
        public readonly bool compress;
        public bool ExtractContour { get; set; }

        public TextureRequest(Action<Texture2DResource, string> onAvailableCallback, bool compress, bool extractContour)
        {
	        this.onAvailableCallback = onAvailableCallback;
            this.compress = compress;
            this.ExtractContour = extractContour;
        }
    }
    
    /// <summary>
    /// A bay-theme batch waiting in m_bayThemesToRequest together with its completion callback.
    /// </summary>
    private class BayThemesToRequest
    {
	    public List<string> bayThemesIds;
		public Action onAvailableCallback;
        
        public BayThemesToRequest(List<string> bayThemesIds, Action onAvailableCallback)
        {
	        this.bayThemesIds = bayThemesIds;
			this.onAvailableCallback = onAvailableCallback;
        }
    }
}
