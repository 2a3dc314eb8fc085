/*
 * Zenject factory creating export handlers from a guideline id and export type.
 */
using Zenject;

public class ExportHandlerFactory : PlaceholderFactory<string, ExportType, IExportHandler>
{
}
