namespace ZALRELIN.Device
{
	/// <summary>
	/// One record tracked through its edits (see DataItem&lt;T&gt;).
	/// </summary>
	public interface IDataItem
	{
		void Attach(IDataItemListInternal owner);
		void AcceptChanges();
		void RejectChanges();
		void Delete();
		void SetModified();
		object Record { get; }
		object OriginalRecord { get; }
		DataItemState ItemState { get; }
	}

	/// <summary>
	/// An item whose record may have been recovered from deleted data.
	/// </summary>
	public interface IRecoveryDataItem
	{
		RecoveryDataItemState RecoveryState { get; }
	}

	public interface IIntIdKeyDataItem
	{
		int Id { get; }
	}

	/// <summary>
	/// An item whose int id the store assigns when it inserts the item.
	/// </summary>
	public interface IRWIntIdKeyDataItem : IIntIdKeyDataItem, IDataItem
	{
		new int Id { get; set; }
	}

	public interface IRWLongIdKeyDataItem
	{
		long Id { get; set; }
	}

	public interface IStringIdKeyDataItem
	{
		string Id { get; }
	}

	public interface IObjectIdKeyDataItem
	{
		object Id { get; }
	}
}
