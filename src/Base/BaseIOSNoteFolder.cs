namespace ZALRELIN.Device.Base
{
	public class BaseIOSNoteFolder<T> : BaseNoteFolder<T> where T : BaseIOSNoteFolderRecord, new()
	{
		/// <summary>
		/// Reads through base.Record and writes through this.Record; both refer to the same record.
		/// </summary>
		public string SyncId
		{
			get { return base.Record.syncid; }
			set { this.Record.syncid = value; }
		}

		public BaseIOSNoteFolder()
			: base() { }
	}

	public class BaseIOSNoteFolderRecord : BaseNoteFolderRecord
	{
		public string syncid;
		/// <summary>
		/// Stored with the record only; the folder class exposes no property for it.
		/// </summary>
		public bool isdelete;

		public BaseIOSNoteFolderRecord() : base() { }
	}
}
