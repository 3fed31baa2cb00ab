/*
 * Console entry point that imports one library profile file into a repository folder and lists
 * what was taken in. It checks that exactly two arguments are given and that both paths exist,
 * then hands the opened profile to LibraryProfileManager, which merges it into the repository's
 * stored profile and rewrites that file. The exit code is 0 on success and 1 for bad arguments,
 * missing paths or any exception, with all messages going to standard output.
 */
using System;
using System.IO;

namespace PELTELOR.ElreVia.ImportLibraryProfile
{
	class Program
	{
		static int Main(string[] args)
		{
			Console.WriteLine("ImportLibraryProfile");
			Console.WriteLine("Copyright © 1994-2013 by Northwind Automation Ltd. All rights reserved.");
			Console.WriteLine();
			// Any count other than two, including zero, prints usage and exits with 1 before any
			// file is touched.
			if (args.Length != 2)
			{
				Console.WriteLine("ERROR:");
				Console.WriteLine("Invalid command line specification.");
				Console.WriteLine();
				Console.WriteLine("USAGE:");
				Console.WriteLine("ImportLibraryProfile <repos-path> <profile-path>");
				Console.WriteLine("   <repos-path>   The absolute path to the library repository folder");
				Console.WriteLine("   <profile-path> The absolute path to the library profile to be imported");
				Console.WriteLine();
				return 1;
			}
			string stReposFolder = args[0];
			string stProfile = args[1];
			Console.WriteLine("Repository folder: " + stReposFolder);
			Console.WriteLine("Library profile:   " + stProfile);
			Console.WriteLine();
			if (!Directory.Exists(stReposFolder))
			{
				Console.WriteLine("ERROR:");
				Console.WriteLine("Repository folder does not exist.");
				Console.WriteLine();
				return 1;
			}
			if (!File.Exists(stProfile))
			{
				Console.WriteLine("ERROR:");
				Console.WriteLine("Profile does not exist.");
				Console.WriteLine();
				return 1;
			}
			try
			{
				// The constructor already reads the repository's existing "profile" file, so a
				// malformed stored profile fails here and is reported by the catch below.
				LibraryProfileManager manager = new LibraryProfileManager(stReposFolder);
				LibraryProfileEntry[] entries, defaultResolutionEntries;
				LibraryProfileBlacklist blacklist;
				using (Stream stream = File.OpenRead(stProfile))
				{
					// A null overwrite handler means conflicting entries always replace stored
					// ones, so the returned arrays hold every parsed entry except those skipped
					// for an unparseable compiler version.
					manager.Import(stream, null, out entries, out defaultResolutionEntries, out blacklist);
				}
				// Blacklist names are merged too but are not counted or listed.
				Console.WriteLine("Successfully imported " + (entries.Length + defaultResolutionEntries.Length) + " profile entries:");
				foreach (LibraryProfileEntry entry in entries)
				{
					Console.WriteLine();
					Console.WriteLine("Placeholder name: " + entry.PlaceholderName);
					Console.WriteLine("Compiler version: " + (entry.CompilerVersion != null && entry.CompilerVersion != NULL_VERSION ? entry.CompilerVersion.ToString() : "<none>"));
					Console.WriteLine("Group name:       " + (entry.GroupName != null ? entry.GroupName : "<none>"));
					Console.WriteLine("Resolution:       " + entry.Resolution);
				}
				foreach (LibraryProfileEntry entry in defaultResolutionEntries)
				{
					Console.WriteLine();
					Console.WriteLine("(Default resolution)");
					Console.WriteLine("Placeholder name: " + entry.PlaceholderName);
					Console.WriteLine("Compiler version: " + (entry.CompilerVersion != null && entry.CompilerVersion != NULL_VERSION ? entry.CompilerVersion.ToString() : "<none>"));
					Console.WriteLine("Group name:       " + (entry.GroupName != null ? entry.GroupName : "<none>"));
					Console.WriteLine("Resolution:       " + entry.Resolution);
				}
				Console.WriteLine();
				return 0;
			}
			catch (Exception exception)
			{
				Console.WriteLine("ERROR:");
				Console.WriteLine(exception.Message);
				Console.WriteLine();
				return 1;
			}
		}

		/// <summary>
		/// Must equal the manager's own sentinel, or entries without a version would print as
		/// 0.0.0.0.
		/// </summary>
		private static readonly Version NULL_VERSION = new Version(0, 0, 0, 0);
	}
}
