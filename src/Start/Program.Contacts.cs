using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Contacts;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterContacts()
		{
			Commands["contacts"] = Contacts;
			Commands["android-contacts"] = AndroidContacts;
			// Contacts have a delete path only, with no restore or clear.
			Deleters["contacts"] = DeleteContact;
		}

		/// <summary>
		/// contacts &lt;backup&gt;: the accounts, the groups with their members, then each contact
		/// with its properties, groups and photo size.
		/// </summary>
		static int Contacts(string[] args)
		{
			if (args.Length < 2)
				return Usage("contacts <backup>");
			var storage = new IOSBackupStorage(args[1]);
			using (var db = new ContactDB(storage))
			{
				if (!db.Exists)
				{
					Console.WriteLine("contacts: no address book in " + args[1]);
					return 1;
				}
				foreach (var account in db.GetAccounts(SelectDataKind.All))
					Console.WriteLine("account {0}: {1}, type {2}, identifier {3}, account {4}", account.Id, account.Name, account.Type, account.exIdentify, account.AccountName);
				foreach (var group in db.GetGroups(SelectDataKind.All))
					Console.WriteLine("group {0}: {1}, store {2}, members {3}", group.Id, group.Name, group.StoreID, string.Join(" ", group.members));
				foreach (var contact in db.GetContacts(SelectDataKind.All))
				{
					var name = new ContactName(null, contact.First, contact.Middle, contact.Last, contact.Prefix, contact.Suffix);
					Console.WriteLine("contact {0}: {1}, organization {2}, department {3}, job {4}, store {5}, groups {6}, photo {7} bytes",
						contact.Id, name.Full, contact.org, contact.depart, contact.JobTitle, contact.storeId,
						string.Join(" ", db.GetGroupProperties(contact).Select(g => g.Id)),
						contact.PictureData == null ? 0 : contact.PictureData.Length);
					foreach (var p in db.GetNormalProperties(contact, PropertyKind.PhoneNumber))
						Console.WriteLine("  phone {0}: {1}", ContactLabel(p), p.Value);
					foreach (var p in db.GetNormalProperties(contact, PropertyKind.EmailAddress))
						Console.WriteLine("  email {0}: {1}", ContactLabel(p), p.Value);
					foreach (var p in db.GetNormalProperties(contact, PropertyKind.Url))
						Console.WriteLine("  url {0}: {1}", ContactLabel(p), p.Value);
					foreach (var p in db.GetAddressProperties(contact, PropertyKind.StreetAddress))
						Console.WriteLine("  address {0}: {1}, {2}, {3}, {4}, {5}, {6}", ContactLabel(p), p.Street, p.SubLocality, p.City, p.Province, p.PostalCode, p.Country);
					foreach (var p in db.GetIMProperties(contact, PropertyKind.IM))
						Console.WriteLine("  im {0}: {1} ({2})", ContactLabel(p), p.Value, p.ServiceProvider);
					foreach (var p in db.GetDateProperties(contact, PropertyKind.Date))
						Console.WriteLine("  date {0}: {1:yyyy-MM-dd}", ContactLabel(p), DateTimeUtils.DateTimeFrom2001(p.Value));
				}
			}
			return 0;
		}

		/// <summary>
		/// The label as the address book stores it turned into its name: a preset label
		/// ("_$!&lt;Mobile&gt;!$_") by its id, a custom one as written.
		/// </summary>
		static string ContactLabel(DBContactBasePropertyItem p)
		{
			// A custom label in Name comes first. Otherwise the stored label goes through the
			// label mapping. A result that parses as a whole number, such as "3", is a preset id
			// and is looked up in PropertyLabelMapping; any other text is returned as is.
			string name = p.Name ?? DBPropertyLabelMapping.GetLabelName(p.label);
			int id;
			if (int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
				return PropertyLabelMapping.GetLabelName((PropertyLabelId)id);
			return name;
		}

		/// <summary>
		/// delete contacts &lt;backup&gt; &lt;id&gt;: removes the contact through the iCloud delete path,
		/// writing its change entry and sequence number for the next sync.
		/// </summary>
		static int DeleteContact(string backup, string idText)
		{
			int id;
			// A non-numeric id gives usage text and exit code 2, before the backup is opened.
			if (!int.TryParse(idText, out id))
				return Usage("delete contacts <backup> <id>");
			var storage = new IOSBackupStorage(backup);
			using (var db = new ContactDB(storage))
			{
				if (!db.Exists)
				{
					Console.WriteLine("contacts: no address book in " + backup);
					return 1;
				}
				// All contacts are read to find one by Id, so the cost grows with the address
				// book.
				DBContactItem item = db.GetContacts(SelectDataKind.All).FirstOrDefault(c => c.Id == id);
				if (item == null)
				{
					Console.WriteLine("contacts: no contact " + id);
					return 1;
				}
				// The numbering follows a fixed pattern: prepare with the current number, then
				// delete and finish with the next one. For example, if the current number is 41,
				// the prepare step uses 41 and both Delete and EndDeliCloudRecord use 42.
				int seqnum = db.GetCurrentSeqNum();
				// If the prepare step fails, nothing has been deleted and the sequence number is
				// not advanced.
				if (!db.BeforeDeliCloudRecord(item.storeId, seqnum))
				{
					Console.WriteLine("contacts: could not prepare the delete of contact " + id);
					return 1;
				}
				seqnum++;
				bool deleted = db.Delete(new DeletedContact(item), seqnum);
				// This runs whether or not Delete succeeded, closing what BeforeDeliCloudRecord
				// opened.
				db.EndDeliCloudRecord(seqnum);
				Console.WriteLine(deleted ? "deleted contact {0}" : "contacts: contact {0} not deleted", id);
				return deleted ? 0 : 1;
			}
		}

		/// <summary>
		/// A contact read from the address book, as the delete path takes it.
		/// </summary>
		sealed class DeletedContact : IContactiCloud, IIntIdKeyDataItem
		{
			readonly DBContactItem item;

			public DeletedContact(DBContactItem item)
			{
				this.item = item;
			}

			public int Id { get { return item.Id; } }
			public string ExIdentify { get { return item.exIdentify; } }
			public int StoreId { get { return item.storeId; } }
			public string guid { get { return item.guid; } }
		}

		/// <summary>
		/// android-contacts &lt;file&gt;: the accounts, then each contact with its groups and
		/// properties, one property a line.
		/// </summary>
		static int AndroidContacts(string[] args)
		{
			if (args.Length < 2)
				return Usage("android-contacts <file>");
			// Unlike android-calls, this checks existence through the database object rather than
			// File.Exists.
			using (var db = new AndroidContactDB(args[1], false))
			{
				if (!db.Exists)
				{
					Console.WriteLine("android-contacts: no database " + args[1]);
					return 1;
				}
				foreach (var account in db.GetAccounts())
					Console.WriteLine("account {0}: {1}, type {2}", account.id, account.name, account.type);
				foreach (var contact in db.GetItems())
				{
					Console.WriteLine("contact {0}: {1}, starred {2}, groups {3}, photo {4} bytes, icon {5}",
						contact.id, contact.name.Full, contact.starred,
						string.Join(" ", contact.groups.Select(g => g.groupid)),
						contact.icondata == null ? 0 : contact.icondata.Length, contact.icon);
					// Each value passes through ToJoinString as a one-element sequence.
					// PrintContactLines then folds that text onto one line.
					PrintContactLines("number", contact.numbers.Select(v => new[] { v }.ToJoinString()));
					PrintContactLines("email", contact.emails.Select(v => new[] { v }.ToJoinString()));
					PrintContactLines("website", contact.websites.Select(v => new[] { v }.ToJoinString()));
					PrintContactLines("address", contact.address.Select(v => new[] { v }.ToJoinString()));
					PrintContactLines("im", contact.ims.Select(v => new[] { v }.ToJoinString()));
					PrintContactLines("organization", contact.organizations.Select(v => new[] { v }.ToJoinString()));
					PrintContactLines("nickname", contact.nicknames.Select(v => new[] { v }.ToJoinString()));
					PrintContactLines("note", contact.notes.Select(v => new[] { v }.ToJoinString()));
					PrintContactLines("date", contact.dates.Select(v => new[] { v }.ToJoinString()));
				}
			}
			return 0;
		}

		static void PrintContactLines(string kind, IEnumerable<string> values)
		{
			foreach (string value in values)
			{
				// A value keeps its own line breaks (Android's formatted address has them); its
				// lines are joined with spaces so each value prints on one line.
				string line = string.Join(" ", value.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
				// A value that is empty, or made only of line breaks, prints nothing.
				if (line.Length > 0)
					Console.WriteLine("  {0} {1}", kind, line);
			}
		}
	}
}
