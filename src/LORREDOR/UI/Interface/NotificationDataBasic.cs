using CommonEnums;

namespace LORREDOR.UI.Interface
{
    public class NotificationDataBasic : NotificationData
    {
        public NotificationLevel level;

        /// <summary>Seconds before the notification closes itself, stays until closed when not positive.</summary>
        public float duration;

        /// <summary>
        /// Without a duration, the notification stays until it is closed.
        /// </summary>
        public NotificationDataBasic(NotificationLevel level, string key) : this(level, key, 0f)
        {
        }

        public NotificationDataBasic(NotificationLevel level, string key, float seconds) : base(key)
        {
            this.level = level;
            duration = seconds;
        }
    }
}
