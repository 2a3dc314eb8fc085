namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Content of a notification: a translation key, or a text shown as is.
    /// </summary>
    public abstract class NotificationData
    {
        /// <summary>
        /// A translation key, or literal text when displayed with localize set to false.
        /// </summary>
        public string message;

        protected NotificationData(string message)
        {
            this.message = message;
        }
    }
}
