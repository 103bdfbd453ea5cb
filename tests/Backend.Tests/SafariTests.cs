/*
 * Tests of the bookmarks and history commands and of restoring both into another backup.
 * MakeBookmarks lets BookmarkDB create its store and adds a folder and a bookmark under the
 * bookmarks bar. MakeHistory writes a one-entry binary history list into the domain it is given.
 * Tree and Entry hold the exact text that the listing of a source, and of a restored target, must
 * contain.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.Threading;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;
using Xunit;

namespace ZALRELIN.Tests
{
	public class SafariTests
	{
		// The store made by BookmarkDB (root, bookmarks bar, reading list) with folder "News" in the
		// bar and one bookmark in it.
		static void MakeBookmarks(TestBackup backup)
		{
			string path = backup.FilePath("HomeDomain", "Library/Safari/Bookmarks.db");
			// Constructed and disposed only to create the store with its fixed rows; the inserts
			// below take ids 3 and 4 after them.
			new BookmarkDB(path, new Version(12, 0), true).Dispose();
			using (var connection = new SQLiteConnection("Data Source=" + path + ";Pooling=False"))
			{
				connection.Open();
				// The bar's num_children is set to 1 by hand to match the folder added under it.
				new SQLiteCommand(@"
INSERT INTO bookmarks (id, parent, type, title, url, num_children, order_index) VALUES (3, 1, 1, 'News', '', 1, 0);
INSERT INTO bookmarks (id, parent, type, title, url, order_index) VALUES (4, 3, 0, 'Example', 'https://example.com/', 0);
UPDATE bookmarks SET num_children = 1 WHERE id = 1;", connection).ExecuteNonQuery();
			}
		}

		static void MakeHistory(TestBackup backup, string domain)
		{
			var entry = new NSDictionary();
			// The URL is stored under the empty key, and the visit time as a decimal string of
			// seconds since 2001.
			entry[""] = "https://example.com/";
			entry["title"] = "Example";
			entry["D"] = new NSArray(new[] { 3 });
			entry["visitCount"] = 5;
			entry["lastVisitedDate"] = "600000000.5";
			var plist = new NSDictionary();
			plist["WebHistoryFileVersion"] = 1;
			plist["WebHistoryDates"] = new NSArray(new[] { entry });
			plist.Save(backup.FilePath(domain, "Library/Safari/History.plist"), NSPropertyListFormat.Binary);
		}

		/// <summary>
		/// Each level adds two spaces; the bar prints as Favorites with parent 0, and an empty url
		/// leaves two spaces between the bars.
		/// </summary>
		const string Tree = "folder 1: Favorites | parent 0 |  | children 1\n  folder 3: News | parent 1 |  | children 1\n    bookmark 4: Example | parent 3 | https://example.com/ | children 0\n";
		/// <summary>
		/// The visit time 600000000.5 shows here as whole seconds, with the fraction dropped.
		/// </summary>
		const string Entry = "https://example.com/ | Example | last visit 2020-01-06 10:40:00 | visits 5";

		[Fact]
		public void BookmarksTree()
		{
			using (var backup = new TestBackup("12.0"))
			{
				MakeBookmarks(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "bookmarks", backup.Dir));
				Assert.Contains(Tree, output.Replace("\r", ""));
				Assert.Contains("folder 2: Reading List | parent 0", output);
			}
		}

		[Fact]
		public void RestoreBookmarksIntoNewStore()
		{
			using (var from = new TestBackup("12.0"))
			using (var to = new TestBackup("13.0"))
			{
				MakeBookmarks(from);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "bookmarks", from.Dir, to.Dir));
				// Two rows are restored: the folder News and its bookmark.
				Assert.Contains("restored 2 bookmarks", output);
				Assert.Equal(0, TestBackup.Run(out output, "bookmarks", to.Dir));
				Assert.Contains(Tree, output.Replace("\r", ""));
			}
		}

		[Fact]
		public void HistoryFromIOS7List()
		{
			using (var backup = new TestBackup("12.0"))
			{
				MakeHistory(backup, "AppDomain-com.apple.mobilesafari");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "history", backup.Dir));
				Assert.Contains(Entry, output);
			}
		}

		[Fact]
		public void HistoryBeforeIOS7ReadsHomeDomainList()
		{
			// With version 6.1 the history list is read from HomeDomain instead of the app domain
			// used above.
			using (var backup = new TestBackup("6.1"))
			{
				MakeHistory(backup, "HomeDomain");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "history", backup.Dir));
				Assert.Contains(Entry, output);
			}
		}

		// Visit times are read and written with a dot, also in a culture that writes a comma (one
		// read them as thousands and wrote a comma).
		[Fact]
		public void RestoreHistoryIntoNewBackup()
		{
			var saved = Thread.CurrentThread.CurrentCulture;
			// de-DE writes a comma as decimal separator, so any culture-bound parse or format of
			// the visit time shows up in this test.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				using (var from = new TestBackup("12.0"))
				using (var to = new TestBackup("15.0"))
				{
					MakeHistory(from, "AppDomain-com.apple.mobilesafari");
					string output;
					Assert.Equal(0, TestBackup.Run(out output, "restore", "history", from.Dir, to.Dir));
					Assert.Contains("restored 1 history entries", output);
					Assert.Equal(0, TestBackup.Run(out output, "history", to.Dir));
					Assert.Contains(Entry, output);
					var written = (NSDictionary)((NSArray)NSDictionary.FromFile(to.FilePath("AppDomain-com.apple.mobilesafari", "Library/Safari/History.plist"))["WebHistoryDates"])[0];
					// The target must hold the exact dotted string, not merely a value that reads
					// back equal.
					Assert.Equal("600000000.5", written["lastVisitedDate"]);
				}
			}
			finally
			{
				// Restored in finally so later tests on this thread keep their culture.
				Thread.CurrentThread.CurrentCulture = saved;
			}
		}
	}
}
