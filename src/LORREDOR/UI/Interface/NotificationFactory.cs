namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Access to the notification controller of the user interface.
    /// </summary>
    public static class NotificationFactory
    {
        /// <summary>
        /// Settable, so another controller can replace this default one.
        /// </summary>
        public static INotificationController NotificationController { get; set; } = new NotificationController();
    }
}
