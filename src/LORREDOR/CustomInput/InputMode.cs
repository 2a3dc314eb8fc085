using UnityEngine;

namespace LORREDOR.CustomInput
{
    /// <summary>
    /// A set of input events listened together; only the enabled input modes raise their events.
    /// </summary>
    [AddComponentMenu("LORREDOR/Input/Input mode")]
    public class InputMode : MonoBehaviour
    {
        public string m_name;
        /// <summary>
        /// Empty by default, so the loops below run over no events rather than over null.
        /// </summary>
        public InputEvent[] m_listenedEvents = new InputEvent[0];

        public bool IsEnabled
        {
            // Tied to the component's enabled flag, so disabling the component mutes every event
            // of this mode.
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>
        /// Return true if an event with the given name happens in this frame.
        /// </summary>
        public bool GetInputEvent(string eventName)
        {
            if (!IsEnabled)
            {
                return false;
            }
            bool triggered = false;
            // There is no break: every event with this name is evaluated, which keeps its frame
            // cache and chain progress current.
            foreach (InputEvent inputEvent in m_listenedEvents)
            {
                if (inputEvent.name == eventName && inputEvent.IsTriggered())
                {
                    triggered = true;
                }
            }
            return triggered;
        }

        /// <summary>
        /// Return true if an event of the given type on the given mouse button happens in this frame.
        /// </summary>
        public bool GetInputEvent(InputEventType eventType, MouseButton mouseButton)
        {
            if (!IsEnabled)
            {
                return false;
            }
            bool triggered = false;
            foreach (InputEvent inputEvent in m_listenedEvents)
            {
                // Only mouse events match here, so a key event that happens to hold the same
                // button value is never returned.
                if (inputEvent.IsMouseEvent && inputEvent.eventType == eventType && inputEvent.mouseButton == mouseButton
                    && inputEvent.IsTriggered())
                {
                    triggered = true;
                }
            }
            return triggered;
        }

        /// <summary>
        /// Return true if an event of the given type on the given single key happens in this frame.
        /// </summary>
        public bool GetInputEvent(InputEventType eventType, KeyCode key)
        {
            if (!IsEnabled)
            {
                return false;
            }
            bool triggered = false;
            foreach (InputEvent inputEvent in m_listenedEvents)
            {
                // Compares only the single key field; a combo chain event matches only when its
                // key equals the one asked.
                if (!inputEvent.IsMouseEvent && inputEvent.eventType == eventType && inputEvent.key == key
                    && inputEvent.IsTriggered())
                {
                    triggered = true;
                }
            }
            return triggered;
        }
    }
}
