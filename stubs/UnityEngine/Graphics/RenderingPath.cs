// Stand-in for UnityEngine.RenderingPath (Unity engine).
namespace UnityEngine
{
    public enum RenderingPath
    {
        Forward = 1,
        DeferredShading = 3
    }
}
