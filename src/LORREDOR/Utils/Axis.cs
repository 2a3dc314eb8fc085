/*
 * Names the three axes X, Y and Z as 0, 1 and 2.
 */
namespace LORREDOR.Utils
{
    public enum Axis
    {
        X,
        Y,
        Z
    }
}
