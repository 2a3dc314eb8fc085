/*
 * Stores cached byte blobs on disk, each beside a version file holding a string, so callers can
 * check presence and version before reading. Every id reaches the disk through GetDataPath.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Disk cache: each entry is a data file and a version file under {persistentDataPath}/cache.
/// </summary>
public class FileCacheStorage : ICacheStorage
{
    private const string VERSION_EXTENSION = ".version";

    private readonly string _cachePath = Path.Combine(Application.persistentDataPath, "cache");

    public bool Has(string id)
    {
        return File.Exists(GetDataPath(id));
    }

    public bool MatchesVersion(string id, string version)
    {
        var versionPath = GetDataPath(id) + VERSION_EXTENSION;
        return File.Exists(versionPath) && File.ReadAllText(versionPath) == version;
    }

    public byte[] Get(string id)
    {
        return File.ReadAllBytes(GetDataPath(id));
    }

    public void Delete(string id)
    {
        File.Delete(GetDataPath(id));
        File.Delete(GetDataPath(id) + VERSION_EXTENSION);
    }

    public void Set(byte[] data, string id, string version)
    {
        Directory.CreateDirectory(_cachePath);
        File.WriteAllBytes(GetDataPath(id), data);
        // The version is written after the data, so a first-time entry matches no version until
        // both writes finish.
        File.WriteAllText(GetDataPath(id) + VERSION_EXTENSION, version);
    }

    private string GetDataPath(string id)
    {
        // Invalid file name characters become '_', so distinct ids can share a file: 'a/b' and
        // 'a_b' both map to 'a_b'.
        foreach (var c in Path.GetInvalidFileNameChars())
        {
            id = id.Replace(c, '_');
        }
        return Path.Combine(_cachePath, id);
    }
}
