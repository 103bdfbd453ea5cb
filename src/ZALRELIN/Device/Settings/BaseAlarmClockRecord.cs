namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Data record of an alarm clock: the fields AlarmClockDB reads from and writes to the clock's
	/// property list. uid is the alarm's id there; id is a number kept by the item only.
	/// </summary>
	public class BaseAlarmClockRecord : DataRecord
	{
		public int id;
		public string uid;
		public string label;
		public int hour;
		public int minutes;
		public AlarmRepeats repeat;
		public bool snooze;
		public bool vibrate;
		public string ringTone;
		public bool enabled;
	}
}
