// Stand-in for UnityEngine.UI.Graphic (Unity UI): keeps its colour, nothing is drawn.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }
}
