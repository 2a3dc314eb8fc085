/*
 * Merges the events of several named input modes of one controller. Each query asks every resolved
 * mode and ORs the answers, so an event counts if any listened mode reports it. Mode names are
 * kept in the order added, without duplicates. Modes are looked up lazily on the first query and
 * cached, a null result included, so a mode missing at that moment stays ignored by this listener
 * afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.CustomInput
{
    /// <summary>
    /// Listen to the events of some input modes of an input controller.
    /// </summary>
    public class InputEventListener
    {
        /// <summary>
        /// May be null; then GetInputModes yields nothing and every query returns false.
        /// </summary>
        private readonly InputController m_inputController;
        private readonly List<string> m_inputModeNames = new List<string>();
        private readonly Dictionary<string, InputMode> m_inputModes = new Dictionary<string, InputMode>();

        public InputEventListener(InputController inputController, string inputModeName)
        {
            m_inputController = inputController;
            AddInputModeToListen(inputModeName);
        }

        /// <summary>
        /// A name added after queries have run is looked up on the next query, because only cached
        /// names skip the controller.
        /// </summary>
        public void AddInputModeToListen(string inputModeName)
        {
            if (!m_inputModeNames.Contains(inputModeName))
            {
                m_inputModeNames.Add(inputModeName);
            }
        }

        public bool GetInputEvent(string eventName)
        {
            bool triggered = false;
            foreach (InputMode inputMode in GetInputModes())
            {
                // The OR keeps the loop going, so every listened mode is asked even after one has
                // answered true.
                triggered |= inputMode.GetInputEvent(eventName);
            }
            return triggered;
        }

        public bool GetInputEvent(InputEventType eventType, MouseButton mouseButton)
        {
            bool triggered = false;
            foreach (InputMode inputMode in GetInputModes())
            {
                triggered |= inputMode.GetInputEvent(eventType, mouseButton);
            }
            return triggered;
        }

        public bool GetInputEvent(InputEventType eventType, KeyCode key)
        {
            bool triggered = false;
            foreach (InputMode inputMode in GetInputModes())
            {
                triggered |= inputMode.GetInputEvent(eventType, key);
            }
            return triggered;
        }

        /// <summary>
        /// Lazy iterator: the lookups and caching below run only while a query enumerates it.
        /// </summary>
        private IEnumerable<InputMode> GetInputModes()
        {
            if (m_inputController == null)
            {
                yield break;
            }
            foreach (string inputModeName in m_inputModeNames)
            {
                InputMode inputMode;
                if (!m_inputModes.TryGetValue(inputModeName, out inputMode))
                {
                    inputMode = m_inputController.GetInputMode(inputModeName);
                    // The result is stored even when it is null, so TryGetValue succeeds next time
                    // and the controller is not asked again for this name.
                    m_inputModes[inputModeName] = inputMode;
                }
                if (inputMode != null)
                {
                    yield return inputMode;
                }
            }
        }
    }
}
