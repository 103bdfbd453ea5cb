/*
 * Runs the background-task and sync-state layer through small subclasses that override OnLoad or
 * OnSave. Each test drives a load, save, cancel or mode change, then checks the completed-event
 * arguments, SyncState and SyncVersion. Several helpers block their work on a ManualResetEvent, so
 * the test can act while a task is still running and then release it. Every wait is bounded at
 * 5000 ms, so a hang fails the test instead of stalling it.
 */
using System;
using System.Threading;
using Xunit;
using ZALRELIN.Device.StandIn;
using ZALRELIN.Device;
using ZALRELIN.Device.Backup;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Tests
{
	public class TasksTests
	{
		/// <summary>
		/// Reader records which thread ran OnLoad and returns Succeed, so one instance can show
		/// both a successful and a failed load.
		/// </summary>
		class Reader : ReadSync
		{
			public bool Succeed = true;
			public int Thread;

			protected override bool OnLoad(AsyncTask task, object userState)
			{
				// Kept so the test can compare it with its own thread id and show that the load
				// ran on another thread.
				Thread = System.Threading.Thread.CurrentThread.ManagedThreadId;
				return Succeed;
			}
		}

		// A load runs off the calling thread, then its completed handler reports the result and
		// the object's state and version follow.
		[Fact]
		public void ReadSyncLoadsInBackgroundWithState()
		{
			var reader = new Reader();
			SyncCompletedEventArgs args = null;
			IAsyncTask task = reader.Load((s, e) => args = e, "us");
			Assert.True(task.WaitDone(5000));
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, reader.Thread);
			Assert.Equal(SyncResult.Success, args.Result);
			Assert.Equal("us", args.UserState);
			Assert.Equal(SyncState.Completed, reader.SyncState);
			Assert.Equal(1, reader.SyncVersion);

			// With Succeed false, the blocking SyncLoad returns false and the state becomes
			// Failed, yet SyncVersion still rises from 1 to 2, so a failed load counts as a new
			// version too.
			reader.Succeed = false;
			Assert.False(reader.SyncLoad(null));
			Assert.Equal(SyncState.Failed, reader.SyncState);
			Assert.Equal(2, reader.SyncVersion);
		}

		/// <summary>
		/// Work that throws ends as a Fail result instead of an escaping exception: Run returns
		/// false, ErrorCode is nonzero, and ErrorText carries the message, here the "disk gone"
		/// state passed to the work.
		/// </summary>
		[Fact]
		public void FailedWorkReportsFailureWithError()
		{
			SyncCompletedEventArgs args = null;
			var task = AsyncTask.NewTask<string>("t", (t, text) => throw new InvalidOperationException(text), "disk gone", (s, e) => args = e, null);
			Assert.False(task.Run());
			Assert.Equal(SyncResult.Fail, args.Result);
			Assert.False(args.IsSuccessCompleted);
			Assert.NotEqual(0, args.ErrorCode);
			Assert.Equal("disk gone", args.ErrorText);
		}

		/// <summary>
		/// Saver's OnLoad adds one item; OnSave signals Entered, blocks on Go, then fails the save
		/// when RunningIsCancelled is set.
		/// </summary>
		class Saver : ReadWriteSyncList<string>
		{
			public readonly ManualResetEvent Entered = new ManualResetEvent(false);
			public readonly ManualResetEvent Go = new ManualResetEvent(false);
			public bool SawCancel;

			protected override bool OnLoad(AsyncTask task, object userState)
			{
				Add("loaded");
				return true;
			}

			protected override bool OnSave(AsyncTask task, object userState)
			{
				Entered.Set();
				Go.WaitOne(5000);
				// Read on the save's own thread after the test has called Cancel, so this shows
				// that the flag reaches running work.
				SawCancel = AsyncTask.RunningIsCancelled;
				return !SawCancel;
			}
		}

		// A cancelled save ends with Cancel, and every item is told so.
		[Fact]
		public void CancelledSaveReportsCancelToEachItem()
		{
			var saver = new Saver();
			// The load leaves one item, "loaded"; adding "second" makes two, which is why two
			// per-item results are expected.
			Assert.True(saver.Load(null, null).WaitDone(5000));
			saver.Add("second");
			var results = new System.Collections.Generic.List<SyncResult>();
			SyncCompletedEventArgs all = null;
			IAsyncTask task = saver.Save((s, e) => all = e, (s, e) => results.Add(e.Result), null);
			// Waiting on Entered makes Cancel reach a save already inside OnSave rather than one
			// not yet started, and Go is set only after Cancel so OnSave sees the flag.
			Assert.True(saver.Entered.WaitOne(5000));
			task.Cancel();
			saver.Go.Set();
			// WaitDone returns false for a cancelled task, as it does for a failed one.
			Assert.False(task.WaitDone(5000));
			Assert.True(saver.SawCancel);
			Assert.Equal(SyncResult.Cancel, all.Result);
			Assert.Equal(2, results.Count);
			Assert.All(results, r => Assert.Equal(SyncResult.Cancel, r));
		}

		/// <summary>
		/// Loads is raised with Interlocked because OnLoad runs on a task thread.
		/// </summary>
		class Writer : ReadWriteSync
		{
			public int Loads;

			protected override bool OnLoad(AsyncTask task, object userState)
			{
				Interlocked.Increment(ref Loads);
				return true;
			}

			protected override bool OnSave(AsyncTask task, object userState)
			{
				return true;
			}
		}

		// Reinstall loads the data only when it is not loaded yet.
		[Fact]
		public void PrepareSaveReinstallLoadsOnlyOnce()
		{
			var writer = new Writer();
			// The first Reinstall prepare loads; the second finds the data loaded and skips
			// OnLoad, leaving Loads at 1, and the later SyncSave still succeeds.
			Assert.True(writer.PrepareSave(PurposeOfPrepareSave.Reinstall, null, null).WaitDone(5000));
			Assert.True(writer.PrepareSave(PurposeOfPrepareSave.Reinstall, null, null).WaitDone(5000));
			Assert.Equal(1, writer.Loads);
			Assert.True(writer.SyncSave(null));
		}

		class MobileReader : BaseMobileReadSync
		{
			protected override bool OnLoad(AsyncTask task, object userState)
			{
				return false;
			}
		}

		/// <summary>
		/// On a BaseMobileReadSync a failed load ends in FailedFlash rather than Failed, and the
		/// version still moves to 1.
		/// </summary>
		[Fact]
		public void BaseMobileReadSyncMarksFailedLoad()
		{
			var reader = new MobileReader();
			IAsyncTask task = reader.Load(null, null);
			Assert.False(task.WaitDone(5000));
			Assert.Equal(SyncState.FailedFlash, reader.SyncState);
			Assert.Equal(1, reader.SyncVersion);
		}

		/// <summary>
		/// Loads counts every call that reaches the LoadStat taking a load way, so the tests can
		/// tell a real load from a reused or skipped one.
		/// </summary>
		class Stats : IMobileWayStatistics
		{
			public readonly ManualResetEvent Go = new ManualResetEvent(false);
			public StatItem Item = new StatItem();
			public int Loads;

			public IStatItem StatItem => Item;

			public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
			{
				return LoadStat(MobileResLoadWay.DefaultOrRemote, completed, userState);
			}

			public IAsyncTask LoadStat(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
			{
				Interlocked.Increment(ref Loads);
				// The work blocks on Go, so the task stays running until the test sets it.
				var task = AsyncTask.NewTask("stat", t => Go.WaitOne(5000), completed, userState);
				task.Start();
				return task;
			}
		}

		// A second caller joins the load already running; both are called back, and once it is
		// over the next call loads again.
		[Fact]
		public void RunningStatLoadIsReused()
		{
			var stats = new Stats();
			int calls = 0;
			// Both calls arrive while the first task is blocked, so the second gets the same task
			// with its handler added: calls ends at 2 and Loads at 1, and only the call after
			// completion starts a new load, making Loads 2.
			IAsyncTask first = stats.LoadStat(SyncLoadKind.Always, (s, e) => Interlocked.Increment(ref calls), null);
			IAsyncTask second = stats.LoadStat(SyncLoadKind.Always, (s, e) => Interlocked.Increment(ref calls), null);
			Assert.Same(first, second);
			stats.Go.Set();
			Assert.True(first.WaitDone(5000));
			Assert.Equal(2, calls);
			Assert.Equal(1, stats.Loads);
			Assert.True(stats.LoadStat(SyncLoadKind.Always).WaitDone(5000));
			Assert.Equal(2, stats.Loads);
		}

		// WhenNeed loads counts only while they are dirty; a clean item completes at once.
		[Fact]
		public void WayStatWhenNeedSkipsCleanCounts()
		{
			var stats = new Stats();
			stats.Go.Set();
			// With the default StatItem the WhenNeed call loads (Loads 1); after StatItem(3, 100L)
			// is swapped in, Loads stays 1 and the handler still gets a success.
			Assert.True(stats.LoadStat(SyncLoadKind.WhenNeed, MobileResLoadWay.DefaultOrRemote, null, null).WaitDone(5000));
			Assert.Equal(1, stats.Loads);

			stats.Item = new StatItem(3, 100L);
			bool called = false;
			Assert.True(stats.LoadStat(SyncLoadKind.WhenNeed, MobileResLoadWay.DefaultOrRemote, (s, e) => called = e.IsSuccessCompleted, null).WaitDone(5000));
			Assert.True(called);
			Assert.Equal(1, stats.Loads);
		}

		// Reset forgets every count, books too, and bumps the version.
		[Fact]
		public void StatisticsResetClearsCounts()
		{
			// Before Reset, Sms holds 12 items of 3400 and Books holds 2 of 10; afterwards both
			// counts are -1, the Sms size is -1 and it is dirty, and the version is 1.
			var statistics = new Statistics(null);
			((StatItem)statistics.Sms).Assign(new StatItem(12, 3400L));
			((StatItem)statistics.Books).Assign(new StatItem(2, 10L));
			statistics.Reset();
			Assert.Equal(1, statistics.SyncVersion);
			Assert.Equal(-1, statistics.Sms.Count);
			Assert.Equal(-1L, statistics.Sms.Size);
			Assert.True(statistics.Sms.IsDirtied);
			Assert.Equal(-1, statistics.Books.Count);
		}

		// Nested backup mode leaves only once: the inner leave waits for the outer one, which runs
		// the backup. Through the stand-in phone's backup mode.
		[Fact]
		public void NestedBackupModeLeavesOnce()
		{
			var device = new StandInMobileDevice(new StandInDeviceBaseInfo(), DeviceCapacitabilities.None);
			var manager = (StandInBackupManager)device.BackupManager;
			int entered = 0, leaved = 0;
			manager.EnteredBackupMode += (s, e) => entered++;
			manager.LeavedBackupMode += (s, e) => leaved++;
			device.EnterBackupMode();
			device.EnterBackupMode();
			// While the outer mode is still held, the inner backup task does not finish within 100
			// ms; the single LeaveBackupMode(true) returns true, runs one backup and fires one
			// leave event.
			IAsyncTask inner = device.GetBackupTask(true, null, null);
			Assert.False(inner.WaitDone(100));
			Assert.True(manager.InBackupMode);
			Assert.True(device.LeaveBackupMode(true));
			Assert.True(inner.WaitDone(5000));
			Assert.Equal(1, manager.Backups);
			Assert.Equal(1, entered);
			Assert.Equal(1, leaved);
			Assert.False(manager.InBackupMode);
		}

		[Fact]
		public void NestedRestoreModeRestoresAtOutermostLeave()
		{
			var device = new StandInMobileDevice(new StandInDeviceBaseInfo(), DeviceCapacitabilities.None);
			var manager = (StandInRestoreManager)device.RestoreManager;
			int leaved = 0;
			manager.LeavedRestoreMode += (s, e) => leaved++;
			device.EnterRestoreMode();
			device.EnterRestoreMode();
			// After two enters, the first leave returns false and restores nothing; the second
			// returns true, restores once, commits and fires one leave event.
			Assert.False(device.LeaveRestoreMode());
			Assert.Equal(0, manager.Restores);
			Assert.True(device.LeaveRestoreMode());
			Assert.Equal(1, manager.Restores);
			Assert.True(manager.Committed);
			Assert.Equal(1, leaved);
			Assert.False(manager.InRestoreMode);
		}

		class Rec : DataRecord
		{
		}

		class Item : DataItem<Rec>
		{
		}

		/// <summary>
		/// ItemList's OnLoad blocks on Go, then clears the list before adding one Item, so a reload
		/// leaves one item rather than adding to the old ones.
		/// </summary>
		class ItemList : ReadSyncDataItemList<Item, IDataItem>
		{
			public readonly ManualResetEvent Go = new ManualResetEvent(false);
			public int Loads;

			protected override bool OnLoad(AsyncTask task, object userState)
			{
				Interlocked.Increment(ref Loads);
				Go.WaitOne(5000);
				ListClear();
				Add(new Item());
				return true;
			}
		}

		// A second Load joins the one running; once loaded, WhenNeed does not load again and the
		// counts come from the list.
		[Fact]
		public void RunningListLoadIsReused()
		{
			var list = new ItemList();
			int calls = 0;
			IAsyncTask first = list.Load(SyncLoadKind.Normal, MobileResLoadWay.DefaultOrRemote, (s, e) => Interlocked.Increment(ref calls), null);
			IAsyncTask second = list.Load(SyncLoadKind.Normal, MobileResLoadWay.DefaultOrRemote, (s, e) => Interlocked.Increment(ref calls), null);
			Assert.Same(first, second);
			list.Go.Set();
			Assert.True(first.WaitDone(5000));
			Assert.Equal(2, calls);
			Assert.Equal(SyncState.Completed, list.SyncState);

			// After a completed load, WhenNeed calls back without loading (calls 3, Loads 1), and
			// LoadStat then takes a clean count of 1 from the list.
			Assert.True(list.Load(SyncLoadKind.WhenNeed, MobileResLoadWay.DefaultOrRemote, (s, e) => Interlocked.Increment(ref calls), null).WaitDone(5000));
			Assert.Equal(3, calls);
			Assert.Equal(1, list.Loads);
			Assert.True(list.LoadStat(null, null).WaitDone(5000));
			Assert.Equal(1, list.StatItem.Count);
			Assert.False(list.StatItem.IsDirtied);
		}

		// An item's changes are accepted only when its task succeeds; the item is told its action.
		[Fact]
		public void SyncItemTaskAcceptsChangesOnSuccess()
		{
			// An Item just added to the list has the state Added; a task whose work returns false
			// leaves it Added and reports Fail, while one returning true sets it to Unchanged and
			// reports the Added action with the same item.
			var list = new DataItemList<Item, IDataItem>();
			var item = new Item();
			list.Add(item);
			SyncItemCompletedEventArgs args = null;
			var failing = new SyncItemAsyncTask((t, us) => false, null, null, null, (s, e) => args = e, item);
			Assert.False(failing.Run());
			Assert.Equal(DataItemState.Added, item.ItemState);
			Assert.Equal(SyncResult.Fail, args.Result);

			var task = new SyncItemAsyncTask((t, us) => true, null, null, null, (s, e) => args = e, item);
			Assert.True(task.Run());
			Assert.Equal(DataItemState.Unchanged, item.ItemState);
			Assert.Equal(SyncItemAction.Added, args.Action);
			Assert.Same(item, args.Item);
		}

		[Fact]
		public void UnknownLoadWayIncludesEveryWay()
		{
			// Unknown counts as including DefaultOrRemote, while the way cast from 1 does not
			// include it and is reported as excluding it.
			Assert.True(MobileResLoadWay.Unknown.IsUnknownOrInclude(MobileResLoadWay.DefaultOrRemote));
			Assert.False(((MobileResLoadWay)1).IsUnknownOrInclude(MobileResLoadWay.DefaultOrRemote));
			Assert.True(((MobileResLoadWay)1).IsExclude(MobileResLoadWay.DefaultOrRemote));
		}
	}
}
