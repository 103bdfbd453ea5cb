namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The kind of tone a ringtone entry is: a ringtone for calls or a text (alert) tone.
	/// </summary>
	public enum RingtoneType
	{
		Ringtone,
		TextTone,
	}
}
