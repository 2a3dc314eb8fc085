/// <summary>
/// Three provenance values for a bay; GUIDELINE2D is zero and so is the default value.
/// </summary>
public enum BayProvenanceType
{
    GUIDELINE2D,
    FIXTURE2D,
    Project
}
