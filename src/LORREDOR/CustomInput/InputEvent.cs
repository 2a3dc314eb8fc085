using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.CustomInput
{
    /// <summary>
    /// A named input event of an input mode: a key, a key combo chain or a mouse button.
    /// </summary>
    public class InputEvent
    {
        public string name;
        public InputEventType eventType;
        public MouseButton mouseButton;
        public bool enableOverUI;
        public bool requireRWAccess;
        public bool activeInCompositeMode = true;
        public KeyComboChain keyComboChain;
        public KeyCode key = KeyCode.None;
        public string keyString;

        /// <summary>
        /// Starts at -1, which Time.frameCount never equals, so the first query always evaluates.
        /// </summary>
        private int m_evaluatedFrame = -1;
        private bool m_isTriggered;

        public bool IsMouseEvent
        {
            // Event types with 0x10 in their top byte are treated as mouse events; all others are
            // key events.
            get { return ((int)eventType >> 24) == 0x10; }
        }

        /// <summary>
        /// Return true if the event happens in this frame.
        /// </summary>
        public bool IsTriggered()
        {
            // The result is cached per frame, so several queries in one frame evaluate only once.
            // This matters because each evaluation advances a combo chain.
            if (m_evaluatedFrame != Time.frameCount)
            {
                m_evaluatedFrame = Time.frameCount;
                m_isTriggered = Evaluate();
            }
            return m_isTriggered;
        }

        private bool Evaluate()
        {
            bool triggered;
            if (IsMouseEvent)
            {
                triggered = EvaluateMouse();
            }
            else if (keyComboChain != null)
            {
                triggered = keyComboChain.Advance(eventType);
            }
            else
            {
                // A single key without a chain is checked as a one-key combo, so an extra held
                // modifier blocks it.
                triggered = key != KeyCode.None && new KeyCombo(new[] { key }).IsTriggered(eventType);
            }

            // The UI and rights filters below are read only once the raw input has fired.
            if (!triggered)
            {
                return triggered;
            }

            UIMainController uiMainController = UIMainController.Instance;
            if (IsMouseEvent && !enableOverUI && uiMainController.DidAnyPointerHitUI)
            {
                return false;
            }
            // Null rights fail the read-write requirement but do not block the composite-mode
            // filter.
            ApplicationRights rights = uiMainController.applicationRights.Value;
            if (requireRWAccess && (rights == null || rights.accessMode != AccessMode.READ_AND_WRITE))
            {
                return false;
            }
            // Events inactive in composite mode are dropped while the rights report
            // guidelineContext as false.
            if (!activeInCompositeMode && rights != null && !rights.guidelineContext)
            {
                return false;
            }
            return true;
        }

        private bool EvaluateMouse()
        {
            int button = (int)mouseButton;
            switch (eventType)
            {
                case InputEventType.MouseButtonDown:
                    return Input.GetMouseButtonDown(button);
                case InputEventType.MouseButtonUp:
                    return Input.GetMouseButtonUp(button);
                case InputEventType.MouseButtonPressed:
                    return Input.GetMouseButton(button);
                case InputEventType.MouseScroll:
                    // Scrolling in either direction counts.
                    return Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > Mathf.Epsilon;
                default:
                    return false;
            }
        }
    }
}
