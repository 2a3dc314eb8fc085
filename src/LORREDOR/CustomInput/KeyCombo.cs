/*
 * Tests whether a set of keys is held together, using Unity's per-frame key state, and rejects any
 * stray modifier.
 */
using System.Linq;
using UnityEngine;

namespace LORREDOR.CustomInput
{
    /// <summary>
    /// Keys pressed together (e.g. LeftControl+G).
    /// </summary>
    public class KeyCombo
    {
        /// <summary>
        /// Left and right variants are listed separately, so a combo naming LeftControl is broken
        /// by RightControl.
        /// </summary>
        private static readonly KeyCode[] s_modifiers =
        {
            KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftShift, KeyCode.RightShift,
            KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftCommand, KeyCode.RightCommand
        };

        public KeyCode[] keys;

        public KeyCombo(KeyCode[] keys)
        {
            this.keys = keys;
        }

        public bool IsTriggered(InputEventType eventType)
        {
            // A modifier held that is not part of the combo makes it another combo
            foreach (KeyCode modifier in s_modifiers)
            {
                // Example: for LeftControl+G, holding LeftShift as well returns false for every
                // event type.
                if (Input.GetKey(modifier) && !keys.Contains(modifier))
                {
                    return false;
                }
            }

            switch (eventType)
            {
                case InputEventType.KeyDown:
                    // Every key is held and at least one went down this frame, so holding
                    // LeftControl and then pressing G fires once, on G's frame.
                    return keys.All(Input.GetKey) && keys.Any(Input.GetKeyDown);
                case InputEventType.KeyUp:
                    // At least one key was released this frame, and each of the others is still
                    // held or was released in the same frame.
                    return keys.Any(Input.GetKeyUp) && keys.All(key => Input.GetKey(key) || Input.GetKeyUp(key));
                case InputEventType.KeyPressed:
                    return keys.All(Input.GetKey);
                default:
                    return false;
            }
        }

        public override string ToString()
        {
            // Produces the form "LeftControl+G".
            return string.Join("+", keys.Select(key => key.ToString()));
        }
    }
}
