/*
 * Renders the images of a guideline document in one of two modes. Preview mode adds a single shot
 * that copies the main camera's authoring viewpoint. Fixture mode builds one shot for each
 * furniture root node that has children. For each such shot it hides every other branch, resets
 * the node's rotation and up axis for the time of the capture, and frames the node in perspective
 * or orthographic view on a transparent background. After the capture, OnScreenshotDone restores
 * the node and trims the image in place with the external magick command, then lets the base class
 * move on to the next shot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using ScreenshoterJobModel;
using LORREDOR.Displayer.Scene.FurnitureLocator;
using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.Screenshoter.Job
{
    public sealed class GuidelineDocumentJob : ScreenshoterJob
    {
	    /// <summary>
	    /// The constructor appends one shot per image to this item's CamSettings before Initialize
	    /// reads the item's camera settings.
	    /// </summary>
	    private readonly GuidelineDocumentSettings.Item _settingsItem;
        /// <summary>
        /// The node, rotation and up-axis mapping are taken in PrepareShoot and put back in
        /// OnScreenshotDone, so each fixture ends each shot in the pose it started in.
        /// </summary>
        private Node _nodeToShoot;
        private Quaternion _originalRotation;
        private UpAxisMapping _upAxisMapping;
        private readonly JobUISettings _jobUISettings = JobUISettings.Default;

        public GuidelineDocumentJob(GuidelineDocumentSettings settings, Action<bool, string> onDoneCallback)
        {
	        // Without a callback, no failure could be reported, so the job logs the problem and
	        // never starts rendering.
	        if (onDoneCallback == null)
	        {
		        UnityEngine.Debug.LogError("onDoneCallback is null");
		        return;
	        }
	        
            if (settings == null)
            {
                onDoneCallback(false, "GuidelineDocumentSettings are undefined\n");
                return;
            }

            _settingsItem = (GuidelineDocumentSettings.Item)settings.CurrentItem;
            // The preview shot's NodeId of -1 is never read, because PrepareShoot takes the
            // preview branch before it looks up any node.
            if (_settingsItem.Type == GuidelineDocumentSettings.GuidelineDocumentItemType.Preview)
            {
                _settingsItem.CamSettings.Add(new GuidelineDocumentSettings.ShootSettings
                {
                    NodeId = -1,
                    FileName = Path.DirectorySeparatorChar + "screenshots" + Path.DirectorySeparatorChar +
                               "guidelinePreview.png"
                });

                _jobUISettings.ShowNotes = JobUISettings.Default.ShowNotes;
            }
            else
            {
                var furnitures = Furniture.GetFurnitures(SceneManager.GetInstance().GetRootNode());

                foreach (var furniture in furnitures)
                {
                    // Furniture whose root node has no children gets no shot.
                    if (furniture.RootNode.AllChildren.Count == 0)
                    {
                        continue;
                    }

                    var shootSettings = new GuidelineDocumentSettings.ShootSettings
                    {
                        NodeId = furniture.RootNode.m_id
                    };

                    // For a bay or G2d root with id 42 the file is screenshots/42-bayView.png; any
                    // other root gets screenshots/fixture_42.png.
                    if (furniture.RootNode is G2dItem or BayItem)
                    {
                        shootSettings.FileName = Path.DirectorySeparatorChar + "screenshots" +
                                                 Path.DirectorySeparatorChar +
                                                 shootSettings.NodeId + "-bayView.png";
                    }
                    else
                    {
                        shootSettings.FileName = Path.DirectorySeparatorChar + "screenshots" +
                                                 Path.DirectorySeparatorChar + "fixture_" + shootSettings.NodeId +
                                                 ".png";
                    }

                    _settingsItem.CamSettings.Add(shootSettings);
                }

                // With nothing to shoot, Initialize is still called so that the callback is
                // stored. OnScreenshotDone(true) then moves the index past the empty list and
                // reports success. AreCamSettingsValid accepts an empty fixture list so that
                // Initialize does not fail first.
                if (_settingsItem.CamSettings.Count == 0)
                {
                    UnityEngine.Debug.Log("No fixtures found to shoot, screenshot done");
                    Initialize(settings, onDoneCallback);
                    OnScreenshotDone(everythingOK: true);
                    return;
                }

                Logger.Log("Found fixtures " + _settingsItem.CamSettings.Count);
                // Notes are hidden for fixture shots, while preview keeps the default setting.
                _jobUISettings.ShowNotes = false;

                SceneManager.GetInstance().IsFloorVisible = false;
            }

            // Any Initialize failure has already been sent through the callback, so only success
            // goes on to rendering.
            if (Initialize(settings, onDoneCallback))
            {
                SetupRender();
            }
        }

        /// <summary>
        /// Fixture mode counts as valid even with no shots, so the empty-fixture path above can end
        /// as a success; preview needs at least one entry.
        /// </summary>
        protected override bool AreCamSettingsValid()
        {
	        return _settingsItem.Type == GuidelineDocumentSettings.GuidelineDocumentItemType.Fixtures ||
	               _settingsItem.CamSettings.Count > 0;
        }
        
        protected override bool SetupNormalRender()
        {
            if (!ValidateImageSize())
            {
                return false;
            }
            
            // These UI toggles are applied once, before the first shot, and stay in effect for
            // every shot of the job.
            GraphicsManager.GetInstance().ShowBackground = _jobUISettings.ShowBackground;
            HUDNoteV2Manager.Instance.ShowNotes = _jobUISettings.ShowNotes;
            HUDRuler.ShowRulers = _jobUISettings.ShowRulers;
            GraphicsManager.GetInstance().ShowGrid = _jobUISettings.ShowGrid;

            return true;
        }

        protected override bool PrepareShoot()
        {
	        if (_settingsItem.Type == GuidelineDocumentSettings.GuidelineDocumentItemType.Preview)
	        {
		        return SetupMainCamera();
	        }
	        
            // The node id of the current shot picks which branch stays visible.
            int nodeIdToShoot = (m_iCamSettings[m_currentRenderIndex] as GuidelineDocumentSettings.ShootSettings).NodeId;
            // Starting with parentIsVisible false hides everything outside the chosen node's
            // subtree.
            DeactivateRecursively(SceneManager.GetInstance().GetRootNode(), nodeIdToShoot, false);

            m_cameraController.Camera.backgroundColor = new Color(1f, 1f, 1f, 0f);
            
            _nodeToShoot = SceneManager.GetInstance().GetNode(nodeIdToShoot);
            // The rotation and up-axis mapping are saved before they are overwritten, so
            // OnScreenshotDone can restore them.
            _originalRotation = _nodeToShoot.transform.rotation;
            _upAxisMapping = (_nodeToShoot as Item).Model.UpAxisMapping;
            // With identity rotation and the Up mapping, the fixture is shot in the same pose
            // whatever its placement in the scene.
            _nodeToShoot.transform.rotation = Quaternion.identity;
            (_nodeToShoot as Item).SetUpAxis(UpAxisMapping.Up, true, true);
            bool isPreparationSuccess;
            if (_settingsItem.Orientation == GuidelineDocumentSettings.Item.ViewOrientation.Perspective)
            {
                isPreparationSuccess = PreparePerspectiveShoot(_nodeToShoot);
            }
            else
            {
                // The item's orientation is mapped to the camera orientation by enum name;
                // Enum.Parse throws ArgumentException if CameraController.ViewOrientation has no
                // member of that name.
                isPreparationSuccess = PrepareOrthoShoot(Enum.Parse<CameraController.ViewOrientation>(_settingsItem.Orientation.ToString()), _nodeToShoot);
            }

            return isPreparationSuccess;
        }
        
        protected override void OnScreenshotDone(bool everythingOK, string error = null)
        {
            // _nodeToShoot stays null in preview mode, so preview shots are neither restored nor
            // trimmed.
            if (_nodeToShoot != null)
            {
                _nodeToShoot.transform.rotation = _originalRotation;
                (_nodeToShoot as Item).SetUpAxis(_upAxisMapping, true, true);
                // It is cleared before trimming, so a trim failure cannot cause the same node to
                // be restored again.
                _nodeToShoot = null;

                try
                {
                    TrimImageFile(m_imagesPath[m_currentRenderIndex]);
                }
                catch (Exception e)
                {
                    // The trim message is added to any existing error, and a failed trim marks the
                    // whole shot as failed, which makes the base class end the job.
                    if (string.IsNullOrEmpty(error))
                    {
                        error = "Failed to trim screenshot " + m_imagesPath[m_currentRenderIndex] + "\n" + e;
                    }
                    else
                    {
                        error = error + "\nFailed to trim screenshot " + m_imagesPath[m_currentRenderIndex] + "\n" + e;
                    }

                    everythingOK = false;
                }
            }

            base.OnScreenshotDone(everythingOK, error);
        }

        /// <summary>
        /// Runs magick with the same quoted path as input and output, for example "a.png" -trim
        /// -background transparent "a.png", so the file is overwritten with its transparent border
        /// cut away. It blocks until the process exits. A nonzero exit code throws, as does
        /// Process.Start when magick cannot be launched, and OnScreenshotDone turns either into a
        /// failed shot.
        /// </summary>
        private void TrimImageFile(string imageFullPath)
        {
            var sb = new StringBuilder("\"" + imageFullPath + "\"");
            sb.Append(" -trim -background transparent ");
            sb.Append("\"" + imageFullPath + "\"");

            var startInfo = new ProcessStartInfo("magick", sb.ToString())
            {
                CreateNoWindow = true,
                UseShellExecute = false
            };
            using var process = new Process { StartInfo = startInfo };
            process.Start();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new Exception("magick exited with code " + process.ExitCode);
            }
        }

        protected override void Shoot()
        {
            // Alpha is always kept, because fixture shots use a transparent background that the
            // trim step relies on.
            m_cameraController.TakeScreenshot(ImageWidth, ImageHeight, m_imagesPath[m_currentRenderIndex], true, OnScreenshotDone);
        }
        
        /// <summary>
        /// Makes the node with idToKeep and all of its descendants visible and hides every other
        /// node. Nodes with id -1 keep their own visibility but still pass the flag to their
        /// children. For example, with root(-1), then A(5), then B(7), and keeping 5: A and B are
        /// shown, and A's siblings are hidden.
        /// </summary>
        private void DeactivateRecursively(Node node, int idToKeep, bool parentIsVisible)
        {
            if (node.m_id != -1)
            {
                if (node.m_id == idToKeep)
                {
                    node.IsVisible = true;
                    parentIsVisible = true;
                }
                else if (parentIsVisible)
                {
                    node.IsVisible = true;
                }
                else
                {
                    node.IsVisible = false;
                }
            }
            
            foreach (var child in node.AllChildrenCopy)
            {
                DeactivateRecursively(child, idToKeep, parentIsVisible);
            }
        }
        
        /// <summary>
        /// The perspective view uses the fixed tilt and a 60-degree horizontal field of view, then
        /// AutoFit frames only the given node.
        /// </summary>
        private bool PreparePerspectiveShoot(Node nodeToShoot)
        {
            m_cameraController.Camera.orthographic = false;
            m_cameraController.transform.rotation = Quaternion.Euler(28, 25, 0);
            m_cameraController.Camera.aspect = ImageWidth / (ImageHeight * 1f);
            m_cameraController.HorizontalFov = 60;
            m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false, 
                CameraController.FocusFitScheme.AutoFit, new List<Node>(){ nodeToShoot });

            return true;
        }

        private bool PrepareOrthoShoot(CameraController.ViewOrientation orientation, Node nodeToShoot)
        {
            m_cameraController.Camera.orthographic = true;
            m_cameraController.Camera.aspect = ImageWidth / (ImageHeight * 1f);
            m_cameraController.FocusOnScene(orientation, false, CameraController.FocusFitScheme.AutoFit,
                new List<Node>() { nodeToShoot });

            // orthographicSize is half the visible height, so this value is half a pixel in world
            // units. With size 5 and height 1000 it is 0.005, and adding 2 of them gives 5.01:
            // about one pixel of margin above and below, which keeps the fixture's outline off the
            // image edge.
            float unitsPerPixel = m_cameraController.Camera.orthographicSize / ImageHeight;
            int padding = 2;

            m_cameraController.Camera.orthographicSize += (padding * unitsPerPixel);

            UIMainController.SetScreenSize(ImageWidth, ImageHeight);

            Logger.Log("Image width : " + ImageWidth + "  height : " + ImageHeight + "  at : " + m_imagesPath[m_currentRenderIndex] +
                "\n");

            return true;
        }
        
        /// <summary>
        /// Preview copies the position, rotation, horizontal field of view and near clip plane of
        /// the main camera's source authoring camera, in perspective.
        /// </summary>
        private bool SetupMainCamera()
        {
	        var mainCamera = CameraController.Main.SourceAuthoringCamera;
	        m_cameraController.Camera.orthographic = false;
	        m_cameraController.transform.position = mainCamera.Translate;
	        m_cameraController.transform.rotation = Quaternion.Euler(mainCamera.Rotate);
	        m_cameraController.HorizontalFov = mainCamera.HFov;
	        m_cameraController.Camera.nearClipPlane = mainCamera.NearClipPlane;
	        m_cameraController.Camera.aspect = ImageWidth / (ImageHeight * 1f);
	        UIMainController.SetScreenSize(ImageWidth, ImageHeight);
	        
	        return true;
        }
    }
}
