/*
 * Drives one screenshoter run as a chain of callbacks. StartJob reads the job; then login, client
 * config, manager creation, scene loading and finally the job itself each continue from the
 * previous step's callback. Every exit path, including failures and the force-quit timeout, goes
 * through QuitJob. QuitJob keeps only the first result and ends the application with that code.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using LORREDOR.Screenshoter.Job;
using Newtonsoft.Json;
using ScreenshoterJobModel;
using UnityEngine;
using Zenject;

/// <summary>
/// Runs the screenshoter's job: reads the job file, logs in, loads the item or guideline, shoots it and quits with the job's result code.
/// </summary>
public class ScreenshoterManager : Display3DManager
{
    /// <summary>
    /// Process exit codes that QuitJob passes to Application.Quit.
    /// </summary>
    public const int EXIT_SUCCESS = 0;
    public const int EXIT_JOB_FAILED = 1;
    public const int EXIT_INVALID_JOB = 2;
    public const int EXIT_TIMEOUT = 3;
    /// <summary>
    /// The countdown started in StartJob ends the run with EXIT_TIMEOUT after this many seconds,
    /// unless something has quit before.
    /// </summary>
    private const int FORCE_QUIT_DELAY_SECONDS = 600;

    private static ScreenshoterManager m_instance;

    private SessionInfoFromJobFactory _sessionInfoFromJobFactory;
    private LazyInject<IConfigRequester> _configRequester;
    private JobModel _job;
    /// <summary>
    /// Captured in StartJob, so that OnForceQuit hands QuitJob to this context instead of running
    /// it directly in the countdown's callback.
    /// </summary>
    private SynchronizationContext _mainThreadContext;
    /// <summary>
    /// Set by the first QuitJob; later calls, such as a timeout after a failure, are ignored.
    /// </summary>
    private bool _jobDone;

    public static ScreenshoterManager GetInstance()
    {
        return m_instance;
    }

    public JobType JobType { get; private set; }

    public bool IsCompositeItem { get; set; }

    public bool IsTelrenoContext { get; private set; }

    public CountdownHandler ForceQuitCountdown { get; private set; }

    public string OutputPath { get; private set; }

    [Inject]
    private void Init(SessionInfoFromJobFactory sessionInfoFromJobFactory, LazyInject<IConfigRequester> configRequester)
    {
        _sessionInfoFromJobFactory = sessionInfoFromJobFactory;
        _configRequester = configRequester;
    }

    public void Awake()
    {
        if (m_instance != null)
        {
            Logger.LogError("Screenshoter manager must be a singleton!\n");
            Destroy(this);
            return;
        }
        m_instance = this;
        _network.SetCommonHeaders("X-LORREDOR-APPLICATION", Application.productName);
        _network.SetCommonHeaders("X-LORREDOR-APPLICATION-VERSION", AppVersion.Instance.ToString());
    }

    private void OnDestroy()
    {
        if (m_instance == this)
            m_instance = null;
    }

    public void StartJob(string jobFilePath)
    {
        _mainThreadContext = SynchronizationContext.Current;
        ForceQuitCountdown = new CountdownHandler();
        // Started before the job file is read, so every run, even an invalid one, is bounded in
        // time.
        ForceQuitCountdown.Start(FORCE_QUIT_DELAY_SECONDS, OnForceQuit);

        try
        {
            _job = JsonConvert.DeserializeObject<JobModel>(File.ReadAllText(jobFilePath));
            // A job without current item settings is rejected as invalid, just like an unreadable
            // or unparsable file.
            if (_job?.CurrentSettings?.CurrentItem == null)
            {
                throw new ArgumentException("no settings for a job of type " + _job?.Type);
            }
            _sessionInfo = _sessionInfoFromJobFactory.Create(_job, _job.Pwd);
        }
        catch (Exception e)
        {
            QuitJob(EXIT_INVALID_JOB, "Invalid job " + jobFilePath + " : " + e.Message);
            return;
        }

        JobType = _job.Type;
        // Only thumbnail jobs can be in this context, and the flag comes from their thumbnail
        // settings.
        IsTelrenoContext = JobType == JobType.CompositeThumbnails && _job.ThumbnailSettings.Telreno;
        // Outputs go next to the job file; a relative path is first resolved against the current
        // directory.
        OutputPath = Path.GetDirectoryName(Path.GetFullPath(jobFilePath));
        Logger.Log("Screenshoter job " + JobType + " :\n" + _sessionInfo + "\n", Logger.DebugMask.DisplayerInit);

        _api.Url = _sessionInfo.ApiUrl;
        InstallDelayedBindings(_sessionInfo);
        _network.SetCommonHeaders("X-LORREDOR-INSTANCE", _sessionInfo.InstanceName);
        // Continues in OnAuthResponseReceived.
        _authentication.Value.LogIn(_sessionInfo.InstanceName, _sessionInfo.UserEmail, _sessionInfo.Pwd, OnAuthResponseReceived, _sessionInfo.UsurpedUserEmail);
    }

    private void OnAuthResponseReceived(string keyContent)
    {
        // A null key means the login failed.
        if (keyContent == null)
        {
            QuitJob(EXIT_JOB_FAILED, "Log in failed for " + _sessionInfo.UserEmail);
            return;
        }
        var authenticationKey = _authKeyFactory.Value.Create(keyContent);
        InstallDelayedAuthKeyInstanceBinding(authenticationKey);
        // The bearer header is set before the config request, so that request and the later ones
        // carry it.
        _network.SetCommonHeaders("Authorization", "Bearer " + authenticationKey.Content);
        _configRequester.Value.Request(OnConfigReceived);
    }

    private void OnConfigReceived(IUserPrivileges userPrivileges, IUserInfos userInfos, ILocales locales, IItemTypes itemTypes, bool isHdClient)
    {
        // Only privileges and item types are required; the other config values may be null.
        if (userPrivileges == null || itemTypes == null)
        {
            QuitJob(EXIT_JOB_FAILED, "Could not load client config");
            return;
        }
        InstantiateManagers();
        StartCoroutine(LoadElement());
    }

    private IEnumerator LoadElement()
    {
        yield return new WaitForEndOfFrame();
        // Registered before the load starts, so a load that completes at once is not missed; the
        // callback then removes itself, so it fires once.
        SceneManager.GetInstance().AddOnSceneItemsLoadedCallback(OnSceneItemsLoaded);
        // A guideline context loads the guideline by id; otherwise the id loads a composite scene.
        if (_sessionInfo.GuidelineContext)
            SceneManager.GetInstance().GetGuideline(_sessionInfo.ElementId);
        else
            SceneManager.GetInstance().LoadCompositeScene(_sessionInfo.ElementId);
    }

    private void OnSceneItemsLoaded(bool success)
    {
        SceneManager.GetInstance().RemoveOnSceneItemsLoadedCallback(OnSceneItemsLoaded);
        if (!success)
        {
            QuitJob(EXIT_JOB_FAILED, "Could not load " + _sessionInfo.ElementId);
            return;
        }
        StartCoroutine(RunJob());
    }

    private IEnumerator RunJob()
    {
        // When HUD notes are present, shooting waits frame by frame until they are ready; without
        // that manager it starts at once.
        while (HUDNoteV2Manager.Instance != null && !HUDNoteV2Manager.Instance.ReadyForShooting)
            yield return null;

        try
        {
            // The job objects report through OnJobDone; an exception thrown while one is created
            // fails the run with the full exception text.
            if (JobType == JobType.CompositeThumbnails)
                new CompositeThumbnailsScreenshoterJob(_job.CurrentSettings, OnJobDone);
            else
                new GuidelineDocumentJob(_job.GuidelineDocumentSettings, OnJobDone);
        }
        catch (Exception e)
        {
            OnJobDone(false, e.ToString());
        }
    }

    private void OnJobDone(bool everythingOK, string error)
    {
        QuitJob(everythingOK ? EXIT_SUCCESS : EXIT_JOB_FAILED, error);
    }

    private void OnForceQuit(string message)
    {
        // Does nothing if StartJob never captured a context.
        _mainThreadContext?.Post(_ =>
        {
            // Skips the quit if this manager is no longer the registered instance when the post
            // runs.
            if (m_instance == this)
                QuitJob(EXIT_TIMEOUT, "Force quit after timeout " + message);
        }, null);
    }

    private void QuitJob(int resultCode, string message)
    {
        if (_jobDone)
            return;
        _jobDone = true;
        if (resultCode == EXIT_SUCCESS)
            Logger.Log("Screenshoter job done " + message + "\n");
        else
            Logger.LogError("Screenshoter job failed (" + resultCode + ") : " + message);
        // The int overload of Application.Quit passes resultCode as the process exit code.
        Application.Quit(resultCode);
    }
}
