using System;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Adds saving, clearing and save preparation on top of ReadSync.
	/// </summary>
	internal abstract class ReadWriteSync : ReadSync, IMobileWriteSync, IMobileListSync, IMobileSync, IMobileReadSync
	{
		public override MobileSyncSupports SyncSupports
		{
			get
			{
				return base.SyncSupports | MobileSyncSupports.Write;
			}
		}

		public virtual MobileSyncMethods SupportSyncMethods => MobileSyncMethods.ItemBased;

		protected abstract bool OnSave(AsyncTask task, object userState);

		public bool SyncSave(AsyncTask parentTask)
		{
			AsyncTask saveTask = GetSaveTask(null, null, null);
			if (parentTask != null)
			{
				return parentTask.ExecuteTask(saveTask);
			}
			return saveTask.Run();
		}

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

		internal AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			return new AsyncTask(SaveWork, itemCompleted, allCompleted, userState);
		}

		private bool SaveWork(AsyncTask task, object userState)
		{
			return OnSave(task, userState);
		}

		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			AsyncTask clearTask = new AsyncTask(ClearWork, null, completed, userState);
			clearTask.Start();
			return clearTask;
		}

		protected virtual bool ClearWork(AsyncTask task, object userState)
		{
			bool result = OnClear(task, userState);
			if (result)
			{
				syncState = SyncState.Completed;
				return result;
			}
			syncState = SyncState.Failed;
			return result;
		}

		protected virtual bool OnClear(AsyncTask task, object userState)
		{
			return true;
		}

		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			// Sync needs no preparation. Reinstall makes sure the data is loaded, skipping the
			// load if it already completed. Maintenance clears everything. Any other value throws.
			switch (purpose)
			{
			case PurposeOfPrepareSave.Sync:
				return new DummyAsyncTask(forSucceed: true, completed, userState);
			case PurposeOfPrepareSave.Reinstall:
				if (SyncState == SyncState.Completed)
				{
					return new DummyAsyncTask(forSucceed: true, completed, userState);
				}
				return Load(completed, userState);
			case PurposeOfPrepareSave.Maintenance:
				return ClearAll(completed, userState);
			default:
				throw new ArgumentOutOfRangeException("Purpose");
			}
		}

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			// Always returns null, for every purpose, so callers must allow for a null task.
			return null;
		}
	}
}
