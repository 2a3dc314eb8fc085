/*
 * Renders the controller's camera off screen at a given size and saves the image as a PNG file. It
 * reports success, or an error message, through a callback on a later frame.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Camera controller of the screenshoter: renders the camera's view into an image file.
/// </summary>
[AddComponentMenu("LORREDOR/Camera/Screenshoter camera controller")]
public class ScreenshoterCameraController : CameraController
{
    public void TakeScreenshot(int width, int height, string path, bool preserveAlpha, Action<bool, string> onDone)
    {
        StartCoroutine(TakeScreenshotAtEndOfFrame(width, height, path, preserveAlpha, onDone));
    }

    private IEnumerator TakeScreenshotAtEndOfFrame(int width, int height, string path, bool preserveAlpha, Action<bool, string> onDone)
    {
        // Waits until the frame's rendering has finished before rendering again into the temporary
        // texture.
        yield return new WaitForEndOfFrame();

        var renderTexture = RenderTexture.GetTemporary(width, height, 24);
        var previousTarget = m_camera.targetTexture;
        m_camera.targetTexture = renderTexture;
        m_camera.Render();
        // ReadPixels copies from the active render texture, so that texture must be set before the
        // read.
        RenderTexture.active = renderTexture;
        var texture = new Texture2D(width, height, preserveAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        texture.Apply();
        // The camera's own target and the active texture are restored before the temporary texture
        // is released.
        m_camera.targetTexture = previousTarget;
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(renderTexture);

        byte[] png = texture.EncodeToPNG();
        Destroy(texture);
        try
        {
            File.WriteAllBytes(path, png);
        }
        catch (Exception e)
        {
            // A write failure is reported through the callback; success is reported only after the
            // file is written.
            onDone?.Invoke(false, "Could not write screenshot " + path + " : " + e.Message);
            yield break;
        }
        Logger.Log("Screenshot " + width + "x" + height + " written : " + path + "\n");
        onDone?.Invoke(true, null);
    }
}
