/*
 * Base for manipulator handles: it holds the owning Manipulator, an enabled flag and a listener
 * list without duplicates. NotifyListeners passes the owner and this controller to each listener
 * in the order they were added. Destroy empties the list, so later notifications reach no one.
 */
using System.Collections.Generic;

namespace LORREDOR.Manipulation.Controller
{
    /// <summary>
    /// A handle of a manipulator; tells its listeners when it changes.
    /// </summary>
    public abstract class ManipulatorController
    {
        private readonly List<IManipulatorControllerListener> m_listeners = new List<IManipulatorControllerListener>();

        public Manipulator Manipulator { get; set; }

        public virtual bool IsEnabled { get; set; }

        public void AddListener(IManipulatorControllerListener listener)
        {
            if (!m_listeners.Contains(listener))
            {
                m_listeners.Add(listener);
            }
        }

        public void NotifyListeners()
        {
            // Count is read on each pass, so a listener added during notification is also called
            // in the same round.
            for (int i = 0; i < m_listeners.Count; ++i)
            {
                m_listeners[i].OnChange(Manipulator, this);
            }
        }

        public virtual void Destroy()
        {
            m_listeners.Clear();
        }
    }
}
