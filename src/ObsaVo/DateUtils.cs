using System;

namespace ObsaVo
{
	public static class DateUtils
	{
		/// <summary>
		/// Unix timestamp in seconds to local time.
		/// </summary>
		public static DateTime TimestampToDateTime(double timestamp)
		{
			// Kept to the millisecond: 1.2345 s becomes 1234 ms.
			return DateTimeOffset.FromUnixTimeMilliseconds((long)(timestamp * 1000)).LocalDateTime;
		}
	}
}
