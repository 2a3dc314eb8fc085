namespace CommonEnums
{
    public enum NotificationLevel
    {
        Info,
        Warning,
        Error,
        WARNING = Warning,
        ERROR = Error
    }
}
