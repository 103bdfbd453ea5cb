using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterCalls()
		{
			Commands["calls"] = Calls;
			Commands["android-calls"] = AndroidCalls;
			// Calls register only a restore path, with no delete or clear.
			Restorers["calls"] = RestoreCalls;
		}

		/// <summary>
		/// calls &lt;backup&gt;: each call of the call history (CallLogDB7 before iOS 8, CallLogDB8
		/// from 8), then the deleted handles (iOS 12 on).
		/// </summary>
		static int Calls(string[] args)
		{
			if (args.Length < 2)
				return Usage("calls <backup>");
			var storage = new IOSBackupStorage(args[1]);
			// The flag is false when only reading; RestoreCalls passes true for a target that may
			// lack the store.
			using (var db = CallLogDB.GetDB(storage, false))
			{
				if (!db.Exists)
				{
					Console.WriteLine("calls: no call history in " + args[1]);
					return 1;
				}
				foreach (var call in db.GetItems())
					Console.WriteLine("call {0}: {1}, name {2}, {3:yyyy-MM-dd HH:mm:ss}, {4}s, {5}, {6}, {7}{8}",
						call.id, call.number, call.contactName, call.time.ToLocalTime(), call.duration.TotalSeconds, CallTypeName(call.calltype),
						CallServiceName(call.extcalltype), call.serviceprovider, call.read ? ", read" : string.Empty);
				foreach (var handle in db.GetDeletedItems())
					Console.WriteLine("deleted handle: {0}, {1}", handle.number, CallServiceName(handle.extcalltype));
			}
			return 0;
		}

		/// <summary>
		/// android-calls &lt;file&gt;: each call of an Android call log database (table "calls").
		/// </summary>
		static int AndroidCalls(string[] args)
		{
			if (args.Length < 2)
				return Usage("android-calls <file>");
			if (!File.Exists(args[1]))
			{
				Console.WriteLine("android-calls: no such file " + args[1]);
				return 1;
			}
			using (var db = new AndroidCalllogDB(args[1], "calls", false))
			{
				foreach (var call in db.GetItems())
					Console.WriteLine("call {0}: {1}, name {2}, {3:yyyy-MM-dd HH:mm:ss}, {4}s, {5}{6}",
						call.id, call.number, call.contactName, call.time, call.duration.TotalSeconds, CallTypeName(call.calltype),
						call.IsRecovered ? ", deleted" : string.Empty);
			}
			return 0;
		}

		static string CallTypeName(CallType type)
		{
			switch (type)
			{
				case CallType.Incoming: return "incoming";
				case CallType.Outgoing: return "outgoing";
				case CallType.Missed: return "missed";
				case CallType.Rejected: return "not answered";
				case CallType.Blocked: return "blocked";
				default: return "unknown";
			}
		}

		static string CallServiceName(ExtCallType type)
		{
			switch (type)
			{
				case ExtCallType.Phone: return "phone";
				case ExtCallType.IncomingFaceTime: return "facetime";
				// An unnamed service prints its number, so a new value still shows up distinctly.
				default: return "service " + (int)type;
			}
		}

		/// <summary>
		/// restore calls &lt;from&gt; &lt;to&gt;: replaces the call history of the backup &lt;to&gt; (created
		/// where missing) with the calls of &lt;from&gt;.
		/// </summary>
		static int RestoreCalls(string from, string to)
		{
			var source = new IOSBackupStorage(from);
			var target = new IOSBackupStorage(to);
			var calls = new DataItemList<IOSCallItem, ICallItem>();
			// The source is read completely and then closed before the target is opened. A missing
			// source returns here, before the target is touched.
			using (var src = CallLogDB.GetDB(source, false))
			{
				if (!src.Exists)
				{
					Console.WriteLine("restore: no call history in " + from);
					return 1;
				}
				foreach (var record in src.GetItems().ToList())
				{
					var call = new IOSCallItem();
					call.Assign(new IOSCallItem(record));
					calls.Add(call);
				}
			}
			using (var dst = CallLogDB.GetDB(target, true))
			{
				// Clearing first makes this a replace, not a merge. Calls already in the target
				// are lost even if every write below fails.
				dst.ClearAll();
				int count = 0;
				foreach (var call in calls)
				{
					// Only writes that report more than zero rows count, so the message can show
					// fewer restored than read.
					if (dst.UpdateCallItem(call, null) > 0)
						count++;
				}
				// Nothing is committed until every call has been written.
				dst.Commit();
				Console.WriteLine("restored {0} of {1} calls", count, calls.Count);
			}
			return 0;
		}
	}
}
