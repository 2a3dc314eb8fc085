// Stand-in for UnityEngine.UIElements.PanelSettings (UI Toolkit): DPI settings of a panel.
namespace UnityEngine.UIElements
{
    public class PanelSettings : ScriptableObject
    {
        public float referenceDpi { get; set; } = 96f;

        public float fallbackDpi { get; set; } = 96f;
    }
}
