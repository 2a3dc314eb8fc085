/// <summary>
/// Versioned byte cache keyed by id: check, match version, read, delete, write.
/// </summary>
public interface ICacheStorage
{
    bool Has(string id);

    bool MatchesVersion(string id, string version);

    byte[] Get(string id);

    void Delete(string id);

    void Set(byte[] data, string id, string version);
}
