using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// The state of an item in its list (see DataItem&lt;T&gt;.ItemState). A flags enum, so that a mask
	/// of states can be tested with one AND. The files name each state in several ways; the names
	/// of one state share its value, so that one state compares equal everywhere.
	/// </summary>
	[Flags]
	public enum DataItemState
	{
		/// <summary>Not in a list, or holding no record at all.</summary>
		Detached = 1,

		/// <summary>The current record is the accepted one.</summary>
		Unchanged = 2,
		Exists = Unchanged,
		Exist = Unchanged,
		ExistItem = Unchanged,
		Literal = Unchanged,
		Read = Unchanged,

		/// <summary>A current record with no accepted original.</summary>
		Added = 4,
		New = Added,
		NewItem = Added,
		Inserted = Added,
		Insert = Added,
		InsertItem = Added,
		Add = Added,
		Create = Added,
		Created = Added,

		/// <summary>An accepted original with no current record.</summary>
		Deleted = 8,
		Delete = Deleted,
		DeleteItem = Deleted,
		Removed = Deleted,
		RemoveItem = Deleted,

		/// <summary>A current record that differs from the accepted original.</summary>
		Modified = 16,
		Modify = Modified,
		Update = Modified,
		Updated = Modified,
		UpdateItem = Modified,
		Changed = Modified,
		Dirtied = Modified,
		Fake = Modified,
	}

	/// <summary>
	/// Whether a record exists in its store or was found deleted and brought back.
	/// </summary>
	[Flags]
	public enum RecoveryDataItemState
	{
		Exist = 0,
		Deleted = 1,
		Recovered = 2,
		RecoveredDisconnect = 4,
		RecoveredEmpty = 8,
		RecoveredNew = 16,
	}

	/// <summary>
	/// The action an item change event reports.
	/// </summary>
	public enum DataItemAction
	{
		None = 0,
		Add,
		Change,
		Delete,
		AcceptChanges,
		RejectChanges,
		SetAdded,
		ImportFromDB,
	}
}
