namespace CommonEnums
{
    /// <summary>
    /// Severity of a notification, declared from least to most severe, so the underlying values 0
    /// to 2 follow that order.
    /// </summary>
    public enum NotificationLevel
    {
        Info,
        Warning,
        Error
    }
}
