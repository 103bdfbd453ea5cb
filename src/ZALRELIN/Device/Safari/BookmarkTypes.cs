namespace ZALRELIN.Device
{
	/// <summary>
	/// A Safari bookmark or bookmark folder (see Base.BaseBookmark&lt;T&gt;).
	/// </summary>
	public interface IBookmark : IRWIntIdKeyDataItem, IRenamableTitledObject, IThumbnailMedia, IMobileItemSync
	{
		int ParentId { get; }
		string Url { get; }
		int ChildrenCount { get; }
		Base.BookmarkType Type { get; }
		Base.BookmarkKind Kind { get; }
		Base.BookmarkDB.specialtype SpecialType { get; }
		int Position { get; }
		bool Read { get; }
	}
}

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The type column of the bookmarks table.
	/// </summary>
	public enum BookmarkType
	{
		Bookmark = 0,
		Folder = 1,
	}

	/// <summary>
	/// BookmarksBar for the special folders (favorites, reading list, frequently visited sites).
	/// </summary>
	public enum BookmarkKind
	{
		Normal = 0,
		BookmarksBar = 1,
	}
}
