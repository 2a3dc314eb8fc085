/*
 * Decides whether the running app must be updated by comparing Application.version with
 * latestVersion in a JSON version file. The file is fetched on the first call of either public
 * method, from the versionFileUrl in a resources config, and then kept; a failed fetch is tried
 * again on the next call. TryGetDaysLeftBeforeUpdateRequired also reads updateRequiredDate, and
 * GetUpdateUrl reads the per-platform link under downloadUrls.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenject;

/// <summary>
/// Reads the version file of the update server named in Config/AppUpdateConfig and tells the days left before the running version
/// must be updated (0: required now, -1: no newer version).
/// </summary>
public class AppUpdateChecker : IAppUpdateChecker
{
    private const string CONFIG_PATH = "Config/AppUpdateConfig";
    /// <summary>
    /// Shared by all instances. The 10-second timeout bounds each blocking request.
    /// </summary>
    private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

    private JObject _versionFile;

    /// <summary>
    /// Constructor the container uses when it builds the bound single instance.
    /// </summary>
    [Inject]
    private AppUpdateChecker()
    {
    }

    /// <summary>
    /// For tests only: the checker answers from this version file instead of the update server's.
    /// </summary>
    public AppUpdateChecker(string versionFileContent)
    {
        _versionFile = JObject.Parse(versionFileContent);
    }

    public bool TryGetDaysLeftBeforeUpdateRequired(out int daysLeft)
    {
        // Stays 0 when the app is outdated and no required date is given, which means the update
        // is required now.
        daysLeft = 0;
        if (_versionFile == null && !TryDownloadVersionFile())
        {
            return false;
        }

        try
        {
            var latestVersion = Version.Parse(_versionFile.Value<string>("latestVersion"));
            // A missing or malformed version string throws. The exception is caught below, and the
            // method returns false.
            if (Version.Parse(Application.version) >= latestVersion)
            {
                daysLeft = -1;
                return true;
            }

            var requiredDate = _versionFile.Value<string>("updateRequiredDate");
            if (!string.IsNullOrEmpty(requiredDate))
            {
                var date = DateTime.ParseExact(requiredDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // Rounded up and floored at 0. For example, a date 2.3 days ahead gives 3, and a
                // past date gives 0.
                daysLeft = Math.Max(0, (int)Math.Ceiling((date - DateTime.UtcNow).TotalDays));
            }
            return true;
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
        {
            Logger.LogError("Invalid version file : " + e.Message + "\n" + _versionFile);
            return false;
        }
    }

    public string GetUpdateUrl(RuntimePlatform platform)
    {
        if (_versionFile == null && !TryDownloadVersionFile())
        {
            return null;
        }
        // Null when the file has no downloadUrls or no entry under the platform's enum name.
        return _versionFile["downloadUrls"]?[platform.ToString()]?.ToString();
    }

    private bool TryDownloadVersionFile()
    {
        var config = Resources.Load<TextAsset>(CONFIG_PATH);
        if (config == null)
        {
            Logger.LogError("Cannot load " + CONFIG_PATH + " from resources!");
            return false;
        }

        string url = null;
        try
        {
            url = JObject.Parse(config.text).Value<string>("versionFileUrl");
            Logger.Log("Requesting version file " + url + "\n", Logger.DebugMask.REQUEST);
            // Send is synchronous, so the calling thread waits up to the timeout.
            using var response = _httpClient.Send(new HttpRequestMessage(HttpMethod.Get, url));
            // A non-success status throws and ends in the catch below, leaving _versionFile unset.
            response.EnsureSuccessStatusCode();
            using var reader = new StreamReader(response.Content.ReadAsStream());
            _versionFile = JObject.Parse(reader.ReadToEnd());
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError("Could not get the version file " + url + " : " + e.Message);
            return false;
        }
    }
}
