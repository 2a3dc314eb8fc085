/*
 * Contract for starting one export with a completion callback, and cancelling it.
 */
using System;

public interface IExportHandler
{
    void CreateExport(IExportModel exportModel, Action<bool, string, string, byte[], ExportType> onExportDone);
    void CancelExport();
}
