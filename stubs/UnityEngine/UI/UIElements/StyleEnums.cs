// Stand-in for UnityEngine.UIElements.DisplayStyle, Align and PickingMode (UI Toolkit).
namespace UnityEngine.UIElements
{
    public enum DisplayStyle
    {
        Flex = 0,
        None = 1
    }

    public enum Align
    {
        Center = 2,
        Stretch = 4
    }

    public enum PickingMode
    {
        Position = 0,
        Ignore = 1
    }
}
