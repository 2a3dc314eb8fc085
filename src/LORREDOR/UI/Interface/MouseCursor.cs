/*
 * Wraps Unity's mouse input for the interface: the pointer position with a settable pixel offset,
 * the raw UI position, and the movement since the last frame. The delta relies on EndFrame being
 * called once per frame after every reader, which UIMainController does in its LateUpdate. The
 * cursor names are only stored here.
 */
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// The main cursor: follows the mouse and keeps the cursor image names asked for.
    /// </summary>
    public class MouseCursor : IMouseCursor
    {
        private Vector3 m_lastMousePosition;

        public Vector3 MousePosition
        {
            // Only this position is shifted by CursorPixelOffset; MouseUIPosition and the delta
            // use the raw input.
            get { return Input.mousePosition + CursorPixelOffset; }
        }

        public Vector3 MouseDeltaPosition
        {
            // Measured against the position saved by the last EndFrame; before the first call it
            // is measured from the zero vector.
            get { return Input.mousePosition - m_lastMousePosition; }
        }

        public Vector3 MouseUIPosition
        {
            get { return Input.mousePosition; }
        }

        public Vector3 CursorPixelOffset { get; set; }

        public bool IsVisible { get; set; } = true;

        public string CursorName { get; private set; }

        public string UICursorName { get; private set; }

        public void SetCursor(string cursorName)
        {
            CursorName = cursorName;
        }

        public void SetUICursor(string cursorName)
        {
            UICursorName = cursorName;
        }

        public void EndFrame()
        {
            m_lastMousePosition = Input.mousePosition;
        }
    }
}
