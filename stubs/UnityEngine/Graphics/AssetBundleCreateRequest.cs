// Stand-in for UnityEngine.AssetBundleCreateRequest (Unity engine).
namespace UnityEngine
{
    /// <summary>
    /// Hands back the given bundle.
    /// </summary>
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; }

        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            assetBundle = bundle;
        }
    }
}
