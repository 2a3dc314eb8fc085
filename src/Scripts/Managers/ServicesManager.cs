/*
 * A Unity component, kept as a single static instance, turns caller requests for catalog items,
 * store components, guidelines, guideline sources and folders into filter dictionaries, then hands
 * them to injected requesters, which answer through callbacks. Zenject fills the dependencies
 * through Init, and Awake sets the instance and creates the request queue; both must run before
 * any request method is used. Guideline-source requests are sent one at a time, and later ones
 * wait in a FIFO queue until the previous answer arrives. Several filters depend on session info
 * (guideline or composite context) and on SceneManager document lists. If building or sending a
 * request throws, the caller's callback gets nulls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using System.Linq;
using JetBrains.Annotations;

[AddComponentMenu("LORREDOR/Displayer/Managers/Services manager")]
public class ServicesManager : MonoBehaviour {
	/// <summary>
	/// Pairs a guideline id with the callback that must receive its source, so a queued request can
	/// be sent later and answered with the right callback.
	/// </summary>
	private class GuidelineSourceRequest {
		public string guidelineId;
		public Action<string> callback;

		public GuidelineSourceRequest(string guidelineId, Action<string> callback) {
			this.guidelineId = guidelineId;
			this.callback = callback;
		}
	}

	/// <summary>
	/// The request whose answer is awaited; null means nothing is in flight, and the next
	/// OnGuidelineSourceAvailable answer is attributed to this request.
	/// </summary>
	private GuidelineSourceRequest _currentGuidelineSourceRequest;
	/// <summary>
	/// Holds requests that arrive while another is in flight, in arrival order; created in Awake.
	/// </summary>
	private Queue<GuidelineSourceRequest> _pendingGuidelineSourceRequests;

	private INetwork m_networkManager;
	private IGuidelineSourceRequester _guidelineSourceRequester;
	private IFolderListRequester _folderListRequester;
	private ICatalogItemListRequester _itemListRequester;
	private IGuidelineListRequester _guidelineListRequester;
	private ElementFilterFactory<ICatalogItemFilter> _catalogFilterFactory;
	private ElementFilterFactory<IFolderItemFilter> _folderFilterFactory;
	private ElementFilterFactory<IGuidelineFilter> _guidelineFilterFactory;
	private IItemTypes _itemTypes;
	private IGuidelineTypes _guidelineTypes;

	/// <summary>
	/// Resolved on the first access to Value, so session info is only needed once a
	/// context-dependent request is made.
	/// </summary>
	private LazyInject<ISessionInfo> _sessionInfo;

	/// <summary>
	/// Set by the first Awake; GetInstance returns null until then.
	/// </summary>
	private static ServicesManager m_instance;
	public static ServicesManager GetInstance() { return m_instance; }

	/// <summary>
	/// A second instance logs an error and destroys only this component, not its GameObject, and
	/// returns before touching the static instance or the queue.
	/// </summary>
	public virtual void Awake() {
		if (m_instance != null) {
			Logger.LogError("Services manager must be a singleton!\n");
			Destroy(this);
			return;
		}

		m_instance = this;

		Logger.Log("Services manager initialized\n", Logger.DebugMask.Managers);

		_currentGuidelineSourceRequest = null;
		_pendingGuidelineSourceRequests = new Queue<GuidelineSourceRequest>();
	}

	/// <summary>
	/// Forwards only the response's Text to the caller once the network manager completes the
	/// request.
	/// </summary>
	public void RequestTextFile(string fileUrl, Action<string> onFileReceived) {
		m_networkManager.SendRequestAsync(fileUrl, r => onFileReceived(r.Text));
	}

	/// <summary>
	/// Zenject calls this through reflection after the object is built; UsedImplicitly keeps
	/// JetBrains tools from flagging it as unused.
	/// </summary>
	[Inject, UsedImplicitly]
	private void Init(INetwork network, IGuidelineSourceRequester guidelineSourceRequester, IFolderListRequester folderListRequester,
					  ElementFilterFactory<ICatalogItemFilter> catalogFilterFactory, ElementFilterFactory<IFolderItemFilter> folderFilterFactory,
					  ICatalogItemListRequester itemListRequester, IItemTypes itemTypes, IGuidelineTypes guidelineTypes,
					  IGuidelineListRequester guidelineListRequester, ElementFilterFactory<IGuidelineFilter> guidelineFilterFactory, LazyInject<ISessionInfo> sessionInfo) {
		m_networkManager = network;
		_guidelineSourceRequester = guidelineSourceRequester;
		_folderListRequester = folderListRequester;
		_itemListRequester = itemListRequester;
		_catalogFilterFactory = catalogFilterFactory;
		_folderFilterFactory = folderFilterFactory;
		_itemTypes = itemTypes;
		_guidelineTypes = guidelineTypes;
		_guidelineListRequester = guidelineListRequester;
		_guidelineFilterFactory = guidelineFilterFactory;
		_sessionInfo = sessionInfo;
	}

	/// <summary>
	/// Searches by text across every used item type except store components, e.g. All = {A used, B
	/// unused, StoreComponent used} gives TYPES = ["A"]. A null callback is logged and nothing is
	/// requested. The catch only covers exceptions thrown synchronously while building or sending
	/// the request; it then reports (null, null).
	/// </summary>
	public void CatalogGetListFromFullTextSearch(string searchText, Action<List<ICatalogItem>, List<string>> onCatalogItemsReceived) {
		if (onCatalogItemsReceived == null) {
			Logger.LogError("CatalogGetListFromFullTextSearch callback is undefined!\n");
			return;
		}

		try {
			var filters = new Dictionary<ElementFilter.FilterCategory, List<string>> {
				{ ElementFilter.FilterCategory.TEXT, new List<string>{searchText} },
				{ ElementFilter.FilterCategory.TYPES, _itemTypes.All.Except(new List<IItemType>{ _itemTypes.StoreComponent }).Where(i => i.IsUsed).Select(i => i.Name).ToList() },
				{ ElementFilter.FilterCategory.Sketchup, new List<string>{"true"} },
				{ ElementFilter.FilterCategory.Stl, new List<string>{"false"} },
				{ ElementFilter.FilterCategory.SORT, new List<string>{"name"} },
				{ ElementFilter.FilterCategory.ORDER, new List<string>{"asc"} },
				{ ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { CatalogItemRequestType.SEARCH.ToString() } }
			};

			var filter = _catalogFilterFactory.Create(filters);

			_itemListRequester.Request(filter, null, onCatalogItemsReceived);
		}
		catch (Exception exception) {
			Debug.LogWarning($"Could not search catalog items by name = {searchText}.\n{exception.Message}");
			onCatalogItemsReceived(null, null);
		}
	}

	/// <summary>
	/// Same filter set as the text search, but FOLDER_IDS replaces TEXT, and REQUEST_TYPE stays
	/// SEARCH.
	/// </summary>
	public void GetCatalogItemsInFolder(string folderId, Action<List<ICatalogItem>, List<string>> onCatalogItemsReceivedCallback) {
		if (onCatalogItemsReceivedCallback == null) {
			Logger.LogError("GetCatalogItemsInFolder callback is undefined!\n");
			return;
		}

		try {
			var filters = new Dictionary<ElementFilter.FilterCategory, List<string>> {
				{ ElementFilter.FilterCategory.FOLDER_IDS, new List<string>{folderId} },
				{ ElementFilter.FilterCategory.TYPES, _itemTypes.All.Except(new List<IItemType> { _itemTypes.StoreComponent }).Where(i => i.IsUsed).Select(i => i.Name).ToList() },
				{ ElementFilter.FilterCategory.Sketchup, new List<string>{"true"} },
				{ ElementFilter.FilterCategory.Stl, new List<string>{"false"} },
				{ ElementFilter.FilterCategory.SORT, new List<string>{"name"} },
				{ ElementFilter.FilterCategory.ORDER, new List<string>{"asc"} },
				{ ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { CatalogItemRequestType.SEARCH.ToString() } }
			};

			var filter = _catalogFilterFactory.Create(filters);

			_itemListRequester.Request(filter, null, onCatalogItemsReceivedCallback);
		}
		catch (Exception exception) {
			Debug.LogWarning($"Could not request catalog items in folder id = {folderId}.\n{exception.Message}");
			onCatalogItemsReceivedCallback(null, null);
		}
	}

	/// <summary>
	/// Restricts TYPES to the store component type and adds the session element id under one
	/// context-dependent key.
	/// </summary>
	public void GetStoreComponentsInFolder(string folderId, Action<List<ICatalogItem>, List<string>> onStoreComponentItemsReceivedCallback) {
		if (onStoreComponentItemsReceivedCallback == null) {
			Logger.LogError("GetStoreComponentsInFolder callback is undefined!\n");
			return;
		}

		try {
			var filters = new Dictionary<ElementFilter.FilterCategory, List<string>> {
				{ ElementFilter.FilterCategory.FOLDER_IDS, new List<string> { folderId } },
				{ ElementFilter.FilterCategory.TYPES, new List<string> { _itemTypes.StoreComponent.Name } },
				{ ElementFilter.FilterCategory.Sketchup, new List<string>{"true"} },
				{ ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { CatalogItemRequestType.SEARCH.ToString() } },
				{ ElementFilter.FilterCategory.Stl, new List<string>{"false"} },
				{ ElementFilter.FilterCategory.SORT, new List<string>{"name"} },
				{ ElementFilter.FilterCategory.ORDER, new List<string>{"asc"} }
			};

			// In a guideline context, the element id is sent as GUIDELINE_ID, otherwise as
			// COMPOSITE3D_ID; never both.
			if (_sessionInfo.Value.GuidelineContext) {
				filters.Add(ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> { _sessionInfo.Value.ElementId });
			}
			else {
				filters.Add(ElementFilter.FilterCategory.COMPOSITE3D_ID, new List<string> { _sessionInfo.Value.ElementId });
			}

			var filter = _catalogFilterFactory.Create(filters);

			_itemListRequester.Request(filter, null, onStoreComponentItemsReceivedCallback);
		}
		catch (Exception exception) {
			Debug.LogWarning($"Could not request store component items in folder id = {folderId}.\n{exception.Message}");
			onStoreComponentItemsReceivedCallback(null, null);
		}
	}

	/// <summary>
	/// Uses the guideline factory and requester instead of the catalog ones. GUIDELINE_TYPES
	/// carries both the 3D and the 2D format, TYPES carries the guideline type, and no sort or
	/// order is sent.
	/// </summary>
	public void GetUserGuidelinesInFolder(string folderId, Action<List<IGuideline>, List<string>> onUserGuidelinesReceivedCallback) {
		if (onUserGuidelinesReceivedCallback == null) {
			Logger.LogError("GetUserGuidelinesInFolder callback is undefined!\n");
			return;
		}

		try {
			var formats = new List<string> { _guidelineTypes.Guideline3D, _guidelineTypes.Guideline2D };

			var filters = new Dictionary<ElementFilter.FilterCategory, List<string>> {
				{ ElementFilter.FilterCategory.FOLDER_IDS, new List<string> { folderId } },
				{ ElementFilter.FilterCategory.GUIDELINE_TYPES, formats },
				{ ElementFilter.FilterCategory.TYPES, new List<string> { _guidelineTypes.Guideline } },
				{ ElementFilter.FilterCategory.Sketchup, new List<string>{"true"} },
				{ ElementFilter.FilterCategory.Stl, new List<string>{"false"} },
			};

			var filter = _guidelineFilterFactory.Create(filters);

			_guidelineListRequester.Request(filter, onUserGuidelinesReceivedCallback);
		}
		catch (Exception exception) {
			Debug.LogWarning($"Could not request personal guidelines in folder id = {folderId}.\n{exception.Message}");
			onUserGuidelinesReceivedCallback(null, null);
		}
	}

	/// <summary>
	/// Wraps the arguments in a request so it can be queued if another source request is in flight.
	/// </summary>
	public void GetGuidelineSource(string guidelineId, Action<string> onGuidelineSourceAvailableCallback) {
		GetGuidelineSource(new GuidelineSourceRequest(guidelineId, onGuidelineSourceAvailableCallback));
	}

	/// <summary>
	/// A null callback is rejected before queuing. Example: calls for A, B and C in a row send A
	/// and queue B then C; A's answer runs A's callback and sends B, and B's answer sends C.
	/// </summary>
	private void GetGuidelineSource(GuidelineSourceRequest request) {
		if (request.callback == null) {
			Logger.LogError("GetDocumentXml service callback is undefined!\n");
			return;
		}

		if (_currentGuidelineSourceRequest == null) {
			_currentGuidelineSourceRequest = request;
			_guidelineSourceRequester.Request(request.guidelineId, OnGuidelineSourceAvailable);
		}
		else {
			_pendingGuidelineSourceRequests.Enqueue(request);
		}
	}

	/// <summary>
	/// The callback runs while the current request is still set, so a new GetGuidelineSource call
	/// made from inside it is queued behind the waiting ones. Clearing the current request before
	/// dequeuing lets the recursive GetGuidelineSource call send the next request at once instead
	/// of queuing it again.
	/// </summary>
	private void OnGuidelineSourceAvailable(string content) {
		if (_currentGuidelineSourceRequest != null) {
			_currentGuidelineSourceRequest.callback?.Invoke(content);
			_currentGuidelineSourceRequest = null;

			// Only one request is dequeued per answer, which keeps at most one request in flight.
			if (_pendingGuidelineSourceRequests.Count > 0) {
				GetGuidelineSource(_pendingGuidelineSourceRequests.Dequeue());
			}
		}
		else {
			// An answer that arrives with no current request is logged and dropped.
			Logger.LogError("OnGuidelineSourceAvailable callback is undefined!\n");
		}
	}

	/// <summary>
	/// Asks only for personal guideline folders by request type. The requester's second list is
	/// ignored, and a null folder list is logged as a warning but still passed to the caller.
	/// </summary>
	public void GetUserGuidelineFolders(Action<List<IFolderItem>> onUserGuidelineFoldersAvailableCallback) {
		if (onUserGuidelineFoldersAvailableCallback == null) {
			Logger.LogError("GetUserGuidelineFolders callback is undefined!\n");
			return;
		}

		try {
			var filters = new Dictionary<ElementFilter.FilterCategory, List<string>> {
				{ ElementFilter.FilterCategory.REQUEST_TYPE, new List<string>{FolderItemRequestType.PERSONAL_GUIDELINES.ToString() } },
			};

			var filter = _folderFilterFactory.Create(filters);

			// The caller's callback runs from the requester's answer, so exceptions thrown there
			// are not caught by this method's catch.
			_folderListRequester.Request(filter, (folderItems, list) => {
				if (folderItems == null) {
					Logger.LogWarning("No personal folders item received.");
				}

				onUserGuidelineFoldersAvailableCallback(folderItems);
			});
		}
		catch (Exception exception) {
			// Reached only for synchronous failures while building or sending; the caller then
			// receives null.
			Logger.LogError("Failed to get user guideline folders.\n" + exception.Message + "\n" + exception.StackTrace);
			onUserGuidelineFoldersAvailableCallback(null);
		}
	}

	/// <summary>
	/// Scopes folders by the document's market, linked folder and linked brand id lists from
	/// SceneManager. TYPES is limited to store components, and the session element id is added
	/// under the context-dependent key.
	/// </summary>
	public void GetStoreComponentFolders(Action<List<IFolderItem>> onStoreComponentFoldersAvailable) {
		if (onStoreComponentFoldersAvailable == null) {
			Logger.LogError("GetStoreComponentFolders callback is undefined!\n");
			return;
		}

		try {
			// If SceneManager.GetInstance() returns null, the property access throws, and the
			// catch reports null to the caller.
			var filters = new Dictionary<ElementFilter.FilterCategory, List<string>> {
				{ ElementFilter.FilterCategory.MARKET_IDS, SceneManager.GetInstance().DocumentMarketIdList },
				{ ElementFilter.FilterCategory.ROOTFOLDER_IDS, SceneManager.GetInstance().DocumentLinkedFolderIdList },
				{ ElementFilter.FilterCategory.BRAND_IDS, SceneManager.GetInstance().DocumentLinkedBrandIdList },
				{ ElementFilter.FilterCategory.TYPES, new List<string> { _itemTypes.StoreComponent.Name } },
				{ ElementFilter.FilterCategory.Sketchup, new List<string>{"true"} },
				{ ElementFilter.FilterCategory.Stl, new List<string>{"false"} },
				{ ElementFilter.FilterCategory.REQUEST_TYPE, new List<string>{FolderItemRequestType.CATALOG.ToString() } }
			};

			if (_sessionInfo.Value.GuidelineContext) {
				filters.Add(ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> { _sessionInfo.Value.ElementId });
			}
			else {
				filters.Add(ElementFilter.FilterCategory.COMPOSITE3D_ID, new List<string> { _sessionInfo.Value.ElementId });
			}

			var filter = _folderFilterFactory.Create(filters);

			_folderListRequester.Request(filter, (folderItems, list) => {
				if (folderItems == null) {
					Logger.LogWarning("No store component folder item received.");
				}

				onStoreComponentFoldersAvailable(folderItems);
			});
		}
		catch (Exception exception) {
			Logger.LogError("Failed to get store component folders.\n" + exception.Message + "\n" + exception.StackTrace);
			onStoreComponentFoldersAvailable(null);
		}
	}

	/// <summary>
	/// Mirrors GetStoreComponentFolders, but TYPES holds every used type except store components. A
	/// null result is logged at normal level, not as a warning.
	/// </summary>
	public void GetCatalogFolders(Action<List<IFolderItem>> onCatalogFoldersAvailable) {
		if (onCatalogFoldersAvailable == null) {
			Logger.LogError("GetCatalogFolders callback is undefined!\n");
			return;
		}

		try {
			var filters = new Dictionary<ElementFilter.FilterCategory, List<string>> {
				{ ElementFilter.FilterCategory.MARKET_IDS, SceneManager.GetInstance().DocumentMarketIdList },
				{ ElementFilter.FilterCategory.ROOTFOLDER_IDS, SceneManager.GetInstance().DocumentLinkedFolderIdList },
				{ ElementFilter.FilterCategory.BRAND_IDS, SceneManager.GetInstance().DocumentLinkedBrandIdList },
				{ ElementFilter.FilterCategory.TYPES, _itemTypes.All.Except(new List<IItemType>{ _itemTypes.StoreComponent }).Where(i => i.IsUsed).Select(i => i.Name).ToList() },
				{ ElementFilter.FilterCategory.Sketchup, new List<string>{"true"} },
				{ ElementFilter.FilterCategory.Stl, new List<string>{"false"} },
				{ ElementFilter.FilterCategory.REQUEST_TYPE, new List<string> { FolderItemRequestType.CATALOG.ToString() } }
			};

			// The same guideline or composite choice as the store component requests, so catalog
			// folders follow the current session element.
			if (_sessionInfo.Value.GuidelineContext) {
				filters.Add(ElementFilter.FilterCategory.GUIDELINE_ID, new List<string> { _sessionInfo.Value.ElementId });
			} else {
				filters.Add(ElementFilter.FilterCategory.COMPOSITE3D_ID, new List<string> { _sessionInfo.Value.ElementId });
			}

			var filter = _folderFilterFactory.Create(filters);

			_folderListRequester.Request(filter, (folderItems, list) => {
				if(folderItems == null) {
					Logger.Log("No folder item received.");
				}

				onCatalogFoldersAvailable(folderItems);
			});
		}
		catch (Exception exception) {
			// Unlike the other folder requests, the failure here is logged as a Unity warning
			// without the stack trace.
			Debug.LogWarning("Could not request catalog folders.\n" + exception.Message);
			onCatalogFoldersAvailable(null);
		}
	}
}
