/*
 * A manipulator that owns an ordered list of controllers. Adding sets the controller's owner,
 * enables it, inserts it at a clamped index and notifies its listeners. Removing disables and
 * notifies only when the controller was in the list. Unregister drops the registry entry and
 * destroys each controller.
 */
using System.Collections.Generic;
using LORREDOR.Manipulation.Controller;

namespace LORREDOR.Manipulation
{
    /// <summary>
    /// An ordered list of controllers (e.g. the points of an outline).
    /// </summary>
    public class Manipulator : BaseManipulator
    {
        private readonly List<ManipulatorController> m_controllers = new List<ManipulatorController>();

        public List<ManipulatorController> Controllers
        {
            get { return m_controllers; }
        }

        public void AddController(ManipulatorController controller)
        {
            InsertController(controller, m_controllers.Count);
        }

        public void InsertController(ManipulatorController controller, int index)
        {
            // Owner and enabled flag are set before the insertion and the notification, so
            // listeners already see the final state.
            controller.Manipulator = this;
            controller.IsEnabled = true;
            // Out-of-range indices are clamped: index 10 on a list of 3 appends at position 3, and
            // -1 inserts at 0.
            m_controllers.Insert(UnityEngine.Mathf.Clamp(index, 0, m_controllers.Count), controller);
            controller.NotifyListeners();
        }

        public void RemoveController(ManipulatorController controller)
        {
            if (m_controllers.Remove(controller))
            {
                controller.IsEnabled = false;
                // The controller's Manipulator is not cleared, so listeners still see which
                // manipulator it left.
                controller.NotifyListeners();
            }
        }

        public override void Unregister()
        {
            base.Unregister();
            foreach (ManipulatorController controller in m_controllers)
            {
                controller.Destroy();
            }
        }
    }
}
