/*
 * Deserializes the camera list at the reader's position. The camera whose Uid is AuthoringCameraId
 * becomes the authoring view, and the others become animation waypoints of a guideline camera
 * controller.
 */
using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;
using UnityEngine;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    public class CamerasReader : ISceneReaderComponent
    {
        public const string AuthoringCameraId = "Camera_Authoring_View";

        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                var cameras = new XmlSerializer(typeof(SourceCameras)).Deserialize(sceneDocument.Reader) as SourceCameras;
                GuidelineCameraController guidelineCC = CameraController.Main as GuidelineCameraController;
                if (CameraController.Main != null)
                {
                    // Set on any main camera controller, even one that is not a guideline
                    // controller; it is null when the list is missing or has no authoring camera.
                    CameraController.Main.SourceAuthoringCamera = cameras?.List.Find(c => c.Uid == AuthoringCameraId);
                }
                // Without a list or a guideline controller, only the authoring camera is set and
                // the read still succeeds.
                if (cameras == null || guidelineCC == null)
                {
                    return true;
                }

                foreach (SourceCamera sourceCamera in cameras.List)
                {
                    if (sourceCamera.Uid == AuthoringCameraId)
                    {
                        // The authoring camera places the controller directly: position, Euler
                        // rotation, horizontal field of view and near clip plane.
                        guidelineCC.transform.position = sourceCamera.Translate;
                        guidelineCC.transform.rotation = Quaternion.Euler(sourceCamera.Rotate);
                        guidelineCC.HorizontalFov = sourceCamera.HFov;
                        guidelineCC.Camera.nearClipPlane = sourceCamera.NearClipPlane;
                    }
                    else
                    {
                        // Each other camera is appended at the current waypoint count, so the
                        // waypoints keep the document's order.
                        guidelineCC.AddAnimWayPoint(sourceCamera.Name, sourceCamera.Translate, Quaternion.Euler(sourceCamera.Rotate), sourceCamera.HFov, sourceCamera.NearClipPlane, guidelineCC.GetAnimWaypoints().Count);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and turned into a false result.
                Logger.LogError("Error in CamerasReader :\n" + e);
                return false;
            }

            return true;
        }
    }
}
