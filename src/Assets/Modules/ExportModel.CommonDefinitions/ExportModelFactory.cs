/*
 * Zenject factory that takes no arguments and creates an export model of type T.
 */
using Zenject;

public class ExportModelFactory<T> : PlaceholderFactory<T> where T : IExportModel
{
}
