/// <summary>
/// Where the items of a scene come from (an id and its kind), used to request their library entries.
/// </summary>
public class ItemProvenance
{
    public string Id { get; private set; }

    public ItemProvenanceType Type { get; private set; }

    public ItemProvenance(string id, ItemProvenanceType type)
    {
        Id = id;
        Type = type;
    }

    public override bool Equals(object obj)
    {
        ItemProvenance other = obj as ItemProvenance;
        // Both Id (ordinal string equality) and Type must match. A null Id equals only another
        // null Id.
        return other != null && other.Id == Id && other.Type == Type;
    }

    public override int GetHashCode()
    {
        // Matches Equals. A null Id hashes as 0, leaving just the Type value.
        return ((Id != null ? Id.GetHashCode() : 0) * 397) ^ (int)Type;
    }

    public override string ToString()
    {
        return Type + ":" + Id;
    }
}
