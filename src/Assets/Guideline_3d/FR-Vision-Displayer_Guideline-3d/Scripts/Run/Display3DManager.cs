/*
 * Base component that receives shared services by injection and creates the core managers from
 * prefabs in Resources. Subclasses call InstallDelayedBindings and
 * InstallDelayedAuthKeyInstanceBinding once the session and the key exist. InstantiateManagers
 * creates each manager whose instance is not found yet. It then forwards Unity errors, asserts and
 * exceptions to the tech log sender.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// Base of the programs' managers: the injected services, the bindings known once the session starts and the managers' instantiation.
/// </summary>
public abstract class Display3DManager : MonoBehaviour
{
    [Inject]
    protected INetwork _network;
    [Inject]
    protected API _api;
    [Inject]
    protected LazyInject<IAuthentication> _authentication;
    [Inject]
    protected LazyInject<AuthenticationKeyFactory> _authKeyFactory;
    [Inject]
    protected DiContainer _container;
    [Inject]
    private LogFactory _logFactory;
    [Inject]
    private TechLogFactory _techLogFactory;
    [Inject]
    private LazyInject<LogModules.LogSender.ILogSender<ITechLog>> _techLogSender;

    protected ISessionInfo _sessionInfo;

    [SerializeField]
    protected string _managersResourcesPath = "Managers/";

    public string m_sceneManagerName = "SceneManager";
    public string m_graphicsManagerName = "GraphicsManager";
    public string m_assetManagerName = "AssetManager";
    public string m_dataLoadingManagerName = "DataLoadingManager";
    public string m_hudNoteManagerName = "HUDNoteV2Manager";

    protected void InstallDelayedBindings(ISessionInfo sessionInfo)
    {
        _container.Bind<ISessionInfo>().FromInstance(sessionInfo);
    }

    protected virtual void InstallDelayedAuthKeyInstanceBinding(IAuthenticationKey authenticationKey)
    {
        _container.Bind<IAuthenticationKey>().FromInstance(authenticationKey);
        // The same key object answers both IAuthenticationKey and IToken.
        _container.Bind<IToken>().FromInstance(authenticationKey);
    }

    protected virtual void InstantiateManagers()
    {
        if (SceneManager.GetInstance() == null)
            InstantiateInjectedManager(m_sceneManagerName);
        if (GraphicsManager.GetInstance() == null)
            InstantiateInjectedManager(m_graphicsManagerName);
        if (DataLoadingManager.Instance == null)
            InstantiateInjectedManager(m_dataLoadingManagerName);
        if (AssetManager.GetInstance() == null)
            InstantiateInjectedManager(m_assetManagerName);
        if (HUDNoteV2Manager.Instance == null)
            InstantiateInjectedManager(m_hudNoteManagerName);
        Logger.Log("Managers instantiated\n", Logger.DebugMask.Managers);
        // Adds one subscription to Unity's log event per call of InstantiateManagers.
        Application.logMessageReceived += SendTechLog;
    }

    private void SendTechLog(string message, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Assert || type == LogType.Exception)
        {
            // Exceptions, and messages that start with [CRITICAL], are logged as critical. Other
            // errors and asserts are logged as ERROR.
            var level = type == LogType.Exception || message.StartsWith("[CRITICAL]") ? LogLevel.CRITICAL : LogLevel.ERROR;
            // The lazy sender is resolved on the first forwarded message. Log is built from level,
            // message and stack trace, then wrapped as a tech log.
            _techLogSender.Value.Enqueue(new List<ITechLog> { _techLogFactory.Create(_logFactory.Create(level, message, stackTrace)) });
        }
    }

    protected GameObject InstantiateInjectedManager(string managerName)
    {
        // InstantiatePrefab injects the new object's components. InstantiateManager below uses
        // plain Instantiate, so its components get no injection.
        return _container.InstantiatePrefab(Resources.Load(_managersResourcesPath + managerName));
    }

    protected GameObject InstantiateManager(string managerName)
    {
        return (GameObject)Instantiate(Resources.Load(_managersResourcesPath + managerName));
    }
}
