using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The attachments of one iOS message, as the IAttachmentList its readers take.
	/// </summary>
	internal class IOSSmsAttachmentList : BaseAttachmentList<IOSSmsAttachment, IBaseIOSAttachment>, IAttachmentList
	{
		IEnumerator<IAttachment> IEnumerable<IAttachment>.GetEnumerator()
		{
			foreach (IBaseIOSAttachment item in this)
			{
				yield return item;
			}
		}
	}

	/// <summary>
	/// An attachment of an iOS message over its IOSAttachmentRecord.
	/// </summary>
	internal class IOSSmsAttachment : BaseLocalAttachment<IOSAttachmentRecord>, IBaseIOSAttachment
	{
		readonly IBaseIOSSmsItem smsItem;

		public IOSSmsAttachment(IBaseIOSSmsItem smsItem, IOSAttachmentRecord record) : base(record)
		{
			this.smsItem = smsItem;
		}

		public IBaseIOSSmsItem SmsItem
		{
			get { return smsItem; }
		}

		public int Id
		{
			get { return Record.id; }
			set { Record.id = value; }
		}

		public string Guid
		{
			get { return Record.guid; }
			set { Record.guid = value; }
		}

		/// <summary>
		/// The attachment's position among its message's attachments, -1 outside them.
		/// </summary>
		public int Index
		{
			get
			{
				int index = 0;
				foreach (IAttachment item in smsItem.Attachments)
				{
					if (ReferenceEquals(item, this))
					{
						return index;
					}
					index++;
				}
				return -1;
			}
		}
	}
}
