// Stand-in for UnityEngine.Rendering.PostProcessing.PostProcessVolume (post-processing package): no effect is applied.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
    }
}
