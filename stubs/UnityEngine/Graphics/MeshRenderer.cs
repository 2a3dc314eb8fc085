// Stand-in for UnityEngine.MeshRenderer (Unity engine): draws the MeshFilter's mesh; nothing is drawn here.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
