/*
 * Setters that configure a PNG export before Serialize: the camera choice, UI flags, main camera
 * and camera-ID batches.
 */
using System.Collections.Generic;

public interface IPNGExportModel : IExportModel
{
    void SetUseMainAuthoringCamera(bool useMainCamera);

    void SetUseUserAuthoringCameras(bool useUserCameras);

    void SetUISettings(ExportUISettings exportUISettings);

    void SetExportCamera(IExportCamera exportCamera);

    void SetCameraIdsBatches(List<List<string>> cameraIdBatches);
}
