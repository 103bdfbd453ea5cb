using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>IOS备忘录附件项的基类。</summary>
	public abstract class BaseIOSNoteAttachment<T> : BaseNoteAttachment<T>, IIOSNoteAttachment where T : BaseIOSNoteAttachmentRecord, new()
	{
		private int noteid;
		private int folderid;

		/// <summary>
		/// Held on this object rather than in Record, so these ids are not part of the saved record
		/// data.
		/// </summary>
		public int NoteFolderId
		{
			get { return folderid; }
			set { folderid = value; }
		}

		public int NoteItemId
		{
			get { return noteid; }
			set { noteid = value; }
		}

		public string UID
		{
			get { return this.Record.uid; }
			set { this.Record.uid = value; }
		}

		/// <summary>构造 <see cref="BaseIOSNoteAttachment{T}"/> 类的新实例。</summary>
		public BaseIOSNoteAttachment()
		{
		}

		/// <summary>使用给定的文件名，构造 <see cref="BaseIOSNoteAttachment{T}"/> 类的新实例。</summary>
		/// <param name="fileName">要附加的文件。</param>
		public BaseIOSNoteAttachment(string fileName)
			: base(fileName) { }

		/// <summary>使用给定的记录，构造 <see cref="BaseIOSNoteAttachment{T}"/> 子类的新实例。</summary>
		/// <param name="record">依赖的数据记录。</param>
		public BaseIOSNoteAttachment(T record)
			: base(record) { }

	}

	/// <summary>IOS备忘录附件的记录。</summary>
	public class BaseIOSNoteAttachmentRecord : BaseNoteAttachmentRecord
	{
		public string folder;
		public string thumbname;
		public int width;
		public int height;
		public string utitype;
		public string uid;
		public int duration;

		public BaseIOSNoteAttachmentRecord() { }

		/// <summary>
		/// Builds a record for an attachment that is being added. thumbuid becomes the uid.
		/// </summary>
		public BaseIOSNoteAttachmentRecord(INoteAttachment attachment, string thumbuid, string foldername, int attachmentid)
		{
			id = attachmentid;
			thumbname = attachment.FileName;
			folder = foldername;
			uid = thumbuid;
			Size = attachment.Size;
			// Path, name, extension and MIME type are only set when the attachment has a file
			// name; otherwise they keep their defaults.
			if (!string.IsNullOrEmpty(attachment.FileName))
			{
				// The path joins the Notes media directory, the folder name and the file name,
				// using Unix separators for the device.
				Path = System.IO.UnixPath.Combine("/var/mobile/Applications/group.com.apple.notes/Media", folder, attachment.FileName);
				FileName = attachment.FileName;
				Extension = System.IO.UnixPath.GetExtensionWithoutDot(attachment.FileName);
				MimeType = MimeTypes.MimeTypeByExtension(attachment.Extension);
			}
			Title = attachment.Title;
			// The UTI and MediaType are taken from the source attachment's Extension and MimeType,
			// not from the values just set on this record.
			utitype = MimeTypes.UTIByExtension(attachment.Extension);
			MediaType = MediaTypeHelper.MediaTypeByMimeType(attachment.MimeType);
		}

		public void SetThumbProperty(IFileProvider source)
		{
			// Only pictures have their dimensions read; other media keep width and height at 0.
			if (MediaType == MediaType.Picture)
			{
				// The image is disposed after reading, but the stream from OpenRead is not
				// disposed here.
				using (var image = System.Drawing.Image.FromStream(source.OpenRead(System.IO.FileOptions.Asynchronous)))
				{
					height = image.Height;
					width = image.Width;
				}
			}
		}

	}

	/// <summary>
	/// IOS备忘录缩略图的记录
	/// </summary>
	public class BaseIOSNoteAttachmentThumbnailRecord : DataRecord
	{
		public int id;
		public int attachmentid;
		public string typename;
		public string thumbname;
		public int height;
		public int width;

		public BaseIOSNoteAttachmentThumbnailRecord() { }
	}
}
