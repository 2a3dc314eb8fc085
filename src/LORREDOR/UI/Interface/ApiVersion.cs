/*
 * Two API versions, V4 at 0 and V5 at 1.
 */
namespace LORREDOR.UI.Interface
{
    public enum ApiVersion
    {
        V4,
        V5
    }
}
