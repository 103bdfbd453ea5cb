using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterLine()
		{
			Commands["line"] = Line;
			Deleters["line"] = DeleteLine;
			Clearers["line"] = ClearLine;
		}

		/// <summary>
		/// line &lt;backup&gt;: the chats, messages and attachments of the account's Line.sqlite.
		/// </summary>
		static int Line(string[] args)
		{
			if (args.Length < 2)
				return Usage("line <backup>");
			using (var db = OpenLine(args[1]))
			{
				if (db == null)
					return 1;
				foreach (LineThread thread in LoadLine(db))
				{
					Console.WriteLine("chat " + thread.Id + " | " + thread.UID + " | " + thread.ChatName + " | "
						+ (thread.ChatType == SmsChatType.Group ? "group" : "single") + " | messages: " + db.GetChatMsgCount(thread.Id));
					foreach (LineMsgItem item in thread.Items)
					{
						Console.WriteLine("  message " + item.Id + " | " + item.Time.ToString("yyyy-MM-dd HH:mm:ss") + " | "
							+ (item.SendState == SmsSendState.Received ? "received" : "sent") + " | " + item.Number + " | " + item.ContactName + " | " + item.Body);
						if (item.Record.isAttachment)
						{
							foreach (var attachment in db.GetAttachments(item))
								Console.WriteLine("    attachment " + attachment.fileName + " | " + attachment.mediaType + " | " + attachment.fileSize + " | " + attachment.localpath);
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// delete line &lt;backup&gt; &lt;id&gt;: the chat with that id and its messages, through UpdateItem.
		/// </summary>
		static int DeleteLine(string backup, string id)
		{
			using (var db = OpenLine(backup))
			{
				if (db == null)
					return 1;
				var threads = LoadLine(db);
				threads.AcceptChanges();
				foreach (LineThread thread in threads)
				{
					if (thread.Id.ToString() == id)
					{
						thread.Delete();
						db.BeginUpdate();
						db.UpdateItem(thread);
						db.EndUpdate();
						Console.WriteLine("deleted chat " + id);
						return 0;
					}
				}
			}
			Console.WriteLine("delete line: no chat " + id);
			return 1;
		}

		/// <summary>
		/// clear line &lt;backup&gt;: the store's ClearAll.
		/// </summary>
		static int ClearLine(string backup)
		{
			using (var db = OpenLine(backup))
			{
				if (db == null)
					return 1;
				db.BeginUpdate();
				db.ClearAll();
				db.EndUpdate();
			}
			Console.WriteLine("cleared line");
			return 0;
		}

		/// <summary>
		/// The backup's Line store, or null (with a line that says so) when it has none.
		/// </summary>
		static LineDB OpenLine(string backup)
		{
			var db = new LineDB(new IOSBackupStorage(backup), false);
			if (!db.Exists)
			{
				db.Dispose();
				Console.WriteLine("line: no Line database in " + backup);
				return null;
			}
			return db;
		}

		/// <summary>
		/// The chats of a store with their messages.
		/// </summary>
		static LineThreadList LoadLine(LineDB db)
		{
			var threads = new LineThreadList();
			foreach (var record in new List<BaseLineChatRecord>(db.GetThreads()))
			{
				var thread = new LineThread(record);
				threads.ListAdd(thread);
				foreach (var msgRecord in new List<BaseLineMessageRecord>(db.GetItems(thread)))
					thread.Items.ListAdd(new LineMsgItem(thread, msgRecord));
			}
			return threads;
		}
	}
}
