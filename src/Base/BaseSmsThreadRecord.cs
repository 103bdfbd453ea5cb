namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Adds the thread id and the all-read flag.
	/// </summary>
	public class BaseSmsThreadRecord : BaseMsgThreadRecord
	{
		public int id;
		public bool read;
	}
}
