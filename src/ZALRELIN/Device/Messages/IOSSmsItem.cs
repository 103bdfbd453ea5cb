using System;
using System.IO;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Device.Base.SMS;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The messages of one iOS thread.
	/// </summary>
	internal class IOSSmsItemList : BaseSmsItemList<IOSSmsItem, IBaseIOSSmsItem>, ISmsItemList
	{
		readonly IBaseIOSSmsThread thread;

		public IOSSmsItemList(IBaseIOSSmsThread thread)
		{
			this.thread = thread;
		}

		/// <summary>
		/// A new message of the thread, sent now.
		/// </summary>
		public ISmsItem Add(SmsType smsType, string number, string body)
		{
			var item = new IOSSmsItem(thread, new IOSSmsRecord());
			item.SmsType = smsType;
			item.Number = number;
			item.Body = body;
			item.Time = DateTime.Now;
			item.SendState = SmsSendState.Sent;
			Add(item);
			return item;
		}
	}

	/// <summary>
	/// A message of an iOS message store over its IOSSmsRecord; its attachments are in
	/// Attachments.
	/// </summary>
	internal class IOSSmsItem : BaseMsgItem<IOSSmsRecord>, IBaseIOSSmsItem, IMsgItem
	{
		/// <summary>
		/// The backup domain of the files under /var/mobile/.
		/// </summary>
		const string MediaDomain = "MediaDomain";

		readonly IBaseIOSSmsThread thread;
		readonly IOSSmsAttachmentList attachments;

		public IOSSmsItem(IBaseIOSSmsThread thread, IOSSmsRecord record) : base(record)
		{
			this.thread = thread;
			attachments = new IOSSmsAttachmentList();
		}

		public IBaseIOSSmsThread Thread
		{
			get { return thread; }
		}

		public IOSSmsAttachmentList Attachments
		{
			get { return attachments; }
		}

		IAttachmentList IMsgItem.Attachments
		{
			get { return attachments; }
		}

		public int Id
		{
			get { return Record.id; }
			set { Record.id = value; }
		}

		public int ThreadId
		{
			get { return Record.chat_id; }
			set { Record.chat_id = value; }
		}

		public SmsType SmsType
		{
			get { return Record.smstype; }
			set { Record.smstype = value; }
		}

		public string MimeType
		{
			get { return Record.mimeType; }
		}

		public byte[] Payload
		{
			get { return Record.payload; }
		}

		public byte[] AttachmentInfo
		{
			get { return Record.attachmentInfo; }
		}

		public byte[] AttributedBody
		{
			get { return Record.attributedBody; }
			set { Record.attributedBody = value; }
		}

		/// <summary>
		/// Maps a device path (/var/mobile/..., or ~/...) to the local file. With useHashFileName
		/// localRootPath is a backup folder, which keeps the file under the SHA-1 of
		/// "MediaDomain-Library/..." (in the id's two-letter sub-folder from iOS 10, at the top
		/// before); otherwise it is a copy of the SMS folder (/var/mobile/Library/SMS/). The
		/// extension is the path's; previews are not kept apart.
		/// </summary>
		public bool DevicePathToLocalPath(string localRootPath, string path, bool useHashFileName, bool isReceive, out string localPath, out string previewPath, out string extension, out bool needFlipPreview)
		{
			localPath = string.Empty;
			previewPath = string.Empty;
			needFlipPreview = false;
			extension = UnixPath.GetExtension(path ?? string.Empty).TrimStart('.');
			if (string.IsNullOrEmpty(localRootPath) || string.IsNullOrEmpty(path))
			{
				return false;
			}

			string relativePath = path;
			if (relativePath.StartsWith(IOSSMSDBGeneral.VarMobilePath))
			{
				relativePath = relativePath.Substring(IOSSMSDBGeneral.VarMobilePath.Length);
			}
			else if (relativePath.StartsWith("~/"))
			{
				relativePath = relativePath.Substring(2);
			}

			if (useHashFileName)
			{
				string fileId = HashHelper.ComputeSHA1(MediaDomain + "-" + relativePath, Encoding.UTF8, false);
				localPath = Path.Combine(localRootPath, fileId);
				if (!File.Exists(localPath))
				{
					localPath = Path.Combine(localRootPath, fileId.Substring(0, 2), fileId);
				}
			}
			else
			{
				string smsFolder = IOSSMSDBGeneral.VarSMSRootPath.Substring(IOSSMSDBGeneral.VarMobilePath.Length);
				if (relativePath.StartsWith(smsFolder))
				{
					relativePath = relativePath.Substring(smsFolder.Length);
				}
				localPath = Path.Combine(localRootPath, relativePath.Replace('/', Path.DirectorySeparatorChar));
			}
			return true;
		}
	}
}
