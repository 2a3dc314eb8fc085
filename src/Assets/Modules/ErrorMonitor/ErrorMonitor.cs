/*
 * Reports errors through Bugsnag: Initialize starts the client with the app version and groups
 * events by stack trace, and the metadata setters then attach user, settings and session details,
 * but only once Initialize has run.
 */
using System;
using BugsnagUnity;
using BugsnagUnity.Payload;
using UnityEngine;

public class ErrorMonitor : IErrorMonitor
{
    /// <summary>
    /// Set after Bugsnag starts; the metadata setters return early while it is false, so calls made
    /// before Initialize are dropped.
    /// </summary>
    private bool _initialized;
    public void Initialize()
    {
        var configuration = BugsnagSettingsObject.LoadConfiguration();
        configuration.AppVersion = AppVersion.Instance.ToString();

        Bugsnag.Start(configuration);
        _initialized = true;
        // Groups events by a hash of the first error's frames, so identical file, line and method
        // sequences share a group; missing line numbers count as 0.
        Bugsnag.AddOnError(@event =>
        {
            Hash128 groupingHash = new Hash128();
            foreach (IStackframe frame in @event.Errors[0].Stacktrace)
            {
                groupingHash.Append(frame.File);
                groupingHash.Append(frame.LineNumber ?? 0);
                groupingHash.Append(frame.Method);
            }
            @event.GroupingHash = groupingHash.ToString();
            // Returning true keeps the event for sending.
            return true;
        } );

    }

    public void SetUserMetadata(IUserInfos userInfos, IUserSettings userSettings)
    {
        if (!_initialized)
        {
            return;
        }

        if (userInfos != null)
        {
            var name = userInfos.Firstname + " " + userInfos.Lastname;
            Bugsnag.SetUser(userInfos.Id, userInfos.Email, name);
        }

        if (userSettings != null)
        {
            userSettings.GetSetting<bool>(Setting.HD, out var hd);
            // AO falls back to true and the cache path to an empty string when unset.
            var ao = userSettings.GetSetting<bool>(Setting.AO, true);
            var dataCachePath = userSettings.GetSetting<string>(Setting.DataCachePath, String.Empty);
            Bugsnag.AddMetadata("settings", "HD", hd);
            Bugsnag.AddMetadata("settings", "AO", ao);
            Bugsnag.AddMetadata("settings", "Data Cache Path", dataCachePath);
        }
    }

    public void SetSessionInfoMetadata(ISessionInfo sessionInfo)
    {
        if (!_initialized)
        {
            return;
        }
        Bugsnag.AddMetadata("settings", "Scene id", sessionInfo.ElementId);
        Bugsnag.AddMetadata("settings", "Scene type", sessionInfo.GuidelineContext ? "Guideline" : "Composite");
        Bugsnag.AddMetadata("settings", "Client base url", sessionInfo.ClientBaseUrl);
        Bugsnag.AddMetadata("settings", "Is Readonly?", sessionInfo.ForceReadOnly);
        
    }
}
