// Stand-in for UnityEngine.UIElements.IStyle (UI Toolkit): the inline style of a visual element.
namespace UnityEngine.UIElements
{
    public interface IStyle
    {
        DisplayStyle display { get; set; }

        Align alignItems { get; set; }
    }
}
