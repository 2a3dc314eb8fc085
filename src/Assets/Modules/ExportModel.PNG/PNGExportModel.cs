/*
 * Collects screenshot settings through the setters and passes itself to the injected serializer,
 * with the JsonProperty names giving the keys screenshotSettings and uiSettings. The settings
 * object exists from construction, so the setters may be called in any order. At least one of the
 * two camera flags must be true before Serialize is called, or it throws. The camera set by
 * SetExportCamera is written only while UseMainCamera is true.
 */
using Newtonsoft.Json;

public class PNGExportModel : IPNGExportModel, IExportModel
{
    private class ScreenshotSettings
    {
        [JsonProperty("useClientCameras")] public bool UseClientCameras { get; set; }
        [JsonProperty("useMainCamera")] public bool UseMainCamera { get; set; }
        [JsonProperty("mainCamera")] public IExportCamera MainCamera { get; set; }

        // Skips mainCamera during serialization when no main camera is selected.
        public bool ShouldSerializeMainCamera() => MainCamera != null && UseMainCamera;
    }

    [JsonProperty("screenshotSettings")] private ScreenshotSettings _screenshotSettings = new ScreenshotSettings();

    [JsonProperty("uiSettings")] private ExportUISettings _exportUISettings;
    private readonly ISerializer _serializer;

    public PNGExportModel(ISerializer serializer)
    {
        _serializer = serializer;
    }

    public string Serialize()
    {
        // Runs before anything is serialized. If UseMainCamera is true but no camera was set, the
        // check still passes and the output has no mainCamera key.
        if (!(_screenshotSettings.UseClientCameras || _screenshotSettings.UseMainCamera))
        {
            throw new System.Exception("No camera selected to take a screenshot from.");
        }
        
        return _serializer.Serialize(this);
    }

    public void SetUISettings(ExportUISettings exportUISettings)
    {
        _exportUISettings = exportUISettings;
    }

    public void SetExportCamera(IExportCamera exportCamera)
    {
        _screenshotSettings.MainCamera = exportCamera;
    }

    public void SetCameraIdsBatches(System.Collections.Generic.List<System.Collections.Generic.List<string>> cameraIdBatches)
    {
        // Ignored for PNG.
    }

    public void SetUseMainAuthoringCamera(bool useMainCamera)
    {
        _screenshotSettings.UseMainCamera = useMainCamera;
    }

    public void SetUseUserAuthoringCameras(bool useUserCameras)
    {
        _screenshotSettings.UseClientCameras = useUserCameras;
    }
}
