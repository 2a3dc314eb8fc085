using System;
using System.Linq;
using UnityEngine;

namespace LORREDOR.CustomInput
{
    /// <summary>
    /// Key combos to press one after the other, written "LeftControl+K, LeftControl+C".
    /// </summary>
    public class KeyComboChain
    {
        public KeyCombo[] keyCombos;

        /// <summary>
        /// Index of the next combo to match; it always stays below keyCombos.Length.
        /// </summary>
        private int m_progress;

        /// <summary>
        /// Parse a key combo chain, null if a key is unknown or a combo is empty.
        /// </summary>
        public static KeyComboChain Parse(string keyComboChainString)
        {
            if (string.IsNullOrWhiteSpace(keyComboChainString))
            {
                return null;
            }

            // For example, "LeftControl+K, LeftControl+C" gives two combos of two keys. A trailing
            // comma leaves an empty combo and fails the parse.
            string[] comboStrings = keyComboChainString.Split(',');
            KeyCombo[] keyCombos = new KeyCombo[comboStrings.Length];
            for (int i = 0; i < comboStrings.Length; ++i)
            {
                string[] keyStrings = comboStrings[i].Split('+');
                KeyCode[] keys = new KeyCode[keyStrings.Length];
                for (int j = 0; j < keyStrings.Length; ++j)
                {
                    string keyString = keyStrings[j].Trim();
                    // Enum.TryParse accepts numeric strings such as "5" as a KeyCode, so a leading
                    // digit or minus is refused.
                    if (keyString.Length == 0 || char.IsDigit(keyString[0]) || keyString[0] == '-'
                        || !Enum.TryParse(keyString, true, out keys[j]) || keys[j] == KeyCode.None)
                    {
                        return null;
                    }
                }
                // Duplicate keys are dropped, so "G+G" is the single key G.
                keyCombos[i] = new KeyCombo(keys.Distinct().ToArray());
            }
            return new KeyComboChain { keyCombos = keyCombos };
        }

        /// <summary>
        /// Follow the chain one frame; true on the frame its last combo is done.
        /// </summary>
        public bool Advance(InputEventType eventType)
        {
            // When the last combo matches, progress returns to 0 and the chain reports true once.
            if (keyCombos[m_progress].IsTriggered(eventType))
            {
                ++m_progress;
                if (m_progress == keyCombos.Length)
                {
                    m_progress = 0;
                    return true;
                }
            }
            else if (Input.anyKeyDown && m_progress > 0 && !keyCombos[m_progress - 1].keys.Any(Input.GetKeyDown))
            {
                m_progress = keyCombos[0].IsTriggered(eventType) ? 1 : 0;
            }
            return false;
        }

        public override string ToString()
        {
            return string.Join(", ", keyCombos.Select(combo => combo.ToString()));
        }
    }
}
