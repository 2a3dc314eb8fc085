/*
 * Implements ITimeUtils as whole seconds since the Unix epoch, in UTC.
 */
using System;

public class TimeUtils : ITimeUtils
{
    public long GetUnixTime()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
