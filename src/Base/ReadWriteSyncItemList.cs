using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Adds saving on top of the read-only list; the save result can be reported per item.
	/// </summary>
	internal abstract class ReadWriteSyncItemList<T, TI> : ReadSyncDataItemList<T, TI>, IMobileWriteSync, IMobileListSync, IMobileSync, IMobileReadSync where T : IDataItem, TI
	{
		public override MobileSyncSupports SyncSupports
		{
			get
			{
				// Adds the write flag to the read flag from the base class.
				return base.SyncSupports | MobileSyncSupports.Write;
			}
		}

		public virtual MobileSyncMethods SupportSyncMethods => MobileSyncMethods.ItemBased;

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			AsyncTask saveTask = GetSaveTask(allCompleted, itemCompleted, userState);
			saveTask.Start();
			return saveTask;
		}

		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
			return Save(callback, null, userState);
		}

		public virtual AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			return new AsyncTask(SaveWork, itemCompleted, allCompleted, userState);
		}

		private bool SaveWork(AsyncTask task, object userState)
		{
			bool saved = OnSave(task, userState);
			// A failed save counts as Cancel rather than Fail when the task was cancelled.
			SyncResult syncResult = saved ? SyncResult.Success : (task.IsCancelled ? SyncResult.Cancel : SyncResult.Fail);
			// Per-item reports are made only when userState carries a SyncItemCompletedHandler;
			// every item then gets the overall result, not a result of its own.
			if (userState is SyncItemCompletedHandler syncItemCompletedHandler)
			{
				using (IEnumerator<TI> enumerator = GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						T item = (T)enumerator.Current;
						SyncItemAction syncItemAction;
						// The action is taken from the item state after OnSave ran, so an OnSave
						// that resets item states changes what is reported.
						switch (item.ItemState)
						{
						case DataItemState.Created:
							syncItemAction = SyncItemAction.Create;
							break;
						case DataItemState.Dirtied:
							syncItemAction = SyncItemAction.Update;
							break;
						case DataItemState.Removed:
							syncItemAction = SyncItemAction.Remove;
							break;
						default:
							syncItemAction = SyncItemAction.None;
							break;
						}
						SyncItemCompletedEventArgs e = new SyncItemCompletedEventArgs(userState, item, syncResult, task.ErrorCode, task.ErrorText, syncItemAction);
						syncItemCompletedHandler(task, e);
					}
					return saved;
				}
			}
			return saved;
		}

		protected virtual bool OnSave(AsyncTask task, object userState)
		{
			return false;
		}
	}
}
