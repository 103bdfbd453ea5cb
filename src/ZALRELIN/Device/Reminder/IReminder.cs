using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// A reminder (see Base.BaseReminder&lt;T&gt;).
	/// </summary>
	public interface IReminder : IDataItem
	{
		bool IsFlagged { get; set; }
		int Id { get; set; }
		string Title { get; set; }
		string Description { get; set; }
		DateTime AddedTime { get; set; }
		DateTime ModifiedTime { get; set; }
		DateTime DueTime { get; set; }
		DateTime CompletionTime { get; set; }
		ReminderRepeatType Repeat { get; set; }
		DateTime EndRepeatTime { get; set; }
		int RepeatCount { get; set; }
		int RepeatInterval { get; set; }
		int[] RepeatDays { get; set; }
		ReminderRepeatWeekOfMonth RepeatWeekOfMonth { get; set; }
		DayOfWeek RepeatWeekDay { get; set; }
		ReminderPriorityLevel Priority { get; set; }
		string List { get; set; }
		string LocationTitle { get; set; }
		string Location { get; set; }
	}

	/// <summary>
	/// The store's recurrence frequency: 1 daily .. 4 yearly (the iOS 13 store keeps it one lower).
	/// </summary>
	public enum ReminderRepeatType
	{
		None = 0,
		Daily = 1,
		Weekly = 2,
		Monthly = 3,
		Yearly = 4,
	}

	/// <summary>
	/// The week of a by-day specifier such as "D=+2TU" (second Tuesday) or "D=-1FR" (last Friday).
	/// </summary>
	public enum ReminderRepeatWeekOfMonth
	{
		Last = -1,
		First = 1,
		Second = 2,
		Third = 3,
		Fourth = 4,
	}

	/// <summary>
	/// The store's priority value: 0 none, 1 high, 5 medium, 9 low.
	/// </summary>
	public enum ReminderPriorityLevel
	{
		None = 0,
		High = 1,
		Medium = 5,
		Low = 9,
	}
}
