// Stand-in for LibTessDotNet.ContourVertex (LibTessDotNet triangulator).
namespace LibTessDotNet
{
    public struct ContourVertex
    {
        public Vec3 Position;
        public object Data;

        public ContourVertex(Vec3 position, object data)
        {
            Position = position;
            Data = data;
        }
    }
}
