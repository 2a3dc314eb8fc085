/*
 * Base class that runs a screenshot job as a series of shots, one per camera setting. A subclass
 * constructor calls Initialize, which reads image size, PPI and camera settings from the current
 * item, checks them, builds unique cleaned output paths and creates their directories. It then
 * calls SetupRender, which runs SetupNormalRender once, then PrepareShoot and Shoot for the first
 * shot. The shown subclasses pass OnScreenshotDone as the screenshot callback; it advances
 * m_currentRenderIndex and repeats PrepareShoot and Shoot until every shot is taken. Any failure
 * is sent through the done callback and ends the job.
 */
using ScreenshoterJobModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace LORREDOR.Screenshoter
{
	public abstract class ScreenshoterJob
	{
		/// <summary>
		/// ValidateImageSize rejects widths or heights above this limit, as well as values of zero
		/// or less.
		/// </summary>
		private const int MAX_IMG_SIZE = 8192;
		/// <summary>
		/// This list runs in parallel with m_iCamSettings, and both are indexed by
		/// m_currentRenderIndex.
		/// </summary>
		protected List<string> m_imagesPath;
		protected int m_currentRenderIndex;
		protected List<ICamSettings> m_iCamSettings;
		protected ScreenshoterCameraController m_cameraController;

		public Action<bool, string> _onDoneCallback;

		protected int ImageWidth { get; private set; }
		protected int ImageHeight { get; private set; }
		protected float ImagePPM { get; private set; }

		public ScreenshoterJob()
		{
			// The main camera must be a ScreenshoterCameraController, and every new job resets its
			// scene ortho size.
			m_cameraController = CameraController.Main as ScreenshoterCameraController;
			m_cameraController.ResetSceneOrthoSize();
		}

		protected bool Initialize(IJobSettings settings, Action<bool, string> onDoneCallback)
		{
			IItemModel item = settings.CurrentItem;
			UpdateWithDefaultTimeout();
			_onDoneCallback = onDoneCallback;
			m_iCamSettings = item.CamSettings;
			InitImageSize(item);
			InitImagePpi(item);

			// The list is checked for null or empty first, because HasValidFilenamePath reads
			// every entry.
			if (!AreCamSettingsValid())
			{
				OnScreenshotDone(false, "Camera settings parameter is empty\n");
				return false;
			}
			else if (!HasValidFilenamePath())
			{
				OnScreenshotDone(false, "An empty/null filename have been found\n");
				return false;
			}

			InitImagesPaths();

			try
			{
				// Failing to create a directory is logged and reported through OnScreenshotDone
				// with a failure.
				CreateOutputPaths();
			}
			catch (Exception e)
			{
				Logger.LogError(e.StackTrace);
				OnScreenshotDone(false, $"{nameof(ScreenshoterJob)}.{nameof(Initialize)}(): error while creating output path: {e.Message}");
			}
			m_currentRenderIndex = 0;
			return true;
		}

		protected void SetupRender()
		{
			// An empty list is rejected here too, because subclasses call SetupRender directly
			// after their own setup.
			if(m_iCamSettings.Count == 0)
			{
				const string errorMessage = "Camera settings are not set\n";
				OnScreenshotDone(false, errorMessage);
				return;
			}

			if(SetupNormalRender())
			{
				if (PrepareShoot())
				{
					Shoot();
					return;
				}
				QuitJob(false);
				return;
			}
			QuitJob(false);
		}

		/// <summary>
		/// For example, with 3 settings, after the first shot the index becomes 1 and shot 2 is
		/// prepared; after the third it becomes 3 and the job ends with success. A failure at any
		/// point ends the job at once.
		/// </summary>
		protected virtual void OnScreenshotDone(bool everythingOK, string error = null)
		{
			if (!everythingOK)
			{
				QuitJob(everythingOK, error);
				return;
			}

			m_currentRenderIndex++;

			if (m_iCamSettings != null && m_currentRenderIndex < m_iCamSettings.Count)
			{
				UpdateWithDefaultTimeout();
				if (PrepareShoot())
				{
					Shoot();
					return;
				}
				// A failed preparation for a later shot ends the job with a failure.
				QuitJob(false, error);
				return;
			}
			QuitJob(everythingOK, error);
		}

		protected bool ValidateImageSize()
		{
			return ValidateImageSize(ImageWidth, ImageHeight);
		}

		private bool ValidateImageSize(int w, int h)
		{
			if (w <= 0 || h <= 0 || w > MAX_IMG_SIZE || h > MAX_IMG_SIZE)
			{
				Logger.LogError("Invalid image dimensions : ( " + w + ", " + h + " )");
				return false;
			}
			return true;
		}

		protected bool TrySetImageSize(int imageWidth, int imageHeight)
		{
			if (!ValidateImageSize(imageWidth, imageHeight))
			{
				return false;
			}

			ImageWidth = imageWidth;
			ImageHeight = imageHeight;

			return true;
		}

		protected bool TrySetImagePpmFromPpi(int imagePPI)
		{
			if (imagePPI <= 0 )
			{
				return false;
			}

			// One inch is 0.0254 m, so 254 PPI gives 10000 pixels per meter. A missing or
			// non-positive PPI leaves ImagePPM unchanged.
			ImagePPM = imagePPI / 0.0254f;
			return true;
		}

		private void UpdateWithDefaultTimeout()
		{
			// The force-quit countdown, if one is set, is refreshed when the job starts and before
			// each later shot.
			ScreenshoterManager.GetInstance().ForceQuitCountdown?.Update(300, "Default timeout");
		}

		private void InitImagesPaths()
		{
			string outputPath = ScreenshoterManager.GetInstance().OutputPath;
			m_imagesPath = new List<string>();

			foreach (ICamSettings shoot in m_iCamSettings)
			{
				var safeCamName = GetSafeCamName(shoot.FileName);
				string screenshotPath = Path.Combine(outputPath, safeCamName);
				// If a name is repeated, _1 is inserted before the extension, and again until the
				// path is unique: a second out/shot.png becomes out/shot_1.png, and a third
				// becomes out/shot_1_1.png.
				while (m_imagesPath.Contains(screenshotPath))
				{
					var extension = Path.GetExtension(screenshotPath);
					screenshotPath = screenshotPath.Replace(extension, "_1" + extension);
				}

				m_imagesPath.Add(screenshotPath);
			}
		}

		private void InitImageSize(IItemModel item)
		{
			int w = 0;
			int h = 0;

			if (!string.IsNullOrEmpty(item.ImageSize))
			{
				// ImageSize has the form "width,height", for example "1920,1080". A missing or
				// unparsable part leaves 0, which ValidateImageSize later rejects.
				string[] sizeParts = item.ImageSize.Split(',');
				int.TryParse(sizeParts[0], out w);
				int.TryParse(sizeParts.ElementAtOrDefault(1), out h);
			}

			ImageWidth = w;
			ImageHeight = h;
		}

		private void InitImagePpi(IItemModel item)
		{
			// If parsing fails, imagePpi is 0, so TrySetImagePpmFromPpi returns false and ImagePPM
			// keeps its previous value.
			int.TryParse(item.ImagePpi, out int imagePpi);
			TrySetImagePpmFromPpi(imagePpi);
		}

		protected virtual bool AreCamSettingsValid()
		{
			if (m_iCamSettings == null || m_iCamSettings.Count == 0)
			{
				return false;
			}
			return true;
		}

		private bool HasValidFilenamePath()
		{
			bool hasErrors = m_iCamSettings.Any(shoot => string.IsNullOrEmpty(shoot.FileName));

			if (hasErrors)
			{
				return false;
			}
			return true;
		}

		private void CreateOutputPaths()
		{
			foreach (var imagePath in m_imagesPath)
			{
				string currentOutputPath = imagePath;
				// Only the directory of a path with an extension is created; a path without one is
				// created as a directory itself.
				if (Path.HasExtension(currentOutputPath))
				{
					currentOutputPath = Path.GetDirectoryName(currentOutputPath);
				}
				Directory.CreateDirectory(currentOutputPath);
			}
		}

		private void QuitJob(bool everythingOK, string error = null)
		{
			_onDoneCallback?.Invoke(everythingOK, error);
		}

		protected abstract bool SetupNormalRender();

		protected abstract bool PrepareShoot();

		protected abstract void Shoot();

		/// <summary>
		/// Splits on both slash kinds, drops empty segments, cleans each folder name and joins them
		/// with the platform separator, then cleans the last segment as a file name. For example,
		/// \screenshots\42-bayView.png becomes screenshots/42-bayView.png on a slash platform.
		/// Because the leading separator is gone, Path.Combine keeps the output path in front.
		/// </summary>
		private string GetSafeCamName(string filepath)
		{
			string safeFilepath = "";
			string[] pathParts = filepath.Split('\\', '/');
			for (int i = 0; i < pathParts.Length - 1; ++i)
			{
				string path = pathParts[i];
				if (!string.IsNullOrEmpty(path))
				{
					safeFilepath += GetSafePath(path) + Path.DirectorySeparatorChar;
				}
			}

			string cameraSafeFileName = GetSafeFileName(pathParts.Last());
			safeFilepath += cameraSafeFileName;
			return safeFilepath;
		}

		private string GetSafePath(string path)
		{
			return string.Join("_", path.Split(Path.GetInvalidPathChars()));
		}

		private string GetSafeFileName(string filename)
		{
			if (string.IsNullOrEmpty(filename))
			{
				return "screenshot.png";
			}

			// Each invalid file-name character becomes an underscore, and a name without an
			// extension gets .png, so every path has the extension that the dedupe step relies on.
			string safeFilename = string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
			if (!Path.HasExtension(safeFilename))
			{
				safeFilename += ".png";
			}
		    
		    // I removed diacritics from file name  localisation to fix bug
		    return RemoveDiacritics(safeFilename);
		}

		/// <summary>
		/// Decomposes to FormD, drops the non-spacing marks and recomposes, so é becomes e while
		/// base letters are kept.
		/// </summary>
		private string RemoveDiacritics(string text)
		{
			var normalizedString = text.Normalize(NormalizationForm.FormD);
			var stringBuilder = new StringBuilder();

			foreach (var c in normalizedString)
			{
				var unicodeCategory = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c);
				if (unicodeCategory != System.Globalization.UnicodeCategory.NonSpacingMark)
				{
					stringBuilder.Append(c);
				}
			}

			return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
		}
	}
}
