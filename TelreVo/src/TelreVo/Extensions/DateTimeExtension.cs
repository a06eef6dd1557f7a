using System;
using System.Globalization;

namespace TelreVo.Extensions
{
	/// <summary>
	/// Dates travel between client and server as ISO 8601 text in UTC, for example
	/// "2015-03-02T09:00:00.000Z".
	/// </summary>
	public static class DateTimeExtension
	{
		const string Iso8601Format = "yyyy-MM-ddTHH:mm:ss.fffZ";

		public static string ToIso8601String(this DateTime date)
		{
			return date.ToUniversalTime().ToString(Iso8601Format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The result is UTC; a text without an offset is taken as UTC.
		/// </summary>
		public static DateTime FromIso8601String(this string date)
		{
			return DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
		}

		/// <summary>
		/// Midnight of the last startOfWeek day on or before date.
		/// </summary>
		public static DateTime StartOfWeek(this DateTime date, DayOfWeek startOfWeek)
		{
			int diff = (7 + (date.DayOfWeek - startOfWeek)) % 7;
			return date.AddDays(-diff).Date;
		}
	}
}
