/*
 * A controller bound to one Transform. It reads and writes that transform's world position,
 * exposes the position plus Offset, and maps IsEnabled onto the GameObject's own active flag.
 * Destroy clears the listeners and destroys the GameObject, so the position and IsEnabled members
 * then refer to a destroyed object.
 */
using UnityEngine;

namespace LORREDOR.Manipulation.Controller
{
    /// <summary>
    /// A handle that moves one transform.
    /// </summary>
    public class BaseTranslateController : ManipulatorController
    {
        private readonly Transform m_controlledTransform;

        public BaseTranslateController(Transform controlledTransform)
        {
            m_controlledTransform = controlledTransform;
        }

        public Transform ControlledTransform
        {
            get { return m_controlledTransform; }
        }

        public Vector3 ControlledTransformPosition
        {
            get { return m_controlledTransform.position; }
            // Setting the position does not call NotifyListeners; the caller has to do it.
            set { m_controlledTransform.position = value; }
        }

        public Vector3 Offset { get; set; }

        public Vector3 ControlledTransformPositionWithOffset
        {
            // Offset affects only this value, not the transform: position (1,0,0) with offset
            // (0,2,0) gives (1,2,0).
            get { return m_controlledTransform.position + Offset; }
        }

        public override bool IsEnabled
        {
            // activeSelf reports the object's own flag even when a parent is inactive.
            get { return m_controlledTransform.gameObject.activeSelf; }
            set { m_controlledTransform.gameObject.SetActive(value); }
        }

        public override void Destroy()
        {
            base.Destroy();
            Object.Destroy(m_controlledTransform.gameObject);
        }
    }
}
