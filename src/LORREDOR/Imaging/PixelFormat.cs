/*
 * Pixel formats whose values equal bytes per pixel: 24 bits gives RGB24 = 3, 32 bits gives RGBA32
 * = 4.
 */
namespace LORREDOR.Imaging
{
    public enum PixelFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }
}
