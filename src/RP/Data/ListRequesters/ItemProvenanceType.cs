/*
 * Item origin kinds, backed by int and numbered upward from zero.
 */
namespace RP.Data.ListRequesters
{
    public enum ItemProvenanceType : int { NONE, GUIDELINE, COMPOSITE, FIXTURE }
}
