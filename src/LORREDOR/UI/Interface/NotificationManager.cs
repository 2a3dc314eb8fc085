/*
 * A component for one shown notification that counts down its duration each frame and destroys its
 * own GameObject when the time runs out or Close is called. Destruction raises OnDestroyEvent, so
 * listeners learn of both ways of closing.
 */
using System;
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// A displayed notification; closes itself after its duration, if any.
    /// </summary>
    public class NotificationManager : MonoBehaviour
    {
        private float m_remainingTime;

        public event Action OnDestroyEvent;

        public NotificationData Data { get; private set; }
        public NotificationSkin Skin { get; private set; }
        public string Text { get; private set; }

        public void Init(NotificationData data, NotificationSkin skin, string text)
        {
            Data = data;
            Skin = skin;
            Text = text;

            NotificationDataBasic basicData = data as NotificationDataBasic;
            // Only basic data carries a duration; any other kind gets 0, which disables the timer.
            m_remainingTime = basicData != null ? basicData.duration : 0f;
        }

        protected virtual void Update()
        {
            // A zero or negative time never counts down, so such a notification stays until Close
            // is called.
            if (m_remainingTime > 0f)
            {
                m_remainingTime -= Time.deltaTime;
                if (m_remainingTime <= 0f)
                {
                    Close();
                }
            }
        }

        /// <summary>Close button.</summary>
        public void Close()
        {
            // Unity destroys the object at the end of the frame, and OnDestroy then raises
            // OnDestroyEvent.
            Destroy(gameObject);
        }

        protected virtual void OnDestroy()
        {
            OnDestroyEvent?.Invoke();
        }
    }
}
