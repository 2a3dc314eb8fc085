// Stand-in for UnityEngine.Font (Unity engine): a font asset, not rasterised.
namespace UnityEngine
{
    public class Font : Object
    {
    }
}
