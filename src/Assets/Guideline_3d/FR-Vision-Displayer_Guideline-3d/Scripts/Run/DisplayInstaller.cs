/*
 * Zenject installer that maps the interfaces used across the display app to their classes,
 * factories and existing singletons. Most bindings are AsSingle, so each gets one shared instance
 * created on first resolution, while NonLazy ones are built when the container starts. Singletons
 * that already exist are bound through FromMethod, whose method runs at each resolution. The log
 * senders and the guideline backup are created as components on new game objects.
 */
using System.Collections.Generic;
using Zenject;

/// <summary>
/// Binds the services that the display program injects to the project's own classes.
/// </summary>
public class DisplayInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        // One NewtonsoftSerializer shared by every class that asks for ISerializer.
        Container.Bind<ISerializer>().To<NewtonsoftSerializer>().AsSingle();
        // NonLazy builds ItemTypes at container start instead of on first request.
        Container.Bind<IItemTypes>().To<ItemTypes>().AsSingle().NonLazy();
        Container.Bind<IGuidelineTypes>().To<GuidelineTypes>().AsSingle();
        Container.Bind<IItemSheetUrlProvider>().To<ItemSheetUrlProvider>().AsSingle();
        Container.Bind<ILocalizer>().To<Localizer>().AsSingle().NonLazy();
        Container.Bind<ITranslationLoader>().To<TranslationLoader>().AsSingle();
        // FromInstance binds the object that exists when InstallBindings runs.
        Container.Bind<IAppVersion>().FromInstance(AppVersion.Instance);
        Container.Bind<IAppUpdateChecker>().To<AppUpdateChecker>().AsSingle();
        Container.Bind<IAuthentication>().To<Authentication>().AsSingle();
        // Instance creates the logger if none exists, so the container and direct users of
        // ActivityLogger.Instance share one object.
        Container.Bind<IActivityLogger>().FromInstance(ActivityLogger.Instance);
        Container.Bind<ITwoSidedModelProvider>().To<TwoSidedModelProvider>().AsSingle();
        Container.Bind<IGlorifierModelProvider>().To<GlorifierModelProvider>().AsSingle();
        // Each Create call returns a new ContourExtractor built with injection.
        Container.BindFactory<ContourExtractor, ContourExtractorFactory>();
        // Creating a note instantiates the given prefab with injection and returns its HUDNoteV2
        // component.
        Container.BindFactory<UnityEngine.GameObject, HUDNoteV2, HUDNoteV2.Factory>()
            .FromMethod((container, prefab) => container.InstantiatePrefab(prefab).GetComponent<HUDNoteV2>());
        // UserSettings' singleton is read at each resolution, so the container never creates one
        // itself.
        Container.Bind<IUserSettings>().FromMethod(_ => UserSettings.GetInstance());
        Container.Bind<IErrorMonitor>().To<ErrorMonitor>().AsSingle();
        // The backup lives as a component on its own new game object.
        Container.Bind<IGuidelineBackup>().To<GuidelineBackup>().FromNewComponentOnNewGameObject().AsSingle();
        // FileCacheStorage and FileSystem each have one shared instance.
        Container.Bind<ICacheStorage>().To<FileCacheStorage>().AsSingle();
        Container.Bind<IFileSystem>().To<FileSystem>().AsSingle();
        // These read the existing singletons when resolved, not at install time, so resolution
        // order matters.
        Container.Bind<ManipulationsManager>().FromMethod(_ => ManipulationsManager.GetInstance());
        Container.Bind<CommandManager>().FromMethod(_ => CommandManager.GetInstance());
        Container.Bind<LORREDOR.UI.Interface.ILibraryController>().FromMethod(_ => LORREDOR.UI.Interface.UIMainController.Instance.LibraryController);
        // One instance answers for the class itself and for every interface it implements.
        Container.BindInterfacesAndSelfTo<MultiVariantItemSelectionValidator>().AsSingle();
        // The single instance that UIModeManager resolves in Start.
        Container.Bind<NextVariantInspectorPanelDisplayer>().AsSingle();
        Container.Bind<IContourCropper>().To<ContourCropper>().AsSingle();
        Container.Bind<IImageToMeshExtruder>().To<ImageToMeshExtruder>().AsSingle();
        Container.Bind<ITransparencyDetector>().To<TransparencyDetector>().AsSingle();
        Container.Bind<IExtrudedImageModelProvider>().To<ExtrudedImageModelProvider>().AsSingle();
        Container.Bind<IFloorplanModelProvider>().To<FloorplanModelProvider>().AsSingle();
        Container.Bind<IVisualModelProvider>().To<VisualModelProvider>().AsSingle();
        Container.Bind<IBayPartModelsProvider>().To<BayPartModelsProvider>().AsSingle();
        Container.Bind<IUserInfos>().To<UserInfos>().AsSingle();
        Container.Bind<IUserPrivileges>().To<UserPrivileges>().AsSingle();
        Container.Bind<ICampaign>().To<Campaign>().AsSingle();
        Container.Bind<ILocales>().To<Locales>().AsSingle();

        // Network layer: one API, one NetworkManager as INetwork, and the header and cookie
        // helpers that Authentication and the requesters use.
        Container.Bind<API>().AsSingle();
        Container.Bind<INetwork>().To<NetworkManager>().AsSingle();
        Container.Bind<HttpWebRequestFactory>().AsSingle();
        Container.Bind<IHttpHeadersFactory>().To<HttpHeadersFactory>().AsSingle();
        Container.Bind<ICookies>().To<Cookies>().AsSingle();
        Container.Bind<IEncoding>().To<TextEncoding>().AsSingle();
        Container.Bind<ITimeUtils>().To<TimeUtils>().AsSingle();
        // In BindFactory the parameters come before the product. This factory takes a
        // Dictionary<string, object> and creates a MultipartFormData.
        Container.BindFactory<Dictionary<string, object>, MultipartForm.IMultipartForm, MultipartForm.MultipartFormFactory>().To<MultipartForm.MultipartFormData>();
        // Builds a key from a string. Display3DManager receives this factory lazily.
        Container.BindFactory<string, IAuthenticationKey, AuthenticationKeyFactory>().To<AuthenticationKey>();
        // The token refresher and the requesters below each have one shared instance.
        Container.Bind<IAuthRefresher>().To<TokenRefresher>().AsSingle();
        Container.Bind<IConfigRequester>().To<ConfigRequester>().AsSingle();
        Container.Bind<IUserPrivilegesRequester>().To<UserPrivilegesRequester>().AsSingle();
        Container.Bind<IUserInfosRequester>().To<UserInfosRequester>().AsSingle();
        Container.Bind<IItemTypesRequester>().To<ItemTypesRequester>().AsSingle();
        Container.Bind<IActionLogClearer>().To<ActionLogClearer>().AsSingle();
        Container.Bind<DALTETEC.Module.ICampaignRequester>().To<DALTETEC.Module.CampaignRequester>().AsSingle();
        Container.Bind<ILocalesRequester>().To<LocalesRequester>().AsSingle();
        Container.Bind<IFolderListRequester>().To<FolderListRequester>().AsSingle();
        Container.Bind<ICatalogItemListRequester>().To<CatalogItemListRequester>().AsSingle();
        Container.Bind<IAssetBundleResourceLocationListRequester>().To<AssetBundleResourceLocationListRequester>().AsSingle();
        Container.Bind<IGuidelineListRequester>().To<GuidelineListRequester>().AsSingle();
        Container.Bind<IGuidelineSourceRequester>().To<GuidelineSourceRequester>().AsSingle();
        Container.Bind<IPlanogramTexturesRequester>().To<PlanogramTexturesRequester>().AsSingle();
        Container.Bind<IPlanogramTextureLinksSaver>().To<PlanogramTextureLinksSaver>().AsSingle();
        Container.Bind<ISceneSourceSaver>().To<SceneSourceSaver>().AsSingle();
        Container.Bind<ICompositeExporter>().To<CompositeExporter>().AsSingle();
        Container.BindFactory<string, ExportType, IExportHandler, ExportHandlerFactory>().To<ExportHandler>();
        // Both log senders are components on new game objects. Display3DManager enqueues errors
        // into the tech log sender.
        Container.Bind<LogModules.LogSender.ILogSender<IActionLog>>().To<LogModules.LogSender.ActionLogSender>().FromNewComponentOnNewGameObject().AsSingle();
        Container.Bind<LogModules.LogSender.ILogSender<ITechLog>>().To<LogModules.LogSender.TechLogSender>().FromNewComponentOnNewGameObject().AsSingle();

        Container.BindFactory<string, IActionLog, ActionLogFactory>().To<ActionLog>();
        // Log takes level, message and stack trace, in the order Display3DManager.SendTechLog
        // passes them.
        Container.BindFactory<LogLevel, string, string, ILog, LogFactory>().To<Log>();
        Container.BindFactory<ILog, ITechLog, TechLogFactory>().To<TechLogV5>();
        // Builds session info from a string. The result is what subclasses hand to
        // InstallDelayedBindings.
        Container.BindFactory<string, ISessionInfo, SessionInfoFromStringFactory>().To<SessionInfoDisplay>();
        // Export camera built from two floats and two vectors.
        Container.BindFactory<float, float, UnityEngine.Vector3, UnityEngine.Vector3, IExportCamera, ExportCameraFactory>().To<ExportCamera>();
        Container.BindFactory<IPNGExportModel, ExportModelFactory<IPNGExportModel>>().To<PNGExportModel>();
        // One filter factory is bound per element kind, through the helper below.
        BindFilterFactory<ICatalogItemFilter, CatalogItemFilter>();
        BindFilterFactory<IFolderItemFilter, FolderItemFilter>();
        BindFilterFactory<IGuidelineFilter, GuidelineFilter>();
        BindFilterFactory<IAssetFilter, AssetFilter>();
    }

    /// <summary>
    /// Binds a factory that turns a category-to-values map into a new TConcrete, returned as
    /// TInterface. The constraint ensures TConcrete implements TInterface.
    /// </summary>
    private void BindFilterFactory<TInterface, TConcrete>() where TInterface : IElementFilter where TConcrete : TInterface
    {
        Container.BindFactory<Dictionary<ElementFilter.FilterCategory, List<string>>, TInterface, ElementFilterFactory<TInterface>>()
            .To<TConcrete>().NonLazy();
    }
}
