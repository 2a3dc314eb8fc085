using System.Collections.Generic;
using Zenject;

/// <summary>
/// Binds the services that the display program injects to the project's own classes.
/// </summary>
public class DisplayInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        Container.Bind<ISerializer>().To<NewtonsoftSerializer>().AsSingle();
        Container.Bind<IItemTypes>().To<ItemTypes>().AsSingle().NonLazy();
        Container.Bind<IGuidelineTypes>().To<GuidelineTypes>().AsSingle();
        Container.Bind<IItemSheetUrlProvider>().To<ItemSheetUrlProvider>().AsSingle();
        Container.Bind<ILocalizer>().To<Localizer>().AsSingle().NonLazy();
        Container.Bind<ITranslationLoader>().To<TranslationLoader>().AsSingle();
        Container.Bind<IAppVersion>().FromInstance(AppVersion.Instance);

        Container.BindFactory<string, IActionLog, ActionLogFactory>().To<ActionLog>();
        Container.BindFactory<LogLevel, string, string, ILog, LogFactory>().To<Log>();
        Container.BindFactory<ILog, ITechLog, TechLogFactory>().To<TechLogV5>();
        Container.BindFactory<string, ISessionInfo, SessionInfoFromStringFactory>().To<SessionInfoDisplay>();
        Container.BindFactory<float, float, UnityEngine.Vector3, UnityEngine.Vector3, IExportCamera, ExportCameraFactory>().To<ExportCamera>();
        Container.BindFactory<IPNGExportModel, ExportModelFactory<IPNGExportModel>>().To<PNGExportModel>();
        BindFilterFactory<ICatalogItemFilter, CatalogItemFilter>();
        BindFilterFactory<IFolderItemFilter, FolderItemFilter>();
        BindFilterFactory<IGuidelineFilter, GuidelineFilter>();
        BindFilterFactory<IAssetFilter, AssetFilter>();
    }

    private void BindFilterFactory<TInterface, TConcrete>() where TInterface : IElementFilter where TConcrete : TInterface
    {
        Container.BindFactory<Dictionary<ElementFilter.FilterCategory, List<string>>, TInterface, ElementFilterFactory<TInterface>>()
            .To<TConcrete>().NonLazy();
    }
}
