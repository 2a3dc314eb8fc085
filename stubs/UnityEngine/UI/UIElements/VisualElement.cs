// Stand-in for UnityEngine.UIElements.VisualElement (UI Toolkit): keeps its style and children, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Sets no parent, unlike Unity's Add, which also reparents the child.
    /// </summary>
    public class VisualElement
    {
        private readonly List<VisualElement> m_children = new List<VisualElement>();

        public IStyle style { get; } = new InlineStyle();

        public PickingMode pickingMode { get; set; } = PickingMode.Position;

        public void Add(VisualElement child) => m_children.Add(child);

        private class InlineStyle : IStyle
        {
            public DisplayStyle display { get; set; } = DisplayStyle.Flex;

            public Align alignItems { get; set; } = Align.Stretch;
        }
    }
}
