namespace ZALRELIN.Device
{
	/// <summary>
	/// How an event repeats (see Base.CalendarCommon for the store's frequency values).
	/// </summary>
	public enum CalendarEventRepeatType
	{
		None = 0,
		Daily,
		Weekdays,
		Weekly,
		EveryTwoWeeks,
		Monthly,
		Yearly,
	}

	public enum CalendarEventStatus
	{
		Normal = 0,
	}

	public enum CalendarEventVisibility
	{
		Public = 0,
	}

	public enum CalendarEventTransparency
	{
		Opaque = 0,
	}

	/// <summary>
	/// The owner's answer to an invitation: the status column of the store's Participant row.
	/// </summary>
	public enum CalendarEventInviteStatus
	{
		Unknown = 0,
		Pending = 1,
		Accepted = 2,
		Declined = 3,
		Tentative = 4,
		Delegated = 5,
		Completed = 6,
		InProcess = 7,
	}
}
