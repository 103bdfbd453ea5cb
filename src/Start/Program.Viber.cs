using System;
using System.Collections.Generic;
using System.Globalization;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterViber()
		{
			Commands["viber"] = Viber;
			Deleters["viber"] = DeleteViber;
			// Viber has delete and clear paths, but no restore.
			Clearers["viber"] = ClearViber;
		}

		/// <summary>
		/// viber &lt;backup&gt;: chats with their messages and attachments, the call log and the
		/// contacts of the chats' members with their numbers.
		/// </summary>
		static int Viber(string[] args)
		{
			if (args.Length < 2)
				return Usage("viber <backup>");
			using (var db = OpenViber(args[1]))
			{
				if (db == null)
					return 1;
				// Member contact ids are kept in first-seen order. Zero, negative and repeated ids
				// are skipped.
				var contactIds = new List<int>();
				foreach (var thread in ReadViberThreads(db))
				{
					var members = new List<string>();
					foreach (MsgNumber number in thread.NumberInfos)
					{
						members.Add(number.Number + " " + number.Name);
						if (number.Id > 0 && !contactIds.Contains(number.Id))
							contactIds.Add(number.Id);
					}
					Console.WriteLine("chat {0}: {1} [{2}] members: {3}; messages: {4}", thread.Id, thread.DisplayName, thread.ChatType == SmsChatType.Group ? "group" : "single",
						string.Join(", ", members.ToArray()), db.GetChatMsgCount(thread.Id));
					foreach (var item in thread.Items)
					{
						Console.WriteLine("  message {0}: {1} {2} {3} {4}: {5}", item.Id, ViberDate(item.Time),
							item.SendState == SmsSendState.Received ? "received" : "sent", item.Number, item.ContactName, item.Body);
						foreach (var attachment in item.Attachments)
							Console.WriteLine("    attachment {0}: {1} {2} {3} bytes", attachment.Id, attachment.Title, attachment.MimeType, attachment.Size);
					}
				}
				foreach (var call in db.GetCallLogs())
				{
					Console.WriteLine("call {0}: {1} {2} {3} {4}s {5}", call.id, call.number, call.contactName, ViberDate(call.time),
						call.duration.TotalSeconds, ViberCallType(call.calltype));
				}
				foreach (int id in contactIds)
				{
					var contact = db.GetContactInfo(id);
					if (contact == null)
						continue;
					var numbers = new List<string>();
					// Only contacts found by GetContactInfo print; a missing one is skipped.
					foreach (var property in db.GetNormalProperties(contact))
						numbers.Add(property.lable + " " + property.number);
					Console.WriteLine("contact {0}: {1} numbers: {2}", contact.id, contact.uid, string.Join(", ", numbers.ToArray()));
				}
			}
			return 0;
		}

		/// <summary>
		/// delete viber &lt;backup&gt; &lt;id&gt;: deletes the chat of that id with its messages and
		/// attachments; call:&lt;id&gt; deletes that call of the call log.
		/// </summary>
		static int DeleteViber(string backup, string id)
		{
			using (var db = OpenViber(backup))
			{
				if (db == null)
					return 1;
				// The prefix matches without regard to case. "call:7" deletes call 7, while a
				// plain "7" deletes chat 7.
				if (id.StartsWith("call:", StringComparison.OrdinalIgnoreCase))
				{
					// A non-numeric id makes int.Parse throw, and Main reports that with exit code
					// 1.
					int callId = int.Parse(id.Substring(5), CultureInfo.InvariantCulture);
					var calls = new DataItemList<IOSCallItem, ICallItem>();
					foreach (var record in db.GetCallLogs())
					{
						if (record.id == callId)
							calls.ListAdd(new IOSCallItem(record));
					}
					if (calls.Count == 0)
					{
						Console.WriteLine("viber: no call " + callId);
						return 1;
					}
					// The steps run in this order: the item joins the list, changes are accepted,
					// Delete marks it, and the write happens between BeginUpdate and EndUpdate.
					calls.AcceptChanges();
					calls[0].Delete();
					db.BeginUpdate();
					db.UpdateCallItem(calls[0]);
					db.EndUpdate();
					Console.WriteLine("deleted call " + callId);
					return 0;
				}
				int chatId = int.Parse(id, CultureInfo.InvariantCulture);
				var threads = new DataItemList<ViberThread, IViberThread>();
				// Every chat is loaded with its messages and attachments before the one to delete
				// is picked.
				foreach (var thread in ReadViberThreads(db))
				{
					if (thread.Id == chatId)
						threads.ListAdd(thread);
				}
				if (threads.Count == 0)
				{
					Console.WriteLine("viber: no chat " + chatId);
					return 1;
				}
				threads.AcceptChanges();
				threads[0].Delete();
				db.BeginUpdate();
				db.UpdateItem(threads[0]);
				db.EndUpdate();
				Console.WriteLine("deleted chat " + chatId);
			}
			return 0;
		}

		/// <summary>
		/// clear viber &lt;backup&gt;: empties the chats, messages, attachments and the call log.
		/// </summary>
		static int ClearViber(string backup)
		{
			using (var db = OpenViber(backup))
			{
				if (db == null)
					return 1;
				db.BeginUpdate();
				// The clear runs inside BeginUpdate and EndUpdate, like the deletes above.
				db.ClearAll();
				db.EndUpdate();
				Console.WriteLine("cleared viber");
			}
			return 0;
		}

		static ViberDB OpenViber(string backup)
		{
			var db = new ViberDB(new IOSBackupStorage(backup), false);
			if (!db.Exists)
			{
				db.Dispose();
				Console.WriteLine("viber: no Viber database in " + backup);
				return null;
			}
			return db;
		}

		/// <summary>
		/// The chats as items, each with its messages and their attachments.
		/// </summary>
		static List<ViberThread> ReadViberThreads(ViberDB db)
		{
			var threads = new List<ViberThread>();
			foreach (var record in db.GetThreads())
				threads.Add(new ViberThread(record));
			foreach (var thread in threads)
			{
				var items = new List<ViberMsgItem>();
				foreach (var record in db.GetItems(thread))
					items.Add(new ViberMsgItem(record));
				foreach (var item in items)
				{
					// An AttachmentId of 0 marks a message with no attachments, so no lookup is
					// made for it.
					if (item.AttachmentId != 0)
					{
						foreach (var attachment in db.GetAttachments(item))
							item.AddAttachment(attachment);
					}
					// A message joins its chat only after its attachments are attached.
					thread.Items.Add(item);
				}
			}
			return threads;
		}

		static string ViberCallType(CallType type)
		{
			switch (type)
			{
				// Viber calls use the CallIn, CallOut, MissCall and CancelCallOut values, not the
				// ones CallTypeName handles.
				case CallType.CallIn:
					return "incoming";
				case CallType.CallOut:
					return "outgoing";
				case CallType.MissCall:
					return "missed";
				case CallType.CancelCallOut:
					return "cancelled";
				default:
					return "unknown";
			}
		}

		static string ViberDate(DateTime time)
		{
			// The time is printed as stored, without local conversion, in a locale-independent
			// form.
			return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}
}
