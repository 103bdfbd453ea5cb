using ZALRELIN.Common;
using System;
namespace ZALRELIN.Device.Base
{
	public class BaseAttachmentRecord: DataRecord
	{
		public string path;
		/// <summary>
		/// The file name.
		/// this field can be used to show to end user.
		/// </summary>
		public string fileName;
		
		/// <summary>
		/// the file extension.
		/// this field can be used to transfer with system
		/// </summary>
		public string extension;
		
		/// <summary>
		/// this field should be trimed with client side.
		/// </summary>
		public string mimeType;
		
		public string title;
		
		/// <summary>
		/// image thumbnail  video, audio specified.
		/// 
		/// </summary>
		public BaseAttachmentData data;
		
		public DateTime createTime;
		
		public DateTime modifiedTime;
		
		public long fileSize;
		
		public MediaType mediaType;
		
		public StoreMedium storeMedium;
		
		public MediaAttributes attributes;
		
		public TimeSpan duration;
		
		/// <summary>
		/// Cleans the name and keeps at most its last 100 characters so the extension survives. A
		/// missing MIME type is taken from the extension, and MediaType.None from the MIME type.
		/// </summary>
		public void From(string title, string fileName, string mimeType, MediaType mediaType)
		{
			if(!string.IsNullOrEmpty(fileName))
			{
				fileName = System.IO.UnixPath.ReplaceFileNameInvalidChars(fileName, ' ');
				if (fileName.Length > 100) {
					fileName = fileName.Substring(fileName.Length - 100, 100);
				}
			}
			var ext = System.IO.UnixPath.GetExtension(fileName).TrimStart(new char[] {'.'});
			if (string.IsNullOrEmpty(mimeType))
				mimeType = ZALRELIN.Common.MimeTypes.MimeTypeByExtension(ext);
			if (mediaType == MediaType.None)
				mediaType = MediaTypeHelper.MediaTypeByMimeType(mimeType);
			this.title = title;
			this.fileName = fileName;
			this.mediaType = mediaType;
			this.mimeType = mimeType;
			this.extension = ext;
		}
		
		/// <summary>
		/// Fills the record from a path alone: title and name are the cleaned file name, times are
		/// now and the size is 0. The path field keeps the path as given, not the cleaned one.
		/// </summary>
		public void From(string filePath)
		{
			var path = System.IO.UnixPath.ReplacePathInvalidChars(filePath, ' ');
			this.title = System.IO.UnixPath.GetFileName(path);
			this.fileName = System.IO.UnixPath.GetFileName(path);
			this.path = filePath;
			var ext = System.IO.UnixPath.GetExtension(path).TrimStart(new char[] {'.'});
			this.extension = ext;
			this.mimeType = ZALRELIN.Common.MimeTypes.MimeTypeByExtension(ext);
			this.mediaType = MediaTypeHelper.MediaTypeByMimeType(this.mimeType);
			this.modifiedTime = DateTime.Now;
			this.createTime = this.modifiedTime;
			this.fileSize = 0;
		}
	}
}
