using System;
using System.Collections.Generic;

namespace ZALRELIN
{
	/// <summary>
	/// The start: <c>Backend.exe &lt;command&gt; &lt;path&gt; [more]</c> prints what the back end read,
	/// one record a line. <c>restore &lt;kind&gt; &lt;from&gt; &lt;to&gt;</c> copies a kind through its
	/// reader's write path; <c>delete &lt;kind&gt; &lt;backup&gt; &lt;id&gt;</c> and
	/// <c>clear &lt;kind&gt; &lt;backup&gt;</c> run the delete and clear paths.
	/// </summary>
	public static partial class Program
	{
		/// <summary>
		/// Keys match without regard to case, so "Calls" and "calls" name the same command. Each
		/// kind's Register method adds its own keys to this same table by indexer, and a repeated
		/// key silently replaces the earlier entry.
		/// </summary>
		static readonly Dictionary<string, Func<string[], int>> Commands = new Dictionary<string, Func<string[], int>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "info", Info },
			{ "restore", Restore },
			{ "delete", Delete },
			{ "clear", Clear },
		};

		// restore: kind -> (from, to); delete: kind -> (backup, id); clear: kind -> backup.
		static readonly Dictionary<string, Func<string, string, int>> Restorers = new Dictionary<string, Func<string, string, int>>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Func<string, string, int>> Deleters = new Dictionary<string, Func<string, string, int>>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Func<string, int>> Clearers = new Dictionary<string, Func<string, int>>(StringComparer.OrdinalIgnoreCase);

		// Each data kind registers its commands in its own file (src/Start/Program.*.cs).
		static partial void RegisterMessages();
		static partial void RegisterContacts();
		static partial void RegisterCalls();
		static partial void RegisterNotes();
		static partial void RegisterCalendar();
		static partial void RegisterSafari();
		static partial void RegisterWhatsapp();
		static partial void RegisterWeChat();
		static partial void RegisterKik();
		static partial void RegisterViber();
		static partial void RegisterLine();
		static partial void RegisterPhotos();
		static partial void RegisterRecordings();
		static partial void RegisterSettings();
		static partial void RegisterWallpaper();
		static partial void RegisterRecovery();

		/// <summary>
		/// Runs before Main first reads the tables, so every kind is listed in usage text. When two
		/// kinds register the same key, the later call in this order wins. A partial method with no
		/// body compiles to nothing, so that kind simply stays unregistered.
		/// </summary>
		static Program()
		{
			RegisterMessages();
			RegisterContacts();
			RegisterCalls();
			RegisterNotes();
			RegisterCalendar();
			RegisterSafari();
			RegisterWhatsapp();
			RegisterWeChat();
			RegisterKik();
			RegisterViber();
			RegisterLine();
			RegisterPhotos();
			RegisterRecordings();
			RegisterSettings();
			RegisterWallpaper();
			RegisterRecovery();
		}

		public static int Main(string[] args)
		{
			Func<string[], int> command;
			// Exit codes: 2 for usage, 1 for a failed command or a thrown exception, 0 for
			// success. Commands follow the same rule.
			if (args.Length == 0 || !Commands.TryGetValue(args[0], out command))
			{
				Console.WriteLine("usage: Backend.exe <command> <path> [more]; commands: " + string.Join(", ", Commands.Keys));
				return 2;
			}
			try
			{
				return command(args);
			}
			catch (Exception ex)
			{
				// Only the message is kept and the stack trace is dropped. Commands that throw for
				// a missing database end here with exit code 1.
				Console.WriteLine(args[0] + ": " + ex.Message);
				return 1;
			}
		}

		static int Restore(string[] args)
		{
			Func<string, string, int> restore;
			// args[0] is still the command name, so a full call has four entries: restore, kind,
			// from, to.
			if (args.Length < 4 || !Restorers.TryGetValue(args[1], out restore))
				return Usage("restore <kind> <from> <to>; kinds: " + string.Join(", ", Restorers.Keys));
			return restore(args[2], args[3]);
		}

		static int Delete(string[] args)
		{
			Func<string, string, int> delete;
			if (args.Length < 4 || !Deleters.TryGetValue(args[1], out delete))
				return Usage("delete <kind> <backup> <id>; kinds: " + string.Join(", ", Deleters.Keys));
			return delete(args[2], args[3]);
		}

		static int Clear(string[] args)
		{
			Func<string, int> clear;
			// Three entries are needed: clear, kind, backup.
			if (args.Length < 3 || !Clearers.TryGetValue(args[1], out clear))
				return Usage("clear <kind> <backup>; kinds: " + string.Join(", ", Clearers.Keys));
			return clear(args[2]);
		}

		static int Usage(string text)
		{
			Console.WriteLine("usage: Backend.exe " + text);
			return 2;
		}
	}
}
