/*
 * Two unit systems, Metric or Imperial; Metric is the zero default.
 */
namespace LORREDOR.Utils
{
    public enum UnitSystem
    {
        Metric,
        Imperial
    }
}
