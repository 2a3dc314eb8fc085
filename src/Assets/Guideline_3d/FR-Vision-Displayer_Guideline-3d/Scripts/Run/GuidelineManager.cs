/*
 * Drives startup of the 3D guideline or composite editor through a single component instance.
 * SetClientSessionInfo receives the client session string and checks the update state. It then
 * builds session info, installs the startup auth key, sets the common network headers and requests
 * the client config; a credential login path reaches the same config request through
 * OnAuthResponseReceived. OnConfigReceived stores privileges, user infos and item types,
 * initializes localization, creates the managers and starts the loading coroutine. That coroutine
 * registers scene callbacks that enable the UI, apply shadows, unblock scene-altering commands for
 * writers, announce upcoming updates and clear action logs.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using LORREDOR.Displayer.Note;
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Application = UnityEngine.Application;

[AddComponentMenu("Guideline3d/Managers/Guideline manager")]
public class GuidelineManager : Display3DManager
{
    /// <summary>
    /// Set in Awake by the first instance; GetInstance returns null until then.
    /// </summary>
    private static GuidelineManager m_instance;

    private ILocalizer _localizer;
    private ITranslationLoader _translationLoader;
    private LazyInject<IAuthenticationKey> _authenticationKey;
    private LazyInject<IAuthRefresher> _authRefresher;
    private LazyInject<IConfigRequester> _configRequester;
    private LazyInject<IActionLogClearer> _actionLogClearer;
    private LazyInject<ExportCameraFactory> _exportCameraFactory;
    private LazyInject<IUserSettings> _userSettings;
    private SessionInfoFromStringFactory _sessionInfoFromStringFactory;

    private bool m_authenticated;
    private IUserPrivileges _userPrivileges;
    private IItemTypes _itemTypes;
    private IUserInfos _userInfos;
    private IAppUpdateChecker _appUpdateChecker;
    private IActivityLogger _activityLogger;
    private IErrorMonitor _errorMonitor;

    /// <summary>
    /// Fallback used both by GetUserMeasureUnit and InitLocalizer when user infos are missing or
    /// carry an empty unit.
    /// </summary>
    private const string DEFAULT_MEASURE_UNIT = "mm";

    /// <summary>
    /// Handlers run once at the end of InstantiateManagers; SetClientSessionInfo subscribes
    /// InitAutoSave here because that code needs SceneManager, which does not exist before the
    /// managers are created.
    /// </summary>
    private event Action _onManagersAvailable;

    public static GuidelineManager GetInstance()
    {
        return m_instance;
    }

    public NoteConfig NoteConfig => _noteConfig;

    public bool IsSessionExpired { get; private set; }

    public bool HasChanged()
    {
        // Reports false, not an error, while no CommandManager has been instantiated yet.
        return CommandManager.GetInstance() != null && CommandManager.GetInstance().IsSceneAltered;
    }

    public string GetUserMeasureUnit()
    {
        if (_userInfos == null || string.IsNullOrEmpty(_userInfos.MeasureUnit))
        {
            Logger.LogWarning("Unable to read user measure unit, set default measure unity : mm\n");
            return DEFAULT_MEASURE_UNIT;
        }
        else
            return _userInfos.MeasureUnit;
    }

    public string GetUserEmail() => _userInfos?.Email.ToLower();

    public string GetUserId() => _userInfos?.Id.ToLower();

    /// <summary>
    /// With null user infos both halves are null, so the result is a single space rather than null.
    /// </summary>
    public string GetUserName() => _userInfos?.Firstname + " " + _userInfos?.Lastname;

    public bool ReadAndWriteAccess => HasReadAndWriteAccess();

    /// <summary>
    /// Needs _sessionInfo and _userPrivileges, the latter being set only in OnConfigReceived.
    /// ForceReadOnly wins over everything. In guideline context, writing is allowed by the right to
    /// edit others' guidelines or by being the document creator. Otherwise it falls through to the
    /// composite update privilege. Example: guideline context, not the creator, no others' right,
    /// composite update enabled gives true.
    /// </summary>
    private bool HasReadAndWriteAccess()
    {
        if (_sessionInfo.ForceReadOnly)
            return false;
        if (_sessionInfo.GuidelineContext)
        {
            if (_userPrivileges.OthersGuidelinesWriteEnabled)
                return true;
            else if (GetUserId() == SceneManager.GetInstance().DocumentCreatorId)
                return true;
        }
        if (_userPrivileges.ItemCompositeUpdateEnabled)
            return true;
        return false;
    }

    public bool IsLORREDORUser()
    {
        Regex regex = new Regex(".+@lorredor[.][a-z]+$");
        return !string.IsNullOrEmpty(GetUserEmail()) && regex.IsMatch(GetUserEmail());
    }

    public void Awake()
    {
        // A second instance removes only this component and returns before touching network
        // callbacks or replacing m_instance.
        if (m_instance != null)
        {
            Logger.LogError("Guideline manager must be a singleton!\n");
            Destroy(this);
            return;
        }
        Logger.Log("Guideline3d manager initialized\n", Logger.DebugMask.DisplayerInit);
        // Network-level messages become basic notifications; this handler is only unsubscribed on
        // quit in the editor.
        _network.NotificationCallback += SendNotification;
        _network.SetCommonHeaders("X-LORREDOR-APPLICATION", Application.productName);
        _network.SetCommonHeaders("X-LORREDOR-APPLICATION-VERSION", AppVersion.Instance.ToString());
        Logger.Log("APPLICATION INFO\n engine : " + Application.unityVersion + "\n platform " + SystemInfo.operatingSystem);
        m_instance = this;
    }

    protected override void InstallDelayedAuthKeyInstanceBinding(IAuthenticationKey authenticationKey)
    {
        base.InstallDelayedAuthKeyInstanceBinding(authenticationKey);
        // Hooks expiry after the base class installs the key binding, so the lazy refresher is
        // resolved only once a key exists.
        _authRefresher.Value.OnSessionExpired += DisplayNotificationForExpiredSession;
    }

    private void SendNotification(CommonEnums.NotificationLevel level, string message)
    {
        // Passes a timeout of zero.
        NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(level, message, 0f), NotificationSkin.Basic);
    }

    public void OnApplicationQuit()
    {
        // In the editor the network and expiry subscriptions are removed; resolving the lazy
        // refresher can throw ZenjectException, for instance when play stopped before login, so
        // that case is only logged.
        if (Application.isEditor)
        {
            CommandManager.GetInstance()?.FlushCommandLog(true);
            _network.NotificationCallback -= SendNotification;
            try
            {
                _authRefresher.Value.OnSessionExpired -= DisplayNotificationForExpiredSession;
            }
            catch (ZenjectException e)
            {
                Debug.LogWarning("Could not unsubscribe events for _authRefresher. This is normal if you stopped before login\n" + e.Message);
            }
        }
        else
        {
            CommandManager.GetInstance()?.FlushCommandLog(true);
        }
    }

    private void StartEditorAuthentication()
    {
        try
        {
            // Credential login using the session's instance, email, password and optional usurped
            // email; the key arrives in OnAuthResponseReceived. Exceptions are logged with no
            // retry or notification.
            _authentication.Value.LogIn(_sessionInfo.InstanceName, _sessionInfo.UserEmail, _sessionInfo.Pwd, OnAuthResponseReceived, _sessionInfo.UsurpedUserEmail);
        }
        catch (Exception e)
        {
            Logger.LogError(e.Message + "\n" + e.StackTrace);
        }
    }

    /// <summary>
    /// Converts the raw key into an authentication key, installs it, then requests config. Unlike
    /// SetClientSessionInfo, no network headers or keep-alive are set here.
    /// </summary>
    private void OnAuthResponseReceived(string keyContent)
    {
        m_authenticated = true;
        var authenticationKey = _authKeyFactory.Value.Create(keyContent);
        InstallDelayedAuthKeyInstanceBinding(authenticationKey);
        RequestConfig();
    }

    /// <summary>
    /// Stops early in two cases: when the update file cannot be read it shows an error, and when
    /// zero days remain it shows a download notice. Any positive count lets startup continue, and
    /// CheckForFutureUpdates warns about it later.
    /// </summary>
    public void SetClientSessionInfo(string sessionInfo)
    {
        if (!_appUpdateChecker.TryGetDaysLeftBeforeUpdateRequired(out var updateDaysLeft))
        {
            DisplayNotificationForUpdateFileError();
            return;
        }
        if (updateDaysLeft == 0)
        {
            //Update is required, display the notification after one frame.
            StartCoroutine(DisplayNotificationToDownloadDisplayAfterOneFrame($"A new version of {Application.productName} is required to continue, click here to download it"));

            return;
        }

        try
        {
            // A malformed session string shows an error notification and aborts before any
            // binding, header or request is made.
            _sessionInfo = _sessionInfoFromStringFactory.Create(sessionInfo);
        }
        catch (Exception e)
        {
            Logger.LogError("Could not create session info " + e.Message);
            NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "Incorrect application parameters. Please contact the support team"), NotificationSkin.Basic);

            return;
        }

        _errorMonitor.SetSessionInfoMetadata(_sessionInfo);
        _api.Url = _sessionInfo.ApiUrl;

        // Deferred rather than run now, since InitAutoSave calls SceneManager.GetInstance and
        // DataLoadingManager.
        if (_sessionInfo.AutoSaveSourceV5)
        {
            _onManagersAvailable += InitAutoSave;
        }

        InstallDelayedBindings(_sessionInfo);
        // The cast requires the factory to have produced a SessionInfoDisplay; the startup key
        // content comes from that session string.
        var authenticationKey = _authKeyFactory.Value.Create(((SessionInfoDisplay)_sessionInfo).StartupAuthKeyContent);
        InstallDelayedAuthKeyInstanceBinding(authenticationKey);

        Logger.Log("Client session info :\n" + _sessionInfo + "\n", Logger.DebugMask.DisplayerInit);

        _network.SetCommonHeaders("X-LORREDOR-INSTANCE", _sessionInfo.InstanceName);
        // The lazy key is read only after the binding above was installed.
        _network.SetCommonHeaders("Authorization", "Bearer " + _authenticationKey.Value.Content);

        // Keep-alive runs before the config request; it does nothing once the session is marked
        // expired.
        AuthenticationRefresh();
        RequestConfig();
    }

    private void InitAutoSave()
    {
        // Rebind replaces the existing source requester binding with a single migrated one. The
        // header flags migration mode on all later requests, and AutoSave becomes the default
        // loading flag.
        _container.Rebind<IGuidelineSourceRequester>().To<GuidelineMigratedSourceRequester>().AsSingle();
        _network.SetCommonHeaders("X-LORREDOR-MIGRATION-MODE", "On");
        DataLoadingManager.Instance.DefaultLoadingFlag = DataLoadingManager.LoadingFlag.AutoSave;

        // The saver receives registration hooks for fully-loaded and saved events plus the save
        // action.
        new SceneAutoSaver(SceneManager.GetInstance().AddOnGuidelineFullyLoadedCallback,
                           SceneManager.GetInstance().Save,
                           SceneManager.GetInstance().AddOnGuidelineSavedCallback);
    }

    private void RegisterAuthenticationRefreshEvent()
    {
        // Every registered command activity triggers a keep-alive; this requires CommandManager,
        // which only exists after InstantiateManagers.
        CommandManager.GetInstance().OnRegisterActivity += AuthenticationRefresh;
    }

    private void RequestConfig()
    {
        _configRequester.Value.Request(OnConfigReceived);
    }

    protected override void InstantiateManagers()
    {
        // The input controller and item icons prefabs are instantiated unconditionally. The five
        // managers checked below are created only when no instance exists yet.
        Instantiate(Resources.Load(_managersResourcesPath + m_inputControllerName));
        base.InstantiateManagers();

        CameraController.Main.enabled = true;

        if (ManipulationsManager.GetInstance() == null)
            InstantiateInjectedManager(m_manipulationsManagerName);
        if (CommandManager.GetInstance() == null)
            InstantiateInjectedManager(m_commandManagerName);
        if (SnapManager.GetInstance() == null)
            InstantiateManager(m_snapManagerName);
        if (GUIManager.GetInstance() == null)
            InstantiateInjectedManager(m_guiManagerName);
        if (GuidelineUIManager.GetInstance() == null)
            InstantiateInjectedManager(m_guidelineUIManagerName);

        Instantiate(Resources.Load(_managersResourcesPath + m_itemIconsControllerName));

        // Runs deferred setup such as InitAutoSave now that the managers exist.
        _onManagersAvailable?.Invoke();
    }

    /// <summary>
    /// Called by Zenject through method injection; the LazyInject dependencies are resolved only on
    /// their first Value access.
    /// </summary>
    [Inject]
    [UsedImplicitly]
    private void Init(ILocalizer localizer,
        ITranslationLoader translationLoader,
        LazyInject<IAuthenticationKey> authenticationKey,
        LazyInject<IAuthRefresher> authRefresher,
        LazyInject<IConfigRequester> configRequester,
        LazyInject<IActionLogClearer> actionLogClearer,
        LazyInject<ExportCameraFactory> exportCameraFactory,
        LazyInject<IUserSettings> userSettings,
        SessionInfoFromStringFactory sessionInfoFactory,
        IAppUpdateChecker appUpdateChecker,
        IActivityLogger activityLogger,
        IErrorMonitor errorMonitor)
    {
        _localizer = localizer;
        _translationLoader = translationLoader;
        _authenticationKey = authenticationKey;
        _authRefresher = authRefresher;
        _configRequester = configRequester;
        _actionLogClearer = actionLogClearer;
        _exportCameraFactory = exportCameraFactory;
        _userSettings = userSettings;
        _sessionInfoFromStringFactory = sessionInfoFactory;
        _appUpdateChecker = appUpdateChecker;
        _activityLogger = activityLogger;
        _errorMonitor = errorMonitor;
    }

    private void LoadNoteConfig()
    {
        // Reads the Config/NoteConfig text asset from Resources. If it is missing, or
        // deserialization fails, the previous value is kept, so NoteConfig stays null on a first
        // failure.
        var xmlFile = (TextAsset)Resources.Load("Config/NoteConfig");

        if (xmlFile == null)
        {
            Logger.LogError("Cannot load NoteConfig from resources!");
            return;
        }

        var readerNoteConfig = new StringReader(xmlFile.text);
        var xsNoteConfig = new XmlSerializer(typeof(NoteConfig));

        try
        {
            _noteConfig = xsNoteConfig.Deserialize(readerNoteConfig) as NoteConfig;
        }
        catch (Exception ex)
        {
            Logger.LogError("Error while deserializing NoteConfig : " + ex);
        }
    }

    private void InitLocalizer(ISessionInfo sessionInfo, IUserInfos userInfos)
    {
        if (sessionInfo == null)
        {
            // Thrown when no session info exists; OnConfigReceived catches it and shows a locales
            // error.
            throw new ArgumentNullException("Need to initialize sessionInfo before calling InitLocalizer. Can't init locales.");
        }

        var measureUnit = DEFAULT_MEASURE_UNIT;

        if (userInfos == null || string.IsNullOrEmpty(userInfos.MeasureUnit))
        {
            Logger.LogWarning(nameof(userInfos) + " is null.");
        }
        else
        {
            measureUnit = userInfos.MeasureUnit;
        }

        // Falls back to a default translation when the session language cannot be loaded.
        var translation = _translationLoader.LoadRequestedOrDefault(sessionInfo.UserLanguageString);
        _localizer.Init(translation, measureUnit);
    }

    private void ActivateAO()
    {
        // The user's Shadows setting switches the post-processing image effects.
        bool aoActivated = _userSettings.Value.GetSetting(Setting.Shadows);
        FindObjectOfType<PostProcessingSwitch>().imageFxActivated = aoActivated;
    }

    public event Action ReadyForUIDisplay;

    private void EnableUIAndLibrary()
    {
        // Composite creation needs both the privilege and an available composite type; missing
        // item types mean false.
        bool canCreateComposite = _userPrivileges.ItemCompositeCreationEnabled && _itemTypes != null &&
            _itemTypes.CompositeObject3D.IsAvailable;
        Logger.Log("Read/write allowed : " + ReadAndWriteAccess + "  Creating composites allowed : " + canCreateComposite + "\n");

        var rights = new ApplicationRights(ReadAndWriteAccess, _sessionInfo.GuidelineContext, canCreateComposite);
        // Rights are published before the UI is enabled and localized, and ReadyForUIDisplay fires
        // only after both.
        UIMainController.Instance.applicationRights.Value = rights;

        UIMainController.Instance.uiEnabled.Value = true;
        var uiInit = FindObjectOfType<UIInit>();
        if (uiInit != null)
        {
            UIMainController.LocalizeAllTextFields(uiInit.gameObject);
        }
        ReadyForUIDisplay?.Invoke();

        // The item library is only initialized for users with write access.
        if (ReadAndWriteAccess)
        {
            GuidelineUIManager.GetInstance().InitLibrary();
        }

        // Hides the CameraFarClipper under the main camera, if one exists.
        var camCubeFrontNearplane = CameraController.Main.Camera.gameObject.GetComponentInChildren<CameraFarClipper>();
        if (camCubeFrontNearplane != null)
        {
            camCubeFrontNearplane.gameObject.SetActive(false);
        }
    }

    private IEnumerator StartLoading()
    {
        Logger.Log("Start loading - Time : " + Time.time + "\n", Logger.DebugMask.DATA_LOADING);
        // Loading starts two rendered frames after OnConfigReceived.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Callbacks are registered before the load call below so they fire for this load.
        SceneManager.GetInstance().AddOnSceneReadyForUIDisplayCallback(ActivateAO);
        SceneManager.GetInstance().AddOnSceneReadyForUIDisplayCallback(EnableUIAndLibrary);
        SceneManager.GetInstance().AddOnSceneItemsLoadedCallback(OnDocumentLoaded);
        SceneManager.GetInstance().AddOnSceneItemsLoadedCallback(CheckForFutureUpdates);
        SceneManager.GetInstance().AddOnSceneItemsLoadedCallback(ClearActionLogs);

        // The activity event name follows the context: guideline or composite.
        _activityLogger.Log(_sessionInfo.GuidelineContext ? "guideline_opened" : "composite_opened");

        if (_sessionInfo.GuidelineContext)
            SceneManager.GetInstance().GetGuideline(_sessionInfo.ElementId);
        else
            SceneManager.GetInstance().LoadCompositeScene(_sessionInfo.ElementId);
    }

    private void OnDocumentLoaded(bool success)
    {
        Logger.Log("End loading - Time : " + Time.time + "\n", Logger.DebugMask.DATA_LOADING);
        // Writers get scene-altering commands unblocked once items are loaded.
        if (ReadAndWriteAccess)
            CommandManager.GetInstance().BlockCommandsAlteringScene = false;
    }

    private void CheckForFutureUpdates(bool success)
    {
        // Unregisters itself so the update warning appears at most once, after the first load.
        SceneManager.GetInstance().RemoveOnSceneItemsLoadedCallback(CheckForFutureUpdates);

        // Only a positive day count produces the notice; zero was already handled at session
        // start. Example: 3 days turns {0} into 3, and the notice stays 60 seconds.
        if (_appUpdateChecker.TryGetDaysLeftBeforeUpdateRequired(out var updateDaysLeft) && updateDaysLeft > 0)
        {
            //Valid remaining days
            var message = _localizer.Localize("guideline.3d.notification.updateInDays");
            message = message.Replace("{0}", updateDaysLeft.ToString());
            DisplayNotificationToDownloadDisplay(message, 60);
        }
    }

    private IEnumerator DisplayNotificationToDownloadDisplayAfterOneFrame(string message)
    {
        // Yielding null resumes on the next frame.
        yield return null;
        DisplayNotificationToDownloadDisplay(message);
    }

    private void DisplayNotificationToDownloadDisplay(string message, int timeout = -1)
    {
        // The default timeout of -1 is passed through as is. A missing controller or notification
        // is logged and nothing is shown.
        var noteManager = NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Info, message, timeout), NotificationSkin.Basic);

        if (noteManager == null)
        {
            Logger.LogError("Could not create update notification for message " + message);
            return;
        }

        // Makes the whole notification clickable: it opens the update URL for the current platform
        // and logs the click, and a hover component changes the cursor.
        var button = noteManager.gameObject.AddComponent<Button>();

        button.onClick.AddListener(() => { Application.OpenURL(_appUpdateChecker.GetUpdateUrl(Application.platform)); });
        button.onClick.AddListener(() => { _activityLogger.Log("notif_lastEditorVersion_clicked"); });

        noteManager.gameObject.AddComponent<ChangeMouseCursorOnHover>();
    }

    private void DisplayNotificationForUpdateFileError()
    {
        //Do not need to be translated, this is a very rare notification
        var message = "We are not able to get the version file, it can be due to connection issues, please restart the editor.";
        int duration = -1;
        var noteManager = NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, message, duration), NotificationSkin.Basic, false);

        if (noteManager == null)
        {
            Logger.LogError("Could not create update file error notification for message : " + message);
        }
    }

    /// <summary>
    /// Null privileges abort loading with an error; other config values may be null and are checked
    /// where used.
    /// </summary>
    private void OnConfigReceived(IUserPrivileges userPrivileges, IUserInfos userInfos, ILocales locales, IItemTypes itemTypes, bool isHdClient)
    {
        if (userPrivileges == null)
        {
            Logger.LogError("Error in retrieving user privileges, will not continue loading");
            NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "Could not load client config! This may be due to corrupted data or a connection issue"), NotificationSkin.Basic);

            return;
        }

        _userInfos = userInfos;
        _userPrivileges = userPrivileges;
        _itemTypes = itemTypes;

        // The client's HD flag is only a default: a setting the user already has is never
        // overwritten.
        if (!_userSettings.Value.HasSetting(Setting.UseHD))
        {
            _userSettings.Value.SetSetting(Setting.UseHD, isHdClient);
        }

        _userSettings.Value.GetSetting(Setting.UseHD, out bool useHD);
        Logger.Log("USE HD: " + useHD);

        if (_userInfos != null)
        {
            _activityLogger.Initialize(_userInfos.Id, _userInfos.Email);
        }
        // Only macOS and Windows standalone players log a platform event; the editor and other
        // platforms log none.
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            _activityLogger.Log("platform_macOS");
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            _activityLogger.Log("platform_win64");
        }

        _errorMonitor.SetUserMetadata(_userInfos, _userSettings.Value);
        try
        {
            InitLocalizer(_sessionInfo, userInfos);
        }
        catch (Exception e)
        {
            //Shouldn't happen at all
            Logger.LogError("Error during locales initialization.\n" + e);
            NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "Could not load locales!"), NotificationSkin.Basic);

            return;
        }

        // Order matters: managers must exist before the refresh hook and loading use
        // CommandManager and SceneManager. NoteConfig loads synchronously before the coroutine
        // resumes.
        InstantiateManagers();
        RegisterAuthenticationRefreshEvent();
        StartCoroutine(StartLoading());
        LoadNoteConfig();
    }

    private void ClearActionLogs(bool sceneLoadSuccess)
    {
        if (!sceneLoadSuccess)
            return;

        // The remote action log is cleared only in a built player in guideline context; otherwise
        // success is reported directly. A failed scene load skips both.
        if (!Application.isEditor)
        {
            if (_sessionInfo.GuidelineContext)
            {
                _actionLogClearer.Value.ClearActionsLog(OnActionLogsCleared);
                return;
            }
        }
        OnActionLogsCleared(true);
    }

    private void OnActionLogsCleared(bool success)
    {
        if (!success)
        {
            Logger.LogError("Clear actions log failed!");
        }
    }

    public ExportUISettings GetExportUISettings()
    {
        // Snapshot of the current grid, background, note and ruler visibility.
        return new ExportUISettings
        {
            ShowGrid = GraphicsManager.GetInstance().ShowGrid,
            ShowBackground = GraphicsManager.GetInstance().ShowBackground,
            ShowNotes = HUDNoteV2Manager.Instance.ShowNotes,
            ShowRulers = HUDRuler.ShowRulers
        };
    }

    public IExportCamera GetExportCamera()
    {
        // Captures the current guideline camera's field of view, near plane, position and Euler
        // rotation.
        var camCtrl = CameraController.Main as GuidelineCameraController;
        return _exportCameraFactory.Value.Create(
            camCtrl.HorizontalFov,
            camCtrl.Camera.nearClipPlane,
            camCtrl.transform.position,
            camCtrl.transform.rotation.eulerAngles);
    }

    private void AuthenticationRefresh()
    {
        // After expiry no further keep-alive is sent; refresh errors are only logged.
        if (IsSessionExpired)
        {
            return;
        }

        try
        {
            _authRefresher.Value.KeepAlive();
        }
        catch (Exception e)
        {
            Logger.LogError("authentication refresh failed : " + e);
        }
    }

    public bool m_connectEditorToDisplayer = true;

    private void DisplayNotificationForExpiredSession()
    {
        // The flag is set first so any later AuthenticationRefresh calls return immediately. The
        // message is a localization key when the localizer is ready, otherwise fixed English text;
        // the readiness flag is passed to the controller.
        IsSessionExpired = true;
        var notificationData = new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.sessionExpired");
        if (!_localizer.IsInitialized)
        {
            notificationData.message = "Browser session expired. Please close the application, log in and try again.";
        }
        NotificationFactory.NotificationController.DisplayNotification(notificationData, NotificationSkin.Basic, _localizer.IsInitialized);
    }

    /// <summary>
    /// Resource names appended to _managersResourcesPath; as public fields, Unity serializes them
    /// so they can be edited in the inspector.
    /// </summary>
    public string m_manipulationsManagerName = "ManipulationsManager";
    public string m_commandManagerName = "CommandManager";
    public string m_guiManagerName = "GUIManager";
    public string m_guidelineUIManagerName = "GuidelineUIManager";
    public string m_snapManagerName = "SnapManager";
    public string m_inputControllerName = "InputController";
    public string m_itemIconsControllerName = "ItemIconsController";
    private NoteConfig _noteConfig;
}
