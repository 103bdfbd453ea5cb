namespace ZALRELIN.Device
{
	/// <summary>
	/// The side of an item list that its items call (see DataItemListInternal).
	/// </summary>
	public interface IDataItemListInternal
	{
		void ListRemove(IDataItem item);
		int IncVersion();
		int SyncVersion { get; }
		void RaiseItemChanging(IDataItem row, DataItemAction action);
		void RaiseItemChanged(IDataItem row, DataItemAction action);
		void RaiseItemCommiting(IDataItem row, DataItemState state);
		void RaiseItemCommited(IDataItem row, DataItemState state);
	}

	/// <summary>
	/// A list of data items and its change events (see DataItemList&lt;T, TI&gt;).
	/// </summary>
	public interface IDataItemList
	{
		event DataItemChangeEventHandler ItemChanging;
		event DataItemChangeEventHandler ItemChanged;
		event DataItemCommitEventHandler ItemCommiting;
		event DataItemCommitEventHandler ItemCommited;
	}
}
