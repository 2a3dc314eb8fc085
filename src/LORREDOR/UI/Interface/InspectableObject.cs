/*
 * Wraps objects for the inspector with optional callbacks for the modify, confirm and cancel
 * buttons, and tracks whether modify mode is on. Each button method updates IsInModifyMode first
 * and then calls its callback when one was given. Confirm and cancel both leave modify mode. The
 * shorter constructors chain to the full one with null callbacks.
 */
using System;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Objects shown in the inspector panel, with the modify, confirm and cancel buttons when given.
    /// </summary>
    public class InspectableObject
    {
        private readonly Action<bool> m_onModify;
        private readonly Action m_onConfirm;
        private readonly Action m_onCancel;

        public object[] InspectedObjects { get; private set; }
        public bool Expanded { get; private set; }
        public bool IsInModifyMode { get; private set; }

        /// <summary>
        /// A single object, not expanded, with no callbacks and not in modify mode.
        /// </summary>
        public InspectableObject(object inspected) : this(new[] { inspected }, false, null, false)
        {
        }

        /// <summary>
        /// With no confirm or cancel callbacks, those buttons only leave modify mode.
        /// </summary>
        public InspectableObject(object[] inspected, bool expanded, Action<bool> onModify, bool enterModify)
            : this(inspected, expanded, onModify, null, null, enterModify)
        {
        }

        public InspectableObject(object[] inspected, bool expanded, Action<bool> onModify, Action onConfirm, Action onCancel, bool enterModify)
        {
            InspectedObjects = inspected;
            Expanded = expanded;
            m_onModify = onModify;
            m_onConfirm = onConfirm;
            m_onCancel = onCancel;
            IsInModifyMode = enterModify;
        }

        /// <summary>Modify button.</summary>
        public void Modify(bool modify)
        {
            // The flag is set before the callback, so the callback reads the new value.
            IsInModifyMode = modify;
            m_onModify?.Invoke(modify);
        }

        /// <summary>Confirm button.</summary>
        public void Confirm()
        {
            IsInModifyMode = false;
            m_onConfirm?.Invoke();
        }

        /// <summary>Cancel button.</summary>
        public void Cancel()
        {
            IsInModifyMode = false;
            m_onCancel?.Invoke();
        }
    }
}
