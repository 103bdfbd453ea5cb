namespace ZALRELIN.Device
{
	/// <summary>
	/// One alarm of the clock app (see Base.BaseAlarmClockItem&lt;T&gt;). The alarm store matches
	/// items by UID and writes them through UpdateItem.
	/// </summary>
	public interface IAlarmClock : IDataItem
	{
		int Id { get; set; }
		string UID { get; set; }
		string Label { get; set; }
		string RingTone { get; set; }
		bool Enabled { get; set; }
		int Hour { get; set; }
		int Minutes { get; set; }
		AlarmRepeats Repeat { get; set; }
		bool Vibrate { get; set; }
		bool Snooze { get; set; }
	}

	/// <summary>
	/// The days an alarm repeats on; Nerver (no bit) rings once.
	/// </summary>
	[System.Flags]
	public enum AlarmRepeats
	{
		Nerver = 0,
		Monday = 1 << 0,
		Tuesday = 1 << 1,
		Wednesday = 1 << 2,
		Thursday = 1 << 3,
		Friday = 1 << 4,
		Saturday = 1 << 5,
		Sunday = 1 << 6,
	}
}
