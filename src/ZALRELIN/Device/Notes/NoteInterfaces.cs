using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	/// <summary>
	/// A folder of media or notes: its title, category and kind.
	/// </summary>
	public interface IBaseFolder : ITitledObject
	{
		MediaFolderCategory Category { get; }
		MediaFolderKind Kind { get; }
	}

	/// <summary>
	/// A notes folder (see Base.BaseNoteFolder&lt;T&gt;); the store sets Id when it adds the folder.
	/// </summary>
	public interface INoteFolder : IBaseFolder, IRWIntIdKeyDataItem, IRecoveryDataItem, IMobileItemSync
	{
		int ParentId { get; }
		INoteItemList Items { get; }
	}

	/// <summary>
	/// The notes of a folder.
	/// </summary>
	public interface INoteItemList : IEnumerable<INoteItem>
	{
		int Count { get; }
	}

	/// <summary>
	/// One note (see Base.BaseNoteItem&lt;T&gt;); a store trims Title and Content when it adds the note.
	/// </summary>
	public interface INoteItem : ITitledObject, IIntIdKeyDataItem, IDataItem, IRecoveryDataItem, IMobileItemSync
	{
		new string Title { get; set; }
		string Content { get; set; }
		string Snippet { get; }
		DateTime ModifiedTime { get; }
		int FolderId { get; }
		IEnumerable<INoteAttachment> Attachments { get; }
	}

	/// <summary>
	/// A file attached to a note (see Base.BaseNoteAttachment&lt;T&gt;).
	/// </summary>
	public interface INoteAttachment : IFileMedia, IIntIdKeyDataItem
	{
	}
}
