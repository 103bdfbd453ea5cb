/*
 * An async task tied to one data item. On completion it accepts the item's pending changes when
 * the result is OK, then raises a per-item event carrying the item and its sync action. The action
 * is either passed in or derived from the item's state at construction.
 */
namespace ZALRELIN.Device
{
    using System;
    using ZALRELIN.Common;

    public class SyncItemAsyncTask : AsyncTask
    {
        SyncItemAction action;
        IDataItem dataItem;
        SyncItemCompletedHandler itemCompleted;

        public IDataItem DataItem
        {
            get { return this.dataItem; }
        }

        public SyncItemAction Action
        {
            get { return this.action; }
        }

        public event SyncItemCompletedHandler ItemCompleted
        {
            add { this.itemCompleted += value; }
            remove { this.itemCompleted -= value; }
        }

        public SyncItemAsyncTask(AsyncTaskWorkCallback workCallback, object workUserState, SyncCompletedHandler completed, object completeUserState, SyncItemCompletedHandler itemCompleted, SyncItemAction action, IDataItem dataItem)
            : base(workCallback, workUserState, completed, completeUserState)
        {
            this.itemCompleted = itemCompleted;
            this.action = action;
            this.dataItem = dataItem;
            this.SyncObject = this.dataItem;
        }

        public SyncItemAsyncTask(AsyncTaskWorkCallback workCallback, object workUserState, SyncCompletedHandler completed, object completeUserState, SyncItemCompletedHandler itemCompleted, IDataItem dataItem)
            : base(workCallback, workUserState, completed, completeUserState)
        {
            this.dataItem = dataItem;
            this.itemCompleted = itemCompleted;
            this.SyncObject = this.dataItem;
            if (dataItem != null)
            {
                // NewItem maps to Added, RemoveItem to Removed and UpdateItem to Synced; any other
                // state, or a null item, leaves action at its default value.
                switch (dataItem.ItemState)
                {
                    case DataItemState.NewItem:
                        this.action = SyncItemAction.Added;
                        break;
                    case DataItemState.RemoveItem:
                        this.action = SyncItemAction.Removed;
                        break;
                    case DataItemState.UpdateItem:
                        this.action = SyncItemAction.Synced;
                        break;
                }
            }
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            // Changes are accepted before the base completion runs, so its Completed handlers
            // already see the item accepted; results other than OK leave pending changes in place.
            if (this.dataItem != null && e.Result == SyncResult.OK)
                this.dataItem.AcceptChanges();

            base.OnCompleted(e);

            // ItemCompleted fires after the base completion and carries the completion's user
            // state, result and error details, together with this item and its action.
            if (this.itemCompleted != null)
                this.itemCompleted(this, new SyncItemCompletedEventArgs(e.UserState, this.dataItem, e.Result, e.ErrorCode, e.ErrorText, this.action));
        }
    }
}
