// Stand-in for UnityEngine.UI.Button (Unity UI): keeps its click listeners; clicks come only from callers of onClick.Invoke.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }
}
