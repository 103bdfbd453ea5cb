using System;

namespace ZALRELIN.Device
{
	public delegate void DataItemChangeEventHandler(object sender, DataItemChangeEventArgs e);

	public delegate void DataItemCommitEventHandler(object sender, DataItemCommitEventArgs e);

	/// <summary>
	/// An item is changing or has changed by the given action.
	/// </summary>
	public class DataItemChangeEventArgs : EventArgs
	{
		public DataItemChangeEventArgs(IDataItem item, DataItemAction action)
		{
			this.Item = item;
			this.Action = action;
		}

		public IDataItem Item { get; private set; }

		public DataItemAction Action { get; private set; }
	}

	/// <summary>
	/// An item's changes are being or have been committed; State is its state before the commit.
	/// </summary>
	public class DataItemCommitEventArgs : EventArgs
	{
		public DataItemCommitEventArgs(IDataItem item, DataItemState state)
		{
			this.Item = item;
			this.State = state;
		}

		public IDataItem Item { get; private set; }

		public DataItemState State { get; private set; }
	}
}
