/*
 * Holds a value and raises OnValueChanged when it changes. SetValueAndForceEvents raises the event
 * even when the value is the same, while the previous value is only replaced on a real change. So
 * RestorePreviousValue swaps the two: from 1, setting 2 and then restoring gives 1 with previous
 * 2, and restoring again gives 2.
 */
using System;
using System.Collections.Generic;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// A value that raises an event when it changes and remembers its previous value.
    /// </summary>
    public class ObservableValue<T>
    {
        private T m_value;
        private T m_previousValue;

        public event Action<T> OnValueChanged;

        public T Value
        {
            get { return m_value; }
            set
            {
                // An equal value through this setter raises no event, unlike a direct call to
                // SetValueAndForceEvents.
                if (!EqualityComparer<T>.Default.Equals(m_value, value))
                {
                    SetValueAndForceEvents(value);
                }
            }
        }

        public void SetValueAndForceEvents(T value)
        {
            if (!EqualityComparer<T>.Default.Equals(m_value, value))
            {
                m_previousValue = m_value;
                m_value = value;
            }
            // The event receives the argument, which equals the stored value on both paths.
            OnValueChanged?.Invoke(value);
        }

        public void RestorePreviousValue()
        {
            SetValueAndForceEvents(m_previousValue);
        }
    }
}
