using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterKik()
		{
			Commands["kik"] = Kik;
			Deleters["kik"] = DeleteKik;
			Clearers["kik"] = ClearKik;
		}

		/// <summary>
		/// kik &lt;backup&gt;: the account, each chat with its members and messages, and the messages'
		/// attachments (KikDB).
		/// </summary>
		static int Kik(string[] args)
		{
			if (args.Length < 2)
				return Usage("kik <backup>");
			using (var db = OpenKik(args[1], "kik"))
			{
				if (db == null)
					return 1;
				var account = db.GetAccount();
				Console.WriteLine("account: " + account.userName + " " + account.email + " " + account.phoneNumber + " "
					+ account.firstName + " " + account.lastName + " " + account.loginTime.ToString("yyyy-MM-dd HH:mm:ss"));
				foreach (var record in db.GetThreads())
				{
					var thread = new KikThread(record);
					Console.WriteLine("chat: " + thread.Id + " \"" + thread.ChatName + "\" members=" + StringUtils.Join(",", thread.NumberInfos)
						+ " messages=" + db.GetChatMsgCount(thread.Id));
					foreach (var msg in db.GetItems(thread))
					{
						var item = new KikMsgItem(msg);
						Console.WriteLine("message: " + item.Time.ToString("yyyy-MM-dd HH:mm:ss") + " "
							+ (item.SendState == SmsSendState.Sent ? "sent" : "received") + " " + (item.Number ?? "-") + " " + item.Body);
						foreach (var attachment in db.GetAttachments(item))
							Console.WriteLine("attachment: " + attachment.fileName + " " + attachment.mimeType + " " + attachment.fileSize);
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// delete kik &lt;backup&gt; &lt;chat id&gt;: deletes the chat's messages and their attachments
		/// through UpdateThread.
		/// </summary>
		static int DeleteKik(string path, string id)
		{
			int chatId;
			if (!int.TryParse(id, out chatId))
				return Usage("delete kik <backup> <chat id>");
			using (var db = OpenKik(path, "delete kik"))
			{
				if (db == null)
					return 1;
				var threads = new DataItemList<KikThread, IKikThread>();
				foreach (var record in db.GetThreads())
				{
					if (record.id == chatId)
						threads.ListAdd(new KikThread(record));
				}
				if (threads.Count == 0)
				{
					Console.WriteLine("delete kik: no chat " + id);
					return 1;
				}
				threads.AcceptChanges();
				var thread = threads[0];
				thread.Delete();
				db.BeginUpdate();
				db.UpdateThread(thread);
				db.EndUpdate();
			}
			Console.WriteLine("deleted kik chat " + id);
			return 0;
		}

		/// <summary>
		/// clear kik &lt;backup&gt;: empties the chats, messages and attachments through ClearAll.
		/// </summary>
		static int ClearKik(string path)
		{
			using (var db = OpenKik(path, "clear kik"))
			{
				if (db == null)
					return 1;
				db.BeginUpdate();
				db.ClearAll();
				db.EndUpdate();
			}
			Console.WriteLine("cleared kik");
			return 0;
		}

		/// <summary>
		/// The account's kik.sqlite in the backup; null, after saying so, when there is none.
		/// </summary>
		static KikDB OpenKik(string path, string command)
		{
			var db = new KikDB(new IOSBackupStorage(path), false);
			if (!db.Exists)
			{
				Console.WriteLine(command + ": no Kik data in " + path);
				db.Dispose();
				return null;
			}
			return db;
		}
	}
}
