public enum Priority
{
    HIGH = 0,
    NORMAL = 1,
    LOW = 2
}
