/*
 * Shows a notification and returns its NotificationManager; defaults are Basic skin, localized
 * text and index -1.
 */
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    public interface INotificationController
    {
        NotificationManager DisplayNotification(NotificationData data, NotificationSkin skin = NotificationSkin.Basic, bool localize = true, int index = -1 );
    }
}
