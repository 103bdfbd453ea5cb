using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.SMS;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterMessages()
		{
			Commands["sms"] = Sms;
			Commands["android-sms"] = AndroidSms;
			Restorers["sms"] = RestoreSms;
		}

		/// <summary>
		/// sms &lt;backup&gt;: each thread with its numbers, then its messages and their attachments,
		/// from the store SMSDB6.Create picks by the backup's iOS version.
		/// </summary>
		static int Sms(string[] args)
		{
			if (args.Length < 2)
				return Usage("sms <backup>");
			var storage = new IOSBackupStorage(args[1]);
			using (var db = SMSDB6.Create(storage, false))
			{
				if (!db.Exists)
				{
					Console.WriteLine("sms: no message store in " + args[1]);
					return 1;
				}
				Console.WriteLine("threads {0}, messages {1}", db.GetThreadCount(), db.GetMsgCount());
				foreach (IOSSmsThread thread in ReadSmsThreads(db, storage))
				{
					Console.WriteLine("thread {0}: {1}, numbers {2}, names {3}, chat name {4}, messages {5}",
						thread.Id, thread.ChatIdentifier, string.Join(" ", thread.Numbers),
						string.Join(" ", thread.Names.Select(n => n.Name)), thread.ChatName, thread.MessageCount);
					foreach (IOSSmsItem item in thread.Items)
					{
						Console.WriteLine("  message {0}: {1}, {2}, {3}, {4}: {5}", item.Id, SmsTime(item.Time),
							item.Record.isfromme ? "sent" : "received", item.Number, SmsTypeName(item.SmsType), item.Body);
						foreach (IOSSmsAttachment attach in item.Attachments)
							Console.WriteLine("    attachment {0}, {1}, {2} bytes, {3}", attach.FileName, attach.MimeType, attach.Size, attach.LocalPath);
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// The threads of the store with their messages and each message's attachments, whose
		/// files are looked up in the backup.
		/// </summary>
		static IOSSmsThreadList ReadSmsThreads(ISMSDB db, IIOSBackupStorage storage)
		{
			var threads = new IOSSmsThreadList(HasTelephony(storage));
			foreach (var record in db.GetThreads())
				threads.ListAdd(new IOSSmsThread(record));
			foreach (IOSSmsThread thread in threads)
			{
				foreach (var record in db.GetItems(thread))
				{
					var item = new IOSSmsItem(thread, record);
					thread.Items.ListAdd(item);
					foreach (var attach in db.GetAttachments(item, storage.FullName, true))
						item.Attachments.ListAdd(new IOSSmsAttachment(item, attach));
				}
			}
			return threads;
		}

		static bool HasTelephony(IIOSBackupStorage storage)
		{
			return storage.ProductType == null || storage.ProductType.StartsWith("iPhone", StringComparison.OrdinalIgnoreCase);
		}

		static string SmsTypeName(SmsType type)
		{
			switch (type)
			{
				case SmsType.SMS: return "SMS";
				case SmsType.MMS: return "MMS";
				case SmsType.iMessage: return "iMessage";
				default: return "unknown";
			}
		}

		/// <summary>
		/// An Android message's type (1 inbox to 5 failed), which the reader keeps as the send state.
		/// </summary>
		static string SendStateName(SmsSendState state)
		{
			switch (state)
			{
				case SmsSendState.Received: return "received";
				case SmsSendState.Sent: return "sent";
				case SmsSendState.Unsend: return "draft";
				case SmsSendState.Sending: return "outbox";
				case SmsSendState.Failed: return "failed";
				default: return "unknown";
			}
		}

		static string SmsTime(DateTime time)
		{
			return time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// restore sms &lt;from&gt; &lt;to&gt;: empties the target's message store (creating it from iOS 5
		/// on) and writes each thread, its messages and their file attachments through the store's
		/// Update calls; the attachment files go along.
		/// </summary>
		static int RestoreSms(string from, string to)
		{
			var source = new IOSBackupStorage(from);
			var target = new IOSBackupStorage(to);
			IOSSmsThreadList threads;
			using (var db = SMSDB6.Create(source, false))
			{
				if (!db.Exists)
				{
					Console.WriteLine("sms: no message store in " + from);
					return 1;
				}
				threads = ReadSmsThreads(db, source);
			}

			var list = new IOSSmsThreadList(HasTelephony(target));
			int messages = 0;
			using (var db = OpenSmsStore(target))
			{
				db.BeginUpdate();
				db.ClearAll();
				foreach (IOSSmsThread sourceThread in threads)
				{
					var thread = new IOSSmsThread((IOSThreadRecord)sourceThread.Record.Clone());
					list.Add(thread);
					foreach (IOSSmsItem sourceItem in sourceThread.Items)
					{
						var item = new IOSSmsItem(thread, (IOSSmsRecord)sourceItem.Record.Clone());
						thread.Items.Add(item);
						// Text parts are in the body already; only files are attachments.
						foreach (IOSSmsAttachment sourceAttach in sourceItem.Attachments)
						{
							if (!string.IsNullOrEmpty(sourceAttach.Path))
								item.Attachments.Add(new IOSSmsAttachment(item, (IOSAttachmentRecord)sourceAttach.Record.Clone()));
						}
					}
					db.UpdateThread(thread);
					foreach (IOSSmsItem item in thread.Items)
					{
						db.UpdateMsg(item);
						messages++;
						foreach (IOSSmsAttachment attach in item.Attachments)
						{
							db.UpdateAttachment(attach);
							CopySmsAttachment(attach, target);
						}
					}
				}
				db.EndUpdate();
			}
			Console.WriteLine("restored {0} threads, {1} messages", list.Count, messages);
			return 0;
		}

		/// <summary>
		/// The target's message store for writing: SMSDB6 or SMSDB5 create it where it is
		/// missing; the iOS 4 store must exist.
		/// </summary>
		static ISMSDB OpenSmsStore(IIOSBackupStorage storage)
		{
			var version = storage.ProductVersion;
			if (version.Major >= 6)
				return new SMSDB6(storage, true);
			var path = storage.GetBackupFilePath(IOSBackupFileIds.SMSDB);
			if (version.Major == 5)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				return new SMSDB5(path, version, true);
			}
			return new SMSDB4(path, version);
		}

		/// <summary>
		/// Copies the attachment's local file to where the target backup keeps its device path.
		/// </summary>
		static void CopySmsAttachment(IOSSmsAttachment attach, IIOSBackupStorage target)
		{
			string source = attach.LocalPath;
			string path = attach.Path;
			if (string.IsNullOrEmpty(source) || !File.Exists(source) || string.IsNullOrEmpty(path) || !path.StartsWith(IOSSMSDBGeneral.VarMobilePath))
				return;
			string destination = target.GetBackupFilePath(target.GetBackupFileId("MediaDomain", path.Substring(IOSSMSDBGeneral.VarMobilePath.Length)));
			Directory.CreateDirectory(Path.GetDirectoryName(destination));
			File.Copy(source, destination, true);
		}

		/// <summary>
		/// android-sms &lt;file&gt;: each thread with its numbers, then its SMS and MMS messages and
		/// the MMS parts.
		/// </summary>
		static int AndroidSms(string[] args)
		{
			if (args.Length < 2)
				return Usage("android-sms <file>");
			using (var db = new AndroidSMSDB(args[1], false))
			{
				if (!db.Exists)
				{
					Console.WriteLine("android-sms: no database " + args[1]);
					return 1;
				}
				Console.WriteLine("threads {0}, messages {1}", db.ThreadCount, db.MsgCount);
				foreach (var record in db.GetThreads().ToList())
				{
					var thread = new BaseSmsThread<BaseSmsThreadRecord>(record);
					Console.WriteLine("thread {0}: numbers {1}, messages {2}", thread.Id, string.Join(" ", thread.Numbers), record.msgcount);
					foreach (var item in db.GetItems(thread))
					{
						Console.WriteLine("  message {0}: {1}, {2} {3}, {4}: {5}", item.id, SmsTime(item.time), SmsTypeName(item.smstype), SendStateName(item.sendstate), item.number, item.body);
						if (item.parts == null)
							continue;
						foreach (var part in item.parts)
							Console.WriteLine("    part {0}, {1}, {2}: {3}", part._id, part.ct, part.name, part.text ?? part._data);
					}
				}
			}
			return 0;
		}
	}
}
