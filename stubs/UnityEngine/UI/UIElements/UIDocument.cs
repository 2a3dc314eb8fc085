// Stand-in for UnityEngine.UIElements.UIDocument (UI Toolkit): a root element and panel settings, nothing is drawn.
namespace UnityEngine.UIElements
{
    public class UIDocument : MonoBehaviour
    {
        public PanelSettings panelSettings { get; set; } = new PanelSettings();

        public VisualElement rootVisualElement { get; } = new VisualElement();
    }
}
