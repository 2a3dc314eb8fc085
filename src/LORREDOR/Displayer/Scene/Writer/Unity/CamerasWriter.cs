/*
 * Writes a SourceCameras element: first the authoring camera taken from the main camera
 * controller, then one camera per animation waypoint. Returns false if serialization throws.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class CamerasWriter : ISceneWriterComponent
    {
        public bool Write(XmlWriter writer , DataSerializer dataSerializer = null)
        {
            GuidelineCameraController guidelineCC = CameraController.Main as GuidelineCameraController;

            SourceCameras sourceCameras = new SourceCameras();

            // Authoring Camera
            sourceCameras.List.Add(new SourceCamera("Camera_Authoring_View", "Camera_Authoring_View", guidelineCC.HorizontalFov, guidelineCC.Camera.nearClipPlane, guidelineCC.transform.position, guidelineCC.transform.rotation.eulerAngles));

            // Animation Cameras
            List<CameraWayPoint> waypoints = guidelineCC.GetAnimWaypoints();
            if (waypoints != null && waypoints.Count > 0)
            {
                for (int i = 0; i < waypoints.Count; i++) // add waypoint camera
                {
                    var wp = waypoints[i];
                    // Waypoint entries take their list index as text for the first identifier and
                    // the waypoint name for the second, so their order follows GetAnimWaypoints.
                    sourceCameras.List.Add(new SourceCamera(i.ToString(), wp.name, wp.fov, wp.nearClipPlane, wp.position, wp.rotation.eulerAngles));
                }
            }

            // Only serialization is guarded; errors while collecting the cameras above reach the
            // caller.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SourceCameras));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(writer, sourceCameras, ns);
            }
            catch (Exception e)
            {
                Logger.LogError("Error in " + nameof(CamerasWriter) + " :\n" + e);
                return false;
            }
            return true;
        }
    }
}
