using ZALRELIN.Common;
using System.Threading;


namespace ZALRELIN.Device
{
    /// <summary>
    /// Base for item lists. It carries a change version and raises the change and commit events.
    /// </summary>
    public abstract class DataItemListInternal : IDataItemListInternal
    {
        protected int version = 0; 

#region IDataItemListInternal Members

        public abstract void ListRemove(IDataItem item);

        public int IncVersion()
        {
            // Atomic, so concurrent commits never lose an increment. Readers compare SyncVersion
            // to detect changes.
            return Interlocked.Increment(ref version);
        }

        public int SyncVersion
        {
            // Read without a barrier, so a reader on another thread may briefly see an older
            // value.
            get { return this.version; }
        }

#endregion

        #region Change

        public event DataItemChangeEventHandler ItemChanging;
        public event DataItemChangeEventHandler ItemChanged;
        public event DataItemCommitEventHandler ItemCommiting;
        public event DataItemCommitEventHandler ItemCommited;

        public void RaiseItemChanging(IDataItem row, DataItemAction action)
        {
            DataItemChangeEventArgs e = new DataItemChangeEventArgs(row, action);
            OnItemChanging(e);
        }

        public void RaiseItemChanged(IDataItem row, DataItemAction action)
        {
            DataItemChangeEventArgs e = new DataItemChangeEventArgs(row, action);
            OnItemChanged(e);
        }

        public void RaiseItemCommiting(IDataItem row, DataItemState state)
        {
            DataItemCommitEventArgs e = new DataItemCommitEventArgs(row, state);
            OnItemCommiting(e);
        }

        public void RaiseItemCommited(IDataItem row, DataItemState state)
        {
            DataItemCommitEventArgs e = new DataItemCommitEventArgs(row, state);
            OnItemCommited(e);
        }

        protected virtual void OnItemChanging(DataItemChangeEventArgs e)
        {
            // The handler is copied first so an unsubscribe on another thread cannot null it
            // between the check and the call.
            DataItemChangeEventHandler handler = this.ItemChanging;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnItemChanged(DataItemChangeEventArgs e)
        {
            DataItemChangeEventHandler handler = this.ItemChanged;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnItemCommiting(DataItemCommitEventArgs e)
        {
            DataItemCommitEventHandler handler = this.ItemCommiting;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnItemCommited(DataItemCommitEventArgs e)
        {
            DataItemCommitEventHandler handler = this.ItemCommited;
            if (handler != null)
                handler(this, e);
            // Each commit bumps the version after the handlers have run, even when there are none.
            this.IncVersion();
        }

        #endregion
    }
}
