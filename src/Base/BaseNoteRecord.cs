using System;

namespace ZALRELIN.Device.Base
{
	public class BaseNoteRecord:DataRecord
	{
		public int id;

		public string author;

		public string summary;

		public string title;

		public string snippet;

		public string content;

		public string mimetype;

		public bool encryption;

		/// <summary>
		/// Stored in the record only; BaseNoteItem exposes no property for it.
		/// </summary>
		public string syncId;

		public DateTime addedTime;

		public DateTime modifiedTime;

		public BaseNoteRecord() { }
	}
}
