/*
 * Starts error monitoring when the scene starts, but only in release builds running outside the
 * Unity editor.
 */
using UnityEngine;
using Zenject;

public class ErrorMonitorInitializer : MonoBehaviour
{
    [Inject]
    private readonly IErrorMonitor _errorMonitor;
    [Inject]
    private readonly IAppVersion _appVersion;
    
    void Start()
    {
        if (Application.isEditor || !_appVersion.IsReleaseBuild())
        {
            return;
        }

        _errorMonitor.Initialize();
    }
}
