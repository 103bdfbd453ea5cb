using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterWhatsapp()
		{
			Commands["whatsapp"] = Whatsapp;
			Commands["android-whatsapp"] = AndroidWhatsapp;
			Restorers["whatsapp"] = RestoreWhatsapp;
		}

		/// <summary>
		/// whatsapp &lt;backup&gt;: the chats, messages and attachments of WhatsappMsgDB, then the
		/// contacts of WhatsappContactDB.
		/// </summary>
		static int Whatsapp(string[] args)
		{
			if (args.Length < 2)
				return Usage("whatsapp <backup>");
			var storage = new IOSBackupStorage(args[1]);
			// The backup file itself is checked before WhatsappMsgDB is opened. AndroidWhatsapp
			// checks db.Exists instead.
			if (!File.Exists(storage.GetBackupFilePath(IOSBackupFileIds.WhatsAppMsgDB)))
			{
				Console.WriteLine("whatsapp: no WhatsApp data in " + args[1]);
				return 1;
			}
			string contactDBPath;
			using (var db = new WhatsappMsgDB(storage, false))
			{
				PrintWhatsapp(db, LoadWhatsapp(db));
				// The contact store is found through the message store, so its path is read before
				// the message store is disposed.
				contactDBPath = db.ContactDBPath;
			}
			using (var contacts = new WhatsappContactDB(contactDBPath, storage.ProductVersion, false))
			{
				// A backup without a contact store still prints its chats and returns 0.
				if (contacts.Exists)
				{
					foreach (var contact in contacts.GetItems())
						Console.WriteLine("contact " + contact.id + " | " + contact.fullname + " | " + contact.phonenumber + " | " + contact.whatsappid + " | " + contact.statetext);
				}
			}
			return 0;
		}

		/// <summary>
		/// android-whatsapp &lt;file&gt;: the chats, messages and media paths of an Android msgstore.db.
		/// </summary>
		static int AndroidWhatsapp(string[] args)
		{
			if (args.Length < 2)
				return Usage("android-whatsapp <file>");
			using (var db = new AndroidWhatsappMsgDB(args[1], false))
			{
				if (!db.Exists)
				{
					Console.WriteLine("android-whatsapp: no such file: " + args[1]);
					return 1;
				}
				PrintWhatsapp(db, LoadWhatsapp(db));
			}
			return 0;
		}

		/// <summary>
		/// restore whatsapp &lt;from&gt; &lt;to&gt;: the chats of one backup written into another's
		/// store (created when missing) through UpdateThread and UpdateItem, after ClearAll.
		/// </summary>
		static int RestoreWhatsapp(string from, string to)
		{
			var source = new IOSBackupStorage(from);
			var target = new IOSBackupStorage(to);
			int messages = 0;
			WhatsappThreadList threads;
			if (!File.Exists(source.GetBackupFilePath(IOSBackupFileIds.WhatsAppMsgDB)))
			{
				Console.WriteLine("restore: no WhatsApp data in " + from);
				return 1;
			}
			using (var db = new WhatsappMsgDB(source, false))
			{
				// All chats, messages and attachments are in memory and the source is closed
				// before the target is opened and cleared.
				threads = LoadWhatsapp(db);
			}
			using (var db = new WhatsappMsgDB(target, false))
			{
				db.BeginUpdate();
				db.ClearAll();
				foreach (IWhatsappThread thread in threads)
				{
					db.UpdateThread(thread);
					// The cast holds because LoadWhatsapp fills the list only with WhatsappThread
					// objects.
					foreach (IWhatsappMsgItem item in ((WhatsappThread)thread).Items)
					{
						db.UpdateItem(item);
						messages++;
					}
				}
				db.EndUpdate();
			}
			Console.WriteLine("restored " + threads.Count + " chats, " + messages + " messages");
			return 0;
		}

		/// <summary>
		/// The chats of a store with their messages and attachments, new in their lists.
		/// </summary>
		static WhatsappThreadList LoadWhatsapp(IWhatsappMsgDB db)
		{
			var threads = new WhatsappThreadList();
			// Each result is copied into a list before it is walked. Every query on db has then
			// finished before the nested GetItems or GetAttachments query on the same db starts.
			foreach (var record in new List<BaseWhatsappMsgThreadRecord>(db.GetThreads()))
			{
				var thread = new WhatsappThread(record);
				threads.ListAdd(thread);
				foreach (var msgRecord in new List<BaseWhatsappMessageRecord>(db.GetItems(thread)))
				{
					var item = new WhatsappMsgItem(thread, msgRecord);
					thread.Items.ListAdd(item);
					foreach (var attachment in new List<BaseWhatsappMsgAttachmentRecord>(db.GetAttachments(item)))
						item.Attachments.ListAdd(new WhatsappAttachment(attachment));
				}
			}
			return threads;
		}

		/// <summary>
		/// A chat's parties: each number, with its contact name when it has one.
		/// </summary>
		static string WhatsappMembers(MsgNumberList numbers)
		{
			// A number without a contact name shows alone, one with a name as the number, a space
			// and the name. Entries are joined by ", ", and an empty list gives "".
			var parts = new List<string>();
			foreach (MsgNumber number in numbers)
				parts.Add(string.IsNullOrEmpty(number.ContactName) ? number.Number : number.Number + " " + number.ContactName);
			return string.Join(", ", parts);
		}

		/// <summary>
		/// The threads must be WhatsappThread objects whose items are WhatsappMsgItem, as
		/// LoadWhatsapp makes them; the typed foreach loops cast each one.
		/// </summary>
		static void PrintWhatsapp(IWhatsappMsgDB db, WhatsappThreadList threads)
		{
			foreach (WhatsappThread thread in threads)
			{
				Console.WriteLine("chat " + thread.Id + " | " + thread.ContactJID + " | " + thread.ChatName + " | "
					+ (thread.ChatType == SmsChatType.Group ? "group" : "single") + " | members: " + WhatsappMembers(thread.NumberInfos)
					+ " | messages: " + db.GetMsgCount(thread.Id));
				foreach (WhatsappMsgItem item in thread.Items)
				{
					Console.WriteLine("  message " + item.Id + " | " + item.Time.ToString("yyyy-MM-dd HH:mm:ss") + " | "
						+ (item.SendState == SmsSendState.Received ? "received" : "sent") + " | " + item.Number + " | " + item.MsgType + " | " + item.Body);
					foreach (WhatsappAttachment attachment in item.Attachments)
						Console.WriteLine("    attachment " + attachment.FileName + " | " + attachment.MediaType + " | " + attachment.Size + " | " + attachment.Path + " | " + attachment.LocalPath);
				}
			}
		}
	}
}
