/*
 * Notification data for a running export; it only carries its message key.
 */
namespace LORREDOR.UI.Interface
{
    public class NotificationDataLoading : NotificationData
    {
        public NotificationDataLoading(string key) : base(key)
        {
        }
    }
}
