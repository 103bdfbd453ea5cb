using System.Net;
using System.Text;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The calendar store's recurrence values and its URL-encoded text. The store's Recurrence
	/// frequency is 1 daily, 2 weekly, 3 monthly, 4 yearly; every two weeks is weekly with interval
	/// 2, and every weekday is weekly on MO..FR (specifier "D=0MO,0TU,0WE,0TH,0FR").
	/// </summary>
	public static class CalendarCommon
	{
		public static CalendarEventRepeatType GetCalendarEventRepeatType(int frequency, int interval, string specifier)
		{
			switch (frequency)
			{
				case 1:
					return CalendarEventRepeatType.Daily;
				case 2:
					if (interval == 2)
						return CalendarEventRepeatType.EveryTwoWeeks;
					if (IsWeekdays(specifier))
						return CalendarEventRepeatType.Weekdays;
					return CalendarEventRepeatType.Weekly;
				case 3:
					return CalendarEventRepeatType.Monthly;
				case 4:
					return CalendarEventRepeatType.Yearly;
			}
			return CalendarEventRepeatType.None;
		}

		/// <summary>
		/// The frequency stored for a repeat type; 0 for none.
		/// </summary>
		public static int GetCalendarEventRepeatTypeValue(CalendarEventRepeatType type)
		{
			switch (type)
			{
				case CalendarEventRepeatType.Daily:
					return 1;
				case CalendarEventRepeatType.Weekdays:
				case CalendarEventRepeatType.Weekly:
				case CalendarEventRepeatType.EveryTwoWeeks:
					return 2;
				case CalendarEventRepeatType.Monthly:
					return 3;
				case CalendarEventRepeatType.Yearly:
					return 4;
			}
			return 0;
		}

		static bool IsWeekdays(string specifier)
		{
			if (string.IsNullOrEmpty(specifier) || specifier.Contains("SA") || specifier.Contains("SU"))
				return false;
			foreach (string day in new[] { "MO", "TU", "WE", "TH", "FR" })
			{
				if (!specifier.Contains(day))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Decodes %XX escapes (bytes in the given encoding) and '+' as a space; null stays null.
		/// </summary>
		public static string UrlDecode(string text, Encoding encoding)
		{
			if (text == null)
				return null;
			byte[] bytes = encoding.GetBytes(text);
			return encoding.GetString(WebUtility.UrlDecodeToBytes(bytes, 0, bytes.Length));
		}

		/// <summary>
		/// The reverse of UrlDecode: what UrlDecode turns back into the same text.
		/// </summary>
		public static string UrlEncode(string text, Encoding encoding)
		{
			if (text == null)
				return null;
			byte[] bytes = encoding.GetBytes(text);
			return encoding.GetString(WebUtility.UrlEncodeToBytes(bytes, 0, bytes.Length));
		}
	}
}
