using System;
using System.Collections.Generic;

namespace ZALRELIN
{
	/// <summary>
	/// The start: <c>Backend.exe &lt;command&gt; &lt;path&gt; [more]</c> prints what the back end read,
	/// one record a line.
	/// </summary>
	public static partial class Program
	{
		// Each data kind adds its command here.
		static readonly Dictionary<string, Func<string[], int>> Commands = new Dictionary<string, Func<string[], int>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "info", Info },
		};

		public static int Main(string[] args)
		{
			Func<string[], int> command;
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
				Console.WriteLine(args[0] + ": " + ex.Message);
				return 1;
			}
		}
	}
}
