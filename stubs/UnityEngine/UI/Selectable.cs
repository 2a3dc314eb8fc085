// Stand-in for UnityEngine.UI.Selectable (Unity UI): keeps its colours, nothing is drawn.
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        /// <summary>
        /// In this stub colors starts as default(ColorBlock), unlike Unity UI, which starts with
        /// ColorBlock.defaultColorBlock.
        /// </summary>
        public ColorBlock colors { get; set; }
    }
}
