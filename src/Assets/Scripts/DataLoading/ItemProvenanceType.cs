/// <summary>
/// Kinds of provenance source; ItemProvenance compares and hashes this value.
/// </summary>
public enum ItemProvenanceType
{
    None,
    Project,
    SmartSet,
    JsonImported,
    Merchandising,
    ExportGuideline,
    Campaign,
    CampaignCategory,
    CampaignSubCategory,
    Planogram
}
