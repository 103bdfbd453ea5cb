using System;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Tests
{
	public class ContactsTests
	{
		static void Exec(string path, string sql)
		{
			using (var db = new SqliteHelper(path))
				db.ExecuteNonQuery(sql);
		}

		static object Scalar(string path, string sql)
		{
			using (var db = new SqliteHelper(path))
				return db.ExecuteScalar(sql);
		}

		/// <summary>
		/// An address book with its images (and, when accounts is set, the accounts database),
		/// holding the columns the version's queries select: an iCloud contact Anna (1) in group
		/// Friends with each kind of property and a photo, and a local contact Carl (2).
		/// </summary>
		static string MakeAddressBook(TestBackup backup, string version, bool accounts)
		{
			// The major version picks the columns: ExternalSyncTag from 5, PreviousFamilyName from
			// 9, and guid with the change-sequence columns from 10.
			int major = new Version(version).Major;
			string book = backup.FilePath("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb");
			// The anniversary value; it prints as 2020-06-15.
			double date = new DateTime(2020, 6, 15, 12, 0, 0, DateTimeKind.Utc).ToEpoch2001();
			// The expected lines show each property number as one kind: 3 phone, 4 email, 22 url,
			// 5 address, 13 im, 12 date. Built-in labels print lowercased ("mobile", "home"), a
			// custom label such as "Gym" as written. Address and IM values live in
			// ABMultiValueEntry, keyed by ABMultiValueEntryKey, which is why their value is NULL.
			// The sequence number 41 is the one the 10.3 delete builds on.
			Exec(book, @"
CREATE TABLE ABStore (ROWID INTEGER PRIMARY KEY, Name, ExternalIdentifier, Type, ConstraintsPath, ExternalModificationTag, AccountID" + (major >= 5 ? ", ExternalSyncTag" : "") + @");
CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY, First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate, ModificationDate, ExternalIdentifier, StoreID, DisplayName, ExternalModificationTag, ExternalUUID, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, PersonLink, ImageURI, IsPreferredName"
				+ (major >= 9 ? ", PreviousFamilyName" : "") + (major >= 10 ? ", guid" : "") + @");
CREATE TABLE ABGroup (ROWID INTEGER PRIMARY KEY, Name, ExternalIdentifier, StoreID, ExternalUUID, ExternalModificationTag);
CREATE TABLE ABGroupMembers (UID INTEGER PRIMARY KEY, group_id, member_type, member_id);
CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id, property, identifier, label, value);
CREATE TABLE ABMultiValueLabel (value);
CREATE TABLE ABMultiValueEntry (parent_id, key, value);
CREATE TABLE ABMultiValueEntryKey (value);
CREATE TABLE ABPersonChanges (record, type, ExternalIdentifier, StoreID" + (major >= 10 ? ", sequence_number, guid, Changes" : "") + @");
CREATE TABLE ABPersonBasicChanges (record);
CREATE TABLE ABPersonFullTextSearch_content (docid);
CREATE TABLE ABPersonFullTextSearch_docsize (docid);
CREATE TABLE ABPersonSearchKey (person_id);
CREATE TABLE ClientSequence (sequence_number, client_identifier);
CREATE TABLE ClientCursor (store_id, client_identifier);
CREATE TABLE _SqliteDatabaseProperties (key, value);
INSERT INTO ABStore (ROWID, Name, Type) VALUES (1, 'Local', 0);
INSERT INTO ABStore (ROWID, Name, ExternalIdentifier, Type, AccountID) VALUES (2, 'iCloud', 'store-ext', 4, 1);
INSERT INTO ABPerson (ROWID, First, Last, Organization, Department, JobTitle, ExternalIdentifier, StoreID) VALUES (1, 'Anna', 'Berg', 'Acme', 'Lab', 'Engineer', 'ext-1', 2);
INSERT INTO ABPerson (ROWID, First, StoreID) VALUES (2, 'Carl', 1);
INSERT INTO ABGroup (ROWID, Name, StoreID) VALUES (1, 'Friends', 2);
INSERT INTO ABGroupMembers (group_id, member_type, member_id) VALUES (1, 0, 1);
INSERT INTO ABMultiValueLabel (rowid, value) VALUES (1, '_$!<Mobile>!$_'), (2, '_$!<Home>!$_'), (3, '_$!<Anniversary>!$_'), (4, 'Gym');
INSERT INTO ABMultiValueEntryKey (rowid, value) VALUES (1, 'Street'), (2, 'City'), (3, 'ZIP'), (4, 'Country'), (5, 'service'), (6, 'username');
INSERT INTO ABMultiValue (UID, record_id, property, identifier, label, value) VALUES
 (1, 1, 3, 0, 1, '+1 555 0100'), (2, 1, 4, 0, 2, 'anna@example.com'), (3, 1, 22, 0, 4, 'https://example.com'),
 (4, 1, 5, 0, 2, NULL), (5, 1, 13, 0, 2, NULL), (6, 1, 12, 0, 3, " + date.ToString(System.Globalization.CultureInfo.InvariantCulture) + @");
INSERT INTO ABMultiValueEntry (parent_id, key, value) VALUES (4, 1, 'Main St 1'), (4, 2, 'Springfield'), (4, 3, '12345'), (4, 4, 'USA'), (5, 5, 'Skype'), (5, 6, 'anna.b');
INSERT INTO ABPersonBasicChanges (record) VALUES (1);
INSERT INTO ClientCursor (store_id, client_identifier) VALUES (2, 'com.apple.icloud.sync');
INSERT INTO _SqliteDatabaseProperties (key, value) VALUES ('__CPRecordSequenceNumber', 41);");
			// Only the 10.3 book gets a guid; the delete test expects it in the change row.
			if (major >= 10)
				Exec(book, "UPDATE ABPerson SET guid = 'guid-1', PreviousFamilyName = 'Old' WHERE ROWID = 1");
			// The 4-byte thumbnail of contact 1 prints as "photo 4 bytes"; Carl has none and
			// prints 0 bytes.
			Exec(backup.FilePath("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb"), @"
CREATE TABLE ABThumbnailImage (record_id, format, data);
CREATE TABLE ABFullSizeImage (record_id, data);
INSERT INTO ABThumbnailImage (record_id, format, data) VALUES (1, 0, x'01020304');");
			if (accounts)
			{
				// ABAccount's identifier names the child account. Its parent's description,
				// "iCloud account", is what the store's line prints. Without the accounts database
				// (4.3) that part stays empty.
				Exec(book, "CREATE TABLE ABAccount (ROWID INTEGER PRIMARY KEY, AccountIdentifier); INSERT INTO ABAccount VALUES (1, 'ACC-CHILD');");
				Exec(backup.FilePath("HomeDomain", "Library/Accounts/Accounts3.sqlite"), @"
CREATE TABLE ZACCOUNT (Z_PK INTEGER PRIMARY KEY, ZPARENTACCOUNT, ZACCOUNTDESCRIPTION, ZIDENTIFIER);
INSERT INTO ZACCOUNT VALUES (1, NULL, 'iCloud account', 'ACC-PARENT'), (2, 1, 'Contacts', 'ACC-CHILD');");
			}
			return book;
		}

		// 4.3: no ExternalSyncTag, no accounts database; 9.3: PreviousFamilyName and the account
		// queries over ABAccount; 10.3: guid as well.
		[Theory]
		[InlineData("4.3", false)]
		[InlineData("9.3", true)]
		[InlineData("10.3", true)]
		public void ContactsPrintsAccountsGroupsAndContacts(string version, bool accounts)
		{
			using (var backup = new TestBackup(version))
			{
				MakeAddressBook(backup, version, accounts);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "contacts", backup.Dir));
				Assert.Contains("account 1: Local, type 0", output);
				// The account's name is its parent account's description.
				Assert.Contains("account 2: iCloud, type 4, identifier store-ext, account " + (accounts ? "iCloud account" : "") + Environment.NewLine, output);
				Assert.Contains("group 1: Friends, store 2, members 1", output);
				Assert.Contains("contact 1: Anna Berg, organization Acme, department Lab, job Engineer, store 2, groups 1, photo 4 bytes", output);
				Assert.Contains("contact 2: Carl, organization , department , job , store 1, groups , photo 0 bytes", output);
				Assert.Contains("  phone mobile: +1 555 0100", output);
				Assert.Contains("  email home: anna@example.com", output);
				Assert.Contains("  url Gym: https://example.com", output);
				Assert.Contains("  address home: Main St 1, , Springfield, , 12345, USA", output);
				Assert.Contains("  im home: anna.b (Skype)", output);
				Assert.Contains("  date anniversary: 2020-06-15", output);
			}
		}

		[Theory]
		[InlineData("9.3")]
		[InlineData("10.3")]
		public void DeleteContactRemovesItAndRecordsTheiCloudChange(string version)
		{
			using (var backup = new TestBackup(version))
			{
				string book = MakeAddressBook(backup, version, false);
				string images = backup.FilePath("HomeDomain", "Library/AddressBook/AddressBookImages.sqlitedb");
				string output;
				// Deleting contact 1 must also clear its multivalues, their entries, its group
				// membership and its thumbnail. It also records a type 2 change row with the
				// contact's external identifier and store.
				Assert.Equal(0, TestBackup.Run(out output, "delete", "contacts", backup.Dir, "1"));
				Assert.Contains("deleted contact 1", output);
				Assert.Equal(0L, Scalar(book, "SELECT count(*) FROM ABPerson WHERE ROWID = 1"));
				Assert.Equal(0L, Scalar(book, "SELECT count(*) FROM ABMultiValue WHERE record_id = 1"));
				Assert.Equal(0L, Scalar(book, "SELECT count(*) FROM ABMultiValueEntry"));
				Assert.Equal(0L, Scalar(book, "SELECT count(*) FROM ABGroupMembers"));
				Assert.Equal(0L, Scalar(images, "SELECT count(*) FROM ABThumbnailImage"));
				Assert.Equal("ext-1|2", Scalar(book, "SELECT ExternalIdentifier || '|' || StoreID FROM ABPersonChanges WHERE record = 1 AND type = 2"));
				if (version == "10.3")
				{
					// The current number goes to the store's sync client, the delete takes the next.
					Assert.Equal("42|guid-1", Scalar(book, "SELECT sequence_number || '|' || guid FROM ABPersonChanges"));
					Assert.Equal("41 com.apple.icloud.sync,42 com.apple.MobileAddressBook", Scalar(book, "SELECT group_concat(sequence_number || ' ' || client_identifier) FROM (SELECT * FROM ClientSequence ORDER BY sequence_number)"));
					Assert.Equal(42L, Scalar(book, "SELECT value FROM _SqliteDatabaseProperties"));
					// At 10.3 the basic-change row stays; at 9.3 it is cleared.
					Assert.Equal(1L, Scalar(book, "SELECT count(*) FROM ABPersonBasicChanges"));
				}
				else
				{
					Assert.Equal(0L, Scalar(book, "SELECT count(*) FROM ClientSequence"));
					Assert.Equal(0L, Scalar(book, "SELECT count(*) FROM ABPersonBasicChanges"));
				}
				// Deleting the same row again ends with exit code 1.
				Assert.Equal(1, TestBackup.Run(out output, "delete", "contacts", backup.Dir, "1"));
				Assert.Contains("no contact 1", output);
			}
		}

		[Fact]
		public void DeleteLocalContactWritesNoChange()
		{
			// Carl is in the local store with no external identifier, so deleting him must write
			// no change row.
			using (var backup = new TestBackup("10.3"))
			{
				string book = MakeAddressBook(backup, "10.3", false);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "delete", "contacts", backup.Dir, "2"));
				Assert.Equal(0L, Scalar(book, "SELECT count(*) FROM ABPerson WHERE ROWID = 2"));
				Assert.Equal(0L, Scalar(book, "SELECT count(*) FROM ABPersonChanges"));
			}
		}

		[Fact]
		public void AndroidContactsPrintsAccountsAndContacts()
		{
			using (var dir = new TestBackup())
			{
				string db = dir.Local("contacts2.db");
				// Dana's lines are keyed by raw contact 5. The icon URI uses contact id 3, and
				// photo_id 14 points at the 3-byte data15 photo. A phone line prints type-number,
				// the group line its data1 "7", and the organization line its fields in the order
				// shown. The account row is not deleted, so it is printed.
				Exec(db, @"
CREATE TABLE accounts (_id INTEGER PRIMARY KEY, account_name, account_type, isdeleted);
CREATE TABLE contacts (_id INTEGER PRIMARY KEY, name_raw_contact_id, photo_id, photo_file_id, custom_ringtone, has_phone_number, lookup, send_to_voicemail, starred, isdeleted);
CREATE TABLE raw_contacts (_id INTEGER PRIMARY KEY, display_name_source, display_name, display_name_alt, phonetic_name, phonetic_name_style, sort_key, sort_key_alt, isdeleted);
CREATE TABLE mimetypes (_id INTEGER PRIMARY KEY, mimetype);
CREATE TABLE data (_id INTEGER PRIMARY KEY, raw_contact_id, mimetype_id, is_primary, data1, data2, data3, data4, data5, data6, data7, data8, data9, data10, data15, isdeleted);
INSERT INTO accounts VALUES (1, 'dana@gmail.com', 'com.google', 0);
INSERT INTO raw_contacts (_id, display_name, isdeleted) VALUES (5, 'Dana Eve', 0);
INSERT INTO contacts (_id, name_raw_contact_id, photo_id, starred, isdeleted) VALUES (3, 5, 14, 1, 0);
INSERT INTO mimetypes VALUES (1, 'vnd.android.cursor.item/name'), (2, 'vnd.android.cursor.item/phone_v2'), (3, 'vnd.android.cursor.item/group_membership'),
 (4, 'vnd.android.cursor.item/photo'), (5, 'vnd.android.cursor.item/postal-address_v2'), (6, 'vnd.android.cursor.item/organization'), (7, 'vnd.android.cursor.item/note');
INSERT INTO data (_id, raw_contact_id, mimetype_id, is_primary, data1, data2, data3) VALUES
 (10, 5, 1, 0, NULL, 'Dana', 'Eve'), (11, 5, 2, 1, '555-0101', '2', NULL), (12, 5, 2, 0, '555-0102', '0', 'Boat'), (13, 5, 3, 0, '7', NULL, NULL), (16, 5, 7, 0, 'likes tea', NULL, NULL);
INSERT INTO data (_id, raw_contact_id, mimetype_id, data15) VALUES (14, 5, 4, x'0A0B0C');
INSERT INTO data (_id, raw_contact_id, mimetype_id, data1, data2, data4, data7, data9, data10) VALUES (15, 5, 5, 'Elm 2' || char(10) || '0150 Oslo', '1', 'Elm 2', 'Oslo', '0150', 'Norway');
INSERT INTO data (_id, raw_contact_id, mimetype_id, data1, data2, data4, data5) VALUES (17, 5, 6, 'Initech', '1', 'CTO', 'IT');");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "android-contacts", db));
				Assert.Contains("account 1: dana@gmail.com, type com.google", output);
				Assert.Contains("contact 5: Dana Eve, starred True, groups 7, photo 3 bytes, icon content://com.android.contacts/contacts/3/photo", output);
				Assert.Contains("  number 2-555-0101", output);
				// A custom label takes the place of the type.
				Assert.Contains("  number Boat-555-0102", output);
				// The formatted address keeps its line break; it prints on one line.
				Assert.Contains("  address 1-Elm 2 0150 Oslo,Norway,,Oslo,,Elm 2,,0150", output);
				Assert.Contains("  organization 1-Initech,IT,,CTO,,,", output);
				Assert.Contains("  note likes tea", output);
			}
		}
	}
}
