/*
 * Takes one composite thumbnail per camera setting, using the base job's cycle of SetupRender,
 * then PrepareShoot and Shoot for each shot. The constructor starts rendering only when Initialize
 * succeeds. In the normal context every shot uses an opaque white background and a fixed tilted
 * view of the whole scene. In the Telreno context it uses an orthographic, unrotated view on a
 * transparent background, framed so the scene sits along the bottom of the image.
 */
using System;
using System.Collections.Generic;
using ScreenshoterJobModel;
using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.Screenshoter.Job
{
	public class CompositeThumbnailsScreenshoterJob : ScreenshoterJob
	{
		private List<ThumbnailSettings.ShootProperties> m_shoots;
		private bool m_preserveAlpha;

		public CompositeThumbnailsScreenshoterJob(IJobSettings settings, Action<bool, string> onDoneCallback)
		{
			// When Initialize fails it has already sent the failure through the done callback, so
			// the constructor only stops here.
			if (!Initialize(settings, onDoneCallback))
			{
				return;
			}
			// The explicit cast throws InvalidCastException if any camera setting is not a
			// ShootProperties.
			m_shoots = m_iCamSettings.ConvertAll(o => (ThumbnailSettings.ShootProperties)o);
			SetupRender();
		}

		protected override bool SetupNormalRender()
		{
			if (!ValidateImageSize())
			{
				return false;
			}

			// The floor and grid are hidden once for the whole job, before any shot is prepared.
			SceneManager.GetInstance().IsFloorVisible = false;
			GraphicsManager.GetInstance().ShowGrid = false;
			// Multiplying by 1f forces float division, so 1920x1080 gives about 1.78 rather than
			// the integer 1.
			m_cameraController.Camera.aspect = ImageWidth / (ImageHeight * 1f);
			UIMainController.SetScreenSize(ImageWidth, ImageHeight);
			
			return true;
		}


		protected override bool PrepareShoot()
		{
			if (ScreenshoterManager.GetInstance().IsTelrenoContext)
			{
				PrepareTelrenoModule();
			}
			else
			{
				m_cameraController.Camera.backgroundColor = new Color(1f, 1f, 1f, 1f);
				// The camera pitch and yaw are fixed first, so FocusOnScene only has to frame the
				// scene from that direction.
				m_cameraController.transform.rotation = Quaternion.Euler(28, 25, 0);
				m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false);
			}

			return true;
		}

		protected override void Shoot()
		{
			m_cameraController.TakeScreenshot(ImageWidth, ImageHeight, m_imagesPath[m_currentRenderIndex], m_preserveAlpha, OnScreenshotDone);
		}

		private void PrepareTelrenoModule()
		{
			Logger.Log("### SHOOT TELRENO COMPOSITE ### \n");
			// This stays set for the rest of the job, so the zero-alpha background set below is
			// kept in the file that Shoot writes.
			m_preserveAlpha = true;
			
			m_cameraController.transform.rotation = Quaternion.Euler(0, 0, 0);
			m_cameraController.Camera.backgroundColor = new Color(1f, 1f, 1f, 0f);
			m_cameraController.Camera.orthographic = true;
			var sceneChildren = SceneManager.GetInstance().GetRootNode().Children;
			if (sceneChildren is { Count: > 0 })
			{
				var meshCollection = sceneChildren[0];
				// Only the node objects of the first root child get Render(false); other root
				// children are left as they are.
				for(int i=0; i < meshCollection.NodeObjects.Count; i++)
				{
					meshCollection.NodeObjects[i].Render(false);
				}
			}

			float imageAspect = ImageWidth / (ImageHeight * 1f);
			m_cameraController.Camera.aspect = imageAspect;
			// This first focus updates SceneOrthoSize, which the aspect comparison below reads.
			m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false);

			Vector2 sceneOrthoSize = m_cameraController.SceneOrthoSize;
			float sceneAspect = (sceneOrthoSize.x / sceneOrthoSize.y);

			Logger.Log("Scene ortho size x : " + sceneOrthoSize.x + "  y : " + sceneOrthoSize.y + "  scene aspect : " +
			           sceneAspect + "\n");

			// If the scene is narrower than the image (for example 1.0 against 1.5), its height is
			// the limit, so it is fitted vertically; otherwise it is fitted horizontally, in both
			// cases anchored to the bottom.
			if (sceneAspect < imageAspect)
			{
				Logger.Log("Focus scene fit vertically\n");
				m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false,
					CameraController.FocusFitScheme.FitVerticallyBottom);
			}
			else
			{
				Logger.Log("Focus scene fit horizontally\n");
				m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false,
					CameraController.FocusFitScheme.FitHorizontallyBottom);
			}

			Logger.Log("Image width : " + ImageWidth + "  height : " + ImageHeight + "  at : " +
			           m_imagesPath[m_currentRenderIndex] +
			           "\n");
		}
	}
}
