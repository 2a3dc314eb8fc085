// Stand-in for LibTessDotNet.Vec3 (LibTessDotNet triangulator).
namespace LibTessDotNet
{
    public struct Vec3
    {
        public float X, Y, Z;

        public Vec3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
