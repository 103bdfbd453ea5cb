using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base.Photos
{
	/// <summary>
	/// An album of PhotoDB5.GetAlbums over its record; Id is the album's uid, IntId its Z_PK.
	/// </summary>
	internal class IOSPhotoFolder : DataItem<IOSPhotoFolderRecord>, IBaseIOSPhotoFolder
	{
		public IOSPhotoFolder(IOSPhotoFolderRecord record)
			: base(record)
		{
		}

		public object Id
		{
			get { return Record.uid; }
		}

		public int IntId
		{
			get { return Record.id; }
		}

		public string Title
		{
			get { return Record.title; }
		}

		public MediaFolderCategory Category
		{
			get { return Record.category; }
		}

		public string KeyPhotoId
		{
			get { return Record.keyPhotoId; }
			set { Record.keyPhotoId = value; }
		}
	}

	/// <summary>
	/// A favourite album of PhotoDB5.GetFavoriteAlbums over its record; Id is the album's uid
	/// (a memory's ZUUID), IntId its id.
	/// </summary>
	internal class IOSFavoriteFolder : DataItem<IOSFavoriteFolderRecord>, IBaseIOSFavoriteFolder, IObjectIdKeyDataItem
	{
		public IOSFavoriteFolder(IOSFavoriteFolderRecord record)
			: base(record)
		{
		}

		public object Id
		{
			get { return Record.uid; }
		}

		public int IntId
		{
			get { return Record.id; }
		}

		public string Title
		{
			get { return Record.title; }
		}

		public FavoriteSubClass SubClass
		{
			get { return Record.subClass; }
		}

		public string KeyPhotoId
		{
			get { return Record.keyPhotoId; }
			set { Record.keyPhotoId = value; }
		}
	}

	/// <summary>
	/// A photo over its record; the record's times are seconds since 2001.
	/// </summary>
	internal class IOSPhoto : DataItem<IOSPhotoRecord>, IPhoto
	{
		public IOSPhoto(IOSPhotoRecord record)
			: base(record)
		{
		}

		public string Title
		{
			get { return Record.title; }
		}

		public string FileName
		{
			get { return Record.filename; }
		}

		public string Path
		{
			get { return Record.path; }
		}

		public string Extension
		{
			get { return Record.extension; }
		}

		public string MimeType
		{
			get { return Record.mimetype; }
		}

		public long Size
		{
			get { return Record.filesize; }
		}

		public DateTime AddedTime
		{
			get { return DateTimeUtils.DateTimeFrom2001(Record.addeddbTime); }
		}

		public DateTime ModifiedTime
		{
			get { return DateTimeUtils.DateTimeFrom2001(Record.datemodified); }
		}

		public StoreMedium StoreMedium
		{
			get { return Record.storeMedium; }
		}

		public MediaAttributes Attributes
		{
			get { return Record.attrs; }
		}

		public MediaType MediaType
		{
			get { return Record.mediaType; }
		}

		IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
		{
			throw new NotImplementedException();
		}
	}
}
