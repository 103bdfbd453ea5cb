using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Thread wrapper that maps its properties onto the record fields. Loading, sending and item
	/// listing through ISmsThread throw NotSupportedException.
	/// </summary>
	public class BaseSmsThread<T>: BaseMsgThread<T>, ISmsThread where T:BaseSmsThreadRecord, new()
	{
		public BaseSmsThread()
		{
		
		}
		
		public BaseSmsThread(T record):base(record)
		{
		
		}
		
		/// <summary>
		/// Beyond the base copy, only unread count, read state and the filter flag come from an
		/// ISmsThread source.
		/// </summary>
		public override void Assign (object source)
		{
			 base.Assign (source);
			 var source2 = source as ISmsThread;
			 if(source2 != null)
			 {
				UnReadCount = source2.UnReadCount;
				AllRead = source2.AllRead;
				isFiltered = source2.isFiltered;
			 }
		}
		
		public bool isFiltered
		{
			get => Record.isfiltered;
			set => Record.isfiltered = value;
		}
		
		public int Id { 
			get => Record.id;
			set => Record.id = value;
		}
		
		public int UnReadCount {
			get => Record.unreadcount;
			set => Record.unreadcount = value;
		}
		
		public bool AllRead {
			get => Record.read;
			set => Record.read = value;
		}
		
		public string[] Numbers { get => IMsgNumberListHelper.ToNumbers(Record.numberInfos); }
		
		public SmsContactName[] Names { get => IMsgNumberListHelper.ToNames(Record.numberInfos); }
		
		IAsyncTask ISmsThread.Load (SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException ();
		}
		
		ISmsItem ISmsThread.SendSms (string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
		{
			throw new NotSupportedException ();
		}
		
		
		ISmsItemList ISmsThread.Items => throw new NotSupportedException();
		
	}
}
