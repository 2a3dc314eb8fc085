/*
 * Carries the title, text, button layout and answer callbacks of one popup; PopupWindow reads it
 * when a button is pressed.
 */
using System;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Content and answers of a popup.
    /// </summary>
    public class PopupContext
    {
        /// <summary>
        /// Chooses which buttons the popup shows; Ok and Yes answer through okCallback, Cancel and
        /// No through cancelCallback, and the alternative button through altCallback.
        /// </summary>
        public enum Mode
        {
            Ok,
            YesNo,
            OkCancel,
            OkCancelAlt,
            Cancel
        }

        public string title;
        public string text;
        public Mode mode;
        /// <summary>
        /// Any callback may stay null; PopupWindow then only closes the popup.
        /// </summary>
        public Action okCallback;
        public Action cancelCallback;
        public Action altCallback;

        public PopupContext()
        {
        }

        public PopupContext(string title, string text, Mode mode)
        {
            this.title = title;
            this.text = text;
            this.mode = mode;
        }
    }
}
