using UnityEngine;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// The interface for the main cursor.
    /// </summary>
    public interface IMouseCursor
    {
        Vector3 MousePosition { get; }

        Vector3 MouseDeltaPosition { get; }

        /// <summary>The mouse position within the UI</summary>
        Vector3 MouseUIPosition { get; }

        /// <summary>
        /// Settable, unlike the read-only mouse positions above; IsVisible is likewise both get and
        /// set.
        /// </summary>
        Vector3 CursorPixelOffset { get; set; }

        bool IsVisible { get; set; }

        /// <summary>Update the cursor using the mainCamera.</summary>
        void SetCursor(string cursorName);

        /// <summary>Update the cursor using the uiCamera.</summary>
        void SetUICursor(string cursorName);
    }
}
