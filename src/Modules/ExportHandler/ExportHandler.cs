/*
 * Runs one export for a guideline and reports the outcome through a single callback. For PNG it
 * POSTs the serialized model as JSON, reads a job id from the reply, then polls that job's status
 * URL at most once every five seconds until the job succeeds or fails, yielding a file URL. For
 * EXCEL it GETs the spreadsheet directly with a two-hour timeout and returns its bytes and file
 * name. Other types fail at once. CreateExport must come first because it stores the callback;
 * CancelExport sets a flag that stops later pings and suppresses the callback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

/// <summary>
/// Holds state for one export: a second CreateExport call replaces the stored callback and, for
/// PNG, the ping URL.
/// </summary>
public class ExportHandler : IExportHandler
{
    private readonly ExportType _type;
    private readonly string _guidelineId;
    private readonly string _apiUrl;
    private readonly INetwork _network;
    private readonly IHttpHeadersFactory _httpHeadersFactory;
    private readonly ISerializer _serializer;

    /// <summary>
    /// Unity real time, in seconds, at which the latest ping was sent; used to space polls.
    /// </summary>
    private float _pingStartTime;
    /// <summary>
    /// Minimum seconds between the starts of two consecutive pings.
    /// </summary>
    private const int _pingTimer = 5;
    /// <summary>
    /// Never cleared once set, so a cancelled handler sends no more pings and never calls back.
    /// </summary>
    private bool _isCancelled;
    private Action<bool, string, string, byte[], ExportType> _onExportDone;
    /// <summary>
    /// Built from the job id in the creation reply; empty until that reply parses.
    /// </summary>
    private string _pingUrl;

    /// <summary>
    /// Zenject passes guidelineId and type as runtime arguments and the services from the
    /// container; the id is rejected when empty because every URL contains it.
    /// </summary>
    [Inject, UsedImplicitly]
    private ExportHandler(
        string guidelineId,
        ExportType type,
        INetwork network,
        API api,
        IHttpHeadersFactory headersFactory,
        ISerializer serializer)
    {
        if (string.IsNullOrEmpty(guidelineId))
        {
            throw new ArgumentNullException(nameof(guidelineId));
        }

        _guidelineId = guidelineId;
        _type = type;
        _network = network;
        _apiUrl = api.Url;
        _httpHeadersFactory = headersFactory;
        _serializer = serializer;
    }

    public void CreateExport(IExportModel exportModel, Action<bool, string, string, byte[], ExportType> onExportDone)
    {
        _onExportDone = onExportDone ?? throw new ArgumentNullException(nameof(onExportDone));

        // Catches only synchronous failures such as Serialize throwing; failures in network
        // replies are handled in the response methods.
        try
        {
            CreateExportInternal(exportModel);
        }
        catch (Exception e)
        {
            Logger.LogError("Could not serialize export model for " + _type + '\n' + e);
            InvokeCallback(false, null, null, null);
        }
    }

    public void CancelExport()
    {
        _isCancelled = true;
    }

    private void CreateExportInternal(IExportModel exportModel)
    {
        switch (_type)
        {
            case ExportType.PNG:
                string payload = exportModel.Serialize();
                SendPNGExportRequest(payload);
                break;
            case ExportType.EXCEL:
                // 2 * 60 * 60 * 1000 = 7,200,000 ms, since this single request waits for the
                // finished file instead of polling.
                long timeoutMs = 2 * 60 * 60 * 1000; // 2 hours
                SendExcelExportRequest(timeoutMs);
                break;
            default:
                // Unsupported types report failure immediately without sending any request.
                InvokeCallback(false, null, null, null);
                break;
        }
    }

    private void SendPNGExportRequest(string payload, long timeoutMs = -1)
    {
        Logger.Log(_type + ": Sending export request = " + payload);

        // Creation endpoint; the ping URL is this same path plus "/" and the job id.
        string url = _apiUrl + "/privates/guidelines/" + _guidelineId + "/export3dViews";
        byte[] payloadBytes = Encoding.UTF8.GetBytes(payload);

        var httpHeaders = _httpHeadersFactory.Create(new Dictionary<string, List<string>>()
        {
            {"Content-Type", new List<string>() {"application/json"}},
        });

        // The reply goes to OnExportCreationResponse, which starts polling on success.
        _network.SendRequestAsync(url, OnExportCreationResponse, Priority.HIGH,
            MethodType.POST, payloadBytes, timeoutMs, httpHeaders);
    }

    private void SendExcelExportRequest(long timeoutMs = -1)
    {
        string url = _apiUrl + "/privates/guidelines/" + _guidelineId + "/export";

        var httpHeaders = _httpHeadersFactory.Create(new Dictionary<string, List<string>>()
        {
            {"Accept", new List<string>() {"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"}},
        });

        _network.SendRequestAsync(url, OnExportExcelFinishResponse, Priority.HIGH,
            MethodType.GET, null, timeoutMs, httpHeaders);
    }

    private void OnExportCreationResponse(IHttpResponse response)
    {
        string responseText = response.Text;
        Logger.Log("Export creation response text : " + responseText);

        // Only the body is examined: if it deserializes, _pingUrl is set and the first ping goes
        // out immediately.
        if (!CheckExportCreationResponse(responseText))
        {
            InvokeCallback(false, null, null, null);
            return;
        }

        Ping();
    }

    private void OnExportExcelFinishResponse(IHttpResponse response)
    {
        bool success = false;
        string url = null;
        byte[] data = null;

        // If the request did not finish, success stays false and both file name and data stay
        // null.
        if (response.StatusDone)
        {
            success = TryGetExcelDataAndFilename(response, out data, out url);
        }

        // The URL slot is null for Excel; the local named url holds the file name, which fills the
        // filename slot.
        InvokeCallback(success, null, url, data);
    }

    private bool CheckExportCreationResponse(string responseText)
    {
        try
        {
            var exportCreationResponse = _serializer.Deserialize<ExportCreationResponse>(responseText);
            _pingUrl = _apiUrl + "/privates/guidelines/" + _guidelineId + "/export3dViews/" +
                       exportCreationResponse.JobId;
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError("Could not deserialize export response " + e);
        }

        return false;
    }

    private bool TryGetExcelDataAndFilename(IHttpResponse response, out byte[] data, out string fileName)
    {
        fileName = null;
        // On a later file-name failure these bytes are still returned, so the callback can get
        // data with success false.
        data = response.Bytes;
        if (data == null)
        {
            Logger.LogError("The byte array returned by the API was null.");
            return false;
        }

        try
        {
            fileName = response.GetContentFileName();
        }
        catch (Exception e)
        {
            Logger.LogError("Could not get excel filename from response " + e.Message);
            return false;
        }

        return true;
    }

    private void OnPingAnswered(IHttpResponse response)
    {
        var responseText = response.Text;
        Logger.Log("Ping reponse text : " + responseText);
        if (ShouldStopPing(responseText, out bool success, out string url))
        {
            InvokeCallback(success, url);
            return;
        }

        // Not finished yet: if a ping sent at 10.0 s is answered at 12.5 s, the next one waits 5 −
        // 2.5 = 2.5 s; an answer slower than 5 s triggers the next ping right away.
        WaitForNextPing(Time.realtimeSinceStartup);
    }

    private async Task WaitForNextPing(float realtimeSinceStartup)
    {
        float timeToWait = _pingTimer - (realtimeSinceStartup - _pingStartTime);
        if (timeToWait > 0)
        {
            await Task.Delay((int) (timeToWait * 1000));
        }

        Ping();
    }

    private void Ping()
    {
        // Checked before every ping, so cancelling stops polling at the next scheduled ping.
        if (_isCancelled)
        {
            return;
        }

        _pingStartTime = Time.realtimeSinceStartup;
        SendPingRequest(OnPingAnswered);
    }

    /// <summary>
    /// Returns true to end polling for SUCCESSFUL, FAILED or an unparseable reply; PENDING and
    /// PROCESSING return false; success also requires a non-empty file URL.
    /// </summary>
    private bool ShouldStopPing(string responseText, out bool success, out string fileUrl)
    {
        fileUrl = null;
        success = false;
        try
        {
            var response = _serializer.Deserialize<PingResponse>(responseText);
            switch (response.Status)
            {
                case PingResponse.JobStatus.SUCCESSFUL:
                    fileUrl = response.FileUrl;
                    success = !string.IsNullOrEmpty(fileUrl);
                    return true;
                case PingResponse.JobStatus.FAILED:
                    return true;
            }
        }
        catch (Exception e)
        {
            Logger.LogError("Could not deserialize ping response " + e);
            // A reply that cannot be parsed ends polling with failure.
            return true;
        }

        return false;
    }

    #region Network

    private void SendPingRequest(Action<IHttpResponse> onPingAnswered)
    {
        // Sent at low priority with no body or custom headers.
        _network.SendRequestAsync(_pingUrl, onPingAnswered, Priority.LOW, MethodType.GET);
    }

    private void InvokeCallback(bool success, string url, string filename = null, byte[] data = null)
    {
        if (_isCancelled)
        {
            return;
        }

        // The export type is passed along so one callback shared by several handlers can tell them
        // apart.
        _onExportDone(success, url, filename, data, _type);
    }

    #endregion

    #region JSON responses

    /// <summary>
    /// Creation reply; only jobId is read, into the ping URL.
    /// </summary>
    public class ExportCreationResponse
    {
        [JsonProperty("jobId")] public string JobId { get; private set; }
    }

    /// <summary>
    /// Status reply; Newtonsoft fills the private setters because of JsonProperty.
    /// </summary>
    public class PingResponse
    {
        [JsonProperty("status")] public JobStatus Status { get; private set; }
        [JsonProperty("fileURL")] public string FileUrl { get; private set; }

        public enum JobStatus
        {
            PENDING,
            PROCESSING,
            SUCCESSFUL,
            FAILED,
        }
    }

    #endregion
}
