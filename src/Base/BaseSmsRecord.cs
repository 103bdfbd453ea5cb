namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// SMS message record with its own id, thread and owner contact ids.
	/// </summary>
	public class BaseSmsRecord : BaseMsgItemRecord
	{
		/// <summary>
		/// The sms id 
		/// </summary>
		public int id;
		/// <summary>
		/// Thread (Chat) ID
		/// </summary>
		public int thread_id;
		
		/// <summary>
		/// Owner contactn id
		/// </summary>
		public int contactid;
		
		public string subject;
		public SmsType smstype;
		public bool locked;
	}

}
