/*
 * Composite writing enabled or disabled; COMPOSITE_WRITE_ENABLED is the zero default.
 */
namespace LORREDOR.UI.Interface
{
    public enum CompositeMode
    {
        COMPOSITE_WRITE_ENABLED,
        COMPOSITE_WRITE_DISABLED
    }
}
