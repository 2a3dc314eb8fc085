/*
 * Implements IFileSystem with direct System.IO calls; text reads and writes open a FileStream with
 * the caller's mode, access and share flags and dispose it before returning.
 */
using System.IO;

/// <summary>
/// IFileSystem over the local disk.
/// </summary>
public class FileSystem : IFileSystem
{
    public bool DirExists(string path)
    {
        return Directory.Exists(path);
    }

    public string[] GetFiles(string dir, string searchPattern)
    {
        return Directory.GetFiles(dir, searchPattern);
    }

    public void DeleteFile(string path)
    {
        File.Delete(path);
    }

    public void CreateDir(string path)
    {
        Directory.CreateDirectory(path);
    }

    public void WriteText(string path, string text, FileMode mode, FileAccess access, FileShare share)
    {
        // Open or OpenOrCreate overwrite from the start and leave any longer old tail in place;
        // Create or Truncate empty the file first.
        using (var stream = new FileStream(path, mode, access, share))
        using (var writer = new StreamWriter(stream))
        {
            writer.Write(text);
        }
    }

    public string ReadText(string path, FileMode mode, FileAccess access, FileShare share)
    {
        using (var stream = new FileStream(path, mode, access, share))
        using (var reader = new StreamReader(stream))
        {
            return reader.ReadToEnd();
        }
    }
}
