using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The base of the Notes stores (NotesDB8 before iOS 9, NotesDB9 from 9): one SQLite file at
	/// dbPath, read and written the way the phone's iOS version lays it out.
	/// </summary>
	public abstract class NotesDB : IDisposable
	{
		protected string dbPath;
		protected Version version;
		protected SqliteHelper helper;

		protected NotesDB(string dbPath, Version version)
		{
			this.dbPath = dbPath;
			this.version = version;
			this.helper = new SqliteHelper(dbPath);
		}

		/// <summary>
		/// Whether the store file is there.
		/// </summary>
		public bool Exists
		{
			get { return File.Exists(this.dbPath); }
		}

		public void Dispose()
		{
			this.helper.Dispose();
		}

		public static class NoteHelper
		{
			/// <summary>
			/// Cuts the HTML tags out of a note body: line breaks and ends of blocks become new
			/// lines, other tags go, entities are decoded and the ends trimmed. Null stays null.
			/// </summary>
			public static void CutHTMLLables(ref string content)
			{
				if (string.IsNullOrEmpty(content))
				{
					return;
				}
				content = Regex.Replace(content, @"<br\s*/?>|</div>|</p>", "\n", RegexOptions.IgnoreCase);
				content = Regex.Replace(content, @"<[^>]*>", string.Empty);
				content = WebUtility.HtmlDecode(content).Trim();
			}
		}
	}
}
