// Stand-in for the enums and callback of LibTessDotNet (LibTessDotNet triangulator) that the project calls.
namespace LibTessDotNet
{
    /// <summary>
    /// Positive is 0 here but 2 in LibTessDotNet, after EvenOdd and NonZero.
    /// </summary>
    public enum WindingRule { Positive }

    public enum ElementType { Polygons }

    public enum ContourOrientation { CounterClockwise }

    public delegate object CombineCallback(Vec3 position, object[] data, float[] weights);
}
