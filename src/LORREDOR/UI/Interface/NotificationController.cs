/*
 * Creates notification objects and keeps them in display order. The text is localized unless asked
 * otherwise, a loading skin gets the export-aware subclass, and the notification is inserted at
 * the requested index or appended. Destroyed notifications drop out of the list the next time it
 * is read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    public class NotificationController : INotificationController
    {
        private readonly List<NotificationManager> m_notifications = new List<NotificationManager>();

        /// <summary>The notifications displayed, in display order.</summary>
        public List<NotificationManager> Notifications
        {
            get
            {
                // A closed notification destroys its GameObject, and Unity's equality then reports
                // the dead component as null, so pruning here keeps the list to live
                // notifications.
                m_notifications.RemoveAll(notification => notification == null);
                return m_notifications;
            }
        }

        public NotificationManager DisplayNotification(NotificationData data, NotificationSkin skin = NotificationSkin.Basic, bool localize = true, int index = -1)
        {
            // With localize false, the message is shown as given rather than treated as a
            // translation key.
            string text = localize ? UIMainController.Instance.Localize(data.message) : data.message;
            Logger.Log("Notification " + skin + " : " + text + "\n");

            GameObject notificationObject = new GameObject("Notification" + skin);
            // Only the Loading skin gets NotificationManagerLoading, whose OnExportEnd can finish
            // an export; every other skin gets the plain manager.
            NotificationManager notification = skin == NotificationSkin.Loading
                ? notificationObject.AddComponent<NotificationManagerLoading>()
                : notificationObject.AddComponent<NotificationManager>();
            notification.Init(data, skin, text);

            List<NotificationManager> notifications = Notifications;
            // The default -1, or any index past the end, appends; for example index 5 in a list of
            // 3 adds at position 3.
            if (index >= 0 && index < notifications.Count)
            {
                notifications.Insert(index, notification);
            }
            else
            {
                notifications.Add(notification);
            }
            return notification;
        }
    }
}
