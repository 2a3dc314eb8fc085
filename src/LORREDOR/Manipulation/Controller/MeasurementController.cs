/*
 * Listens to two translate controllers and forwards each of their changes as its own notification,
 * so its listeners hear about moves of either end. Measure is the world distance between the two
 * transforms: (0,0,0) and (3,4,0) give 5. Offsets are not included.
 */
using UnityEngine;

namespace LORREDOR.Manipulation.Controller
{
    /// <summary>
    /// The distance between two translate handles; changes when either of them changes.
    /// </summary>
    public class MeasurementController : ManipulatorController, IManipulatorControllerListener
    {
        private readonly BaseTranslateController m_start;
        private readonly BaseTranslateController m_end;

        public MeasurementController(BaseTranslateController start, BaseTranslateController end)
        {
            m_start = start;
            m_end = end;
            m_start.AddListener(this);
            m_end.AddListener(this);
        }

        public BaseTranslateController Start
        {
            get { return m_start; }
        }

        public BaseTranslateController End
        {
            get { return m_end; }
        }

        public float Measure
        {
            get { return Vector3.Distance(m_start.ControlledTransformPosition, m_end.ControlledTransformPosition); }
        }

        public void OnChange(Manipulator manipulator, ManipulatorController controller)
        {
            // The change is re-sent with this controller's own Manipulator and itself as the
            // sender, not the end that moved.
            NotifyListeners();
        }
    }
}
