/*
 * Disk operations behind an interface: directory checks, file listing and deletion, and text reads
 * and writes with explicit stream modes.
 */
using System.IO;

public interface IFileSystem
{
    bool DirExists(string path);

    string[] GetFiles(string dir, string searchPattern);

    void DeleteFile(string path);

    void CreateDir(string path);

    void WriteText(string path, string text, FileMode mode, FileAccess access, FileShare share);

    string ReadText(string path, FileMode mode, FileAccess access, FileShare share);
}
