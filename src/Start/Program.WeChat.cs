using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterWeChat()
		{
			Commands["wechat"] = WeChat;
			Restorers["wechat"] = RestoreWeChat;
		}

		/// <summary>
		/// wechat &lt;backup&gt;: the account, each chat with its messages and their attachments, then
		/// the contacts (WeChatMsgDB, WeChatContactDB).
		/// </summary>
		static int WeChat(string[] args)
		{
			if (args.Length < 2)
				return Usage("wechat <backup>");
			var storage = new IOSBackupStorage(args[1]);
			// The source backup is opened with false here and in RestoreWeChat, and the restore
			// target with true.
			using (var db = new WeChatMsgDB(storage, false))
			{
				if (!db.Exists)
				{
					Console.WriteLine("wechat: no WeChat data in " + args[1]);
					return 1;
				}
				var account = db.GetCurrentAccount();
				Console.WriteLine("account: " + account.id + " " + account.number + " " + account.name);
				foreach (var record in db.GetThreads())
				{
					var thread = new WeChatThread(record);
					Console.WriteLine("chat: " + thread.Id + " \"" + thread.ChatName + "\" messages=" + db.GetChatMsgCount(thread.Id));
					foreach (var msg in db.GetItems(thread))
					{
						var item = new WeChatMsgItem(msg, thread.Id);
						// Any SendState other than Sent is printed as received, and a null Number
						// as "-".
						Console.WriteLine("message: " + item.Time.ToString("yyyy-MM-dd HH:mm:ss") + " "
							+ (item.SendState == SmsSendState.Sent ? "sent" : "received") + " "
							+ (item.Number ?? "-") + " " + item.MsgType.ToMsgType() + " " + item.Body);
						foreach (var attachment in db.GetAttachments(item))
						{
							// Attachments with neither a file name nor a media type are skipped.
							if (!string.IsNullOrEmpty(attachment.fileName) || attachment.mediaType != MediaType.None)
								Console.WriteLine("attachment: " + attachment.fileName + " " + attachment.mimeType + " " + attachment.path);
						}
					}
				}
			}
			using (var contacts = new WeChatContactDB(storage, false))
			{
				foreach (var contact in contacts.GetItems())
				{
					Console.WriteLine("contact: " + contact.username + " " + contact.wechatid + " \"" + contact.name + "\" " + contact.alias + " " + contact.type);
				}
			}
			return 0;
		}

		/// <summary>
		/// restore wechat &lt;from&gt; &lt;to&gt;: replaces the chats and contacts of the account in
		/// &lt;to&gt; by those of &lt;from&gt;, through UpdateThread, UpdateItem and ClearAll. &lt;to&gt; must
		/// hold WeChat's account and its databases: the code creates only the chat tables.
		/// </summary>
		static int RestoreWeChat(string from, string to)
		{
			var source = new IOSBackupStorage(from);
			var target = new IOSBackupStorage(to);
			// Everything from the source is read into memory and its databases are closed before
			// the target is opened. Clearing the target therefore never cuts short the reading,
			// even when from and to are the same backup.
			var threads = new DataItemList<WeChatThread, IWeChatThread>();
			var contacts = new List<WeChatContactItem>();
			using (var db = new WeChatMsgDB(source, false))
			{
				if (!db.Exists)
				{
					Console.WriteLine("restore wechat: no WeChat data in " + from);
					return 1;
				}
				foreach (var record in db.GetThreads())
				{
					var thread = new WeChatThread(record);
					threads.Add(thread);
					foreach (var msg in db.GetItems(thread))
						thread.Items.Add(new WeChatMsgItem(msg, thread.Id));
				}
			}
			using (var db = new WeChatContactDB(source, false))
			{
				foreach (var record in db.GetItems())
					contacts.Add(new WeChatContactItem(record));
			}

			int messages = 0;
			using (var db = new WeChatMsgDB(target, true))
			{
				// When the target has no WeChat data, nothing has been written yet.
				if (!db.Exists)
				{
					Console.WriteLine("restore wechat: no WeChat data in " + to);
					return 1;
				}
				db.BeginUpdate();
				// The target's chats are replaced, not merged: ClearAll runs inside the update,
				// before any chat is written.
				db.ClearAll();
				foreach (var thread in threads)
				{
					// Each chat is written before its own messages.
					db.UpdateThread(thread);
					foreach (IWeChatMsgItem item in thread.Items)
					{
						db.UpdateItem(item);
						messages++;
					}
				}
				db.EndUpdate();
				db.Commit();
			}
			// Contacts are written only after the messages have been committed. A failure from
			// here on leaves the new chats with the old contacts.
			using (var db = new WeChatContactDB(target, true))
			{
				db.BeginUpdate();
				db.ClearAll();
				foreach (var contact in contacts)
					db.UpdateItem(contact);
				db.EndUpdate();
				db.Commit();
			}
			Console.WriteLine("restored wechat: " + threads.Count + " chats, " + messages + " messages, " + contacts.Count + " contacts");
			return 0;
		}
	}
}
