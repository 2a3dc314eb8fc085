using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Saves a picture of the screen as a PNG file in the persistent data folder.
/// </summary>
public class DUISnapShot
{
    private static DUISnapShot s_instance;

    /// <summary>
    /// Created on first access.
    /// </summary>
    public static DUISnapShot Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new DUISnapShot();
            }
            return s_instance;
        }
    }

    public string LastSnapShotPath { get; private set; }

    public void TakeSnapShot()
    {
        int width = Screen.width;
        int height = Screen.height;
        Texture2D snapShot = new Texture2D(width, height);
        // Copies from the active render target into the texture; Apply uploads it.
        snapShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        snapShot.Apply();

        // Milliseconds in the name keep snapshots taken within the same second apart.
        string path = Path.Combine(Application.persistentDataPath, "SnapShot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
        try
        {
            File.WriteAllBytes(path, snapShot.EncodeToPNG());
            // Updated only when the file was written.
            LastSnapShotPath = path;
            Logger.Log("Snapshot saved : " + path + "\n");
        }
        catch (Exception e)
        {
            Logger.LogError("Could not save snapshot " + path + " : " + e.Message);
        }
        finally
        {
            // The texture is destroyed whether or not the write succeeded.
            UnityEngine.Object.Destroy(snapShot);
        }
    }
}
