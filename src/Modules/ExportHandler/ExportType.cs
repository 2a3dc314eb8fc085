/// <summary>
/// Export kinds with fixed numeric values; ExportHandler handles only PNG and EXCEL.
/// </summary>
public enum ExportType
{
    PNG = 1,
    PNG_BATCHES = 2,
    EXCEL = 5,
    SNAPSHOT = 7,
}
