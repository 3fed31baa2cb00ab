using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.RepTool
{
	/// <summary>
	/// Contains helper methods for interacting with the Subversion command line program. The working folder must be configured in Environment variables PATH
	/// </summary>
	public abstract class Subversion
	{
		/// <summary>
		/// Executes a svn command line program as new process and waits for it to exit
		/// </summary>
		private static int Exec(string stArguments)
		{
			// "svn" is found through PATH. All arguments travel in one string, which is why each
			// value is passed through QuoteArgument. The call blocks until svn exits, with no
			// timeout. The raw exit code is returned for the caller to judge.
			using (Process p = Process.Start("svn", stArguments))
			{
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		/// <summary>
		/// Encloses a value in double quotes so that it is passed as a single command line argument.
		/// </summary>
		private static string QuoteArgument(string stValue)
		{
			// Follows the Windows command-line parsing rules. Backslashes stay literal unless a
			// quote follows them. Before a quote they are doubled and one more is added to escape
			// the quote. Trailing backslashes are doubled because the closing quote follows.
			// Example: a\"b becomes "a\\\"b", and C:\dir\ becomes "C:\dir\\". A null value becomes
			// an empty quoted argument.
			StringBuilder sb = new StringBuilder("\"");
			int nBackslashes = 0;
			if (stValue != null)
			{
				foreach (char ch in stValue)
				{
					if (ch == '\\')
					{
						nBackslashes++;
						continue;
					}
					if (ch == '"')
						sb.Append('\\', nBackslashes * 2 + 1);
					else
						sb.Append('\\', nBackslashes);
					nBackslashes = 0;
					sb.Append(ch);
				}
			}
			sb.Append('\\', nBackslashes * 2);
			sb.Append('"');
			return sb.ToString();
		}

		/// <summary>
		/// Checks out repository at given URL ball the files to the specified target path using
		/// the command line program "svn checkout".
		/// </summary>
		/// <param name="stRepositoryUrl">The URL of the repository.</param>
		/// <param name="stTargetPath">The target directory where all files will be written to.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		public static int Checkout(string stRepositoryUrl, string stTargetPath, string stAdditionalOptions)
		{
			// stAdditionalOptions is inserted unquoted, so it may carry several options. A null
			// value only leaves an extra blank.
			string stArgs = string.Format("checkout {0} {1} {2}",
					  stAdditionalOptions, QuoteArgument(stRepositoryUrl), QuoteArgument(stTargetPath));
			return Exec(stArgs);
		}

		/// <summary>
		/// Lists given repository at given URL using command line program "svn list".
		/// </summary>
		/// <param name="stRepositoryUrl">The URL of the repository.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		public static int List(string stRepositoryUrl, string stAdditionalOptions)
		{
			string stArgs = string.Format("list {0} {1}",
					stAdditionalOptions, QuoteArgument(stRepositoryUrl));

			return Exec(stArgs);
		}

		/// <summary>
		/// Commits local changes to the repository using the command line program "svn commit".
		/// </summary>
		/// <param name="stWorkingPath">The directory where all changed files are checked into the repository.
		/// </param>
		/// <param name="stMessage">The message that describes the change in the repository.</param>
		/// <param name="stUser">The Subversion user name.</param>
		/// <param name="stPassword">The Subversion password.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		public static int Commit(
			  string stWorkingPath,
			  string stMessage,
			  string stUser,
			  string stPassword,
			  string stAdditionalOptions)
		{
			// Wraps the single path, so both overloads build the same command line.
			return Commit(new string[] { stWorkingPath }, stMessage, stUser, stPassword, stAdditionalOptions);
		}

		/// <summary>
		/// Commits local changes to the repository using the command line program "svn commit".
		/// </summary>
		/// <param name="workingPaths">The directories that contain all changed files to be checked into the repository.
		/// </param>
		/// <param name="stMessage">The message that describes the change in the repository.</param>
		/// <param name="stUser">The Subversion user name.</param>
		/// <param name="stPassword">The Subversion password.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		public static int Commit(
			IEnumerable<string> workingPaths,
			string stMessage,
			string stUser,
			string stPassword,
			string stAdditionalOptions)
		{
			StringBuilder args = new StringBuilder("commit ");
			// Credentials are added only when non-null; otherwise svn is left to its own defaults.
			if (stUser != null)
				args.Append("--username " + QuoteArgument(stUser) + " ");
			if (stPassword != null)
				args.Append("--password " + QuoteArgument(stPassword) + " ");
			// The message is always passed. A null message becomes an empty quoted argument.
			args.Append("--message " + QuoteArgument(stMessage) + " ");
			args.Append(stAdditionalOptions + " ");

			// Each path becomes its own quoted argument. An empty sequence passes no target, and
			// svn then works on the current directory.
			foreach (string path in workingPaths)
				args.Append(" " + QuoteArgument(path));

			return Exec(args.ToString());
		}

		/// <summary>
		/// Copies the file/directory using the command line program "svn copy".
		/// </summary>
		/// <param name="stSource">The source file/directory.</param>
		/// <param name="stTarget">The target destination of the file/directory.</param>
		/// <param name="stUser">The Subversion user name.</param>
		/// <param name="stPassword">The Subversion password.</param>
		/// <param name="stMessage">The message that describes the change in the repository.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		public static int Copy(
			  string stSource,
			  string stTarget,
			  string stUser,
			  string stPassword,
			  string stMessage,
			  string stAdditionalOptions)
		{
			StringBuilder args = new StringBuilder("copy ");
			if (stUser != null)
				args.Append("--username " + QuoteArgument(stUser) + " ");
			if (stPassword != null)
				args.Append("--password " + QuoteArgument(stPassword) + " ");
			// Unlike Commit, the message is passed only when it is non-null.
			if (stMessage != null)
				args.Append("--message " + QuoteArgument(stMessage) + " ");
			args.Append(stAdditionalOptions + " ");
			args.Append(QuoteArgument(stSource) + " ");
			args.Append(QuoteArgument(stTarget) + " ");
			return Exec(args.ToString());
		}

		/// <summary>
		/// Creates a directory using the command line program "svn mkdir".
		/// </summary>
		/// <param name="stPath">The path of the directory.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		public static int MakeDir(string stPath, string stAdditionalOptions)
		{
			// This and the following commands take no credential parameters. Any that are needed
			// must go into stAdditionalOptions.
			string stMkDirCommand = string.Format("mkdir {0} {1}",
					stAdditionalOptions, QuoteArgument(stPath));

			return Exec(stMkDirCommand);
		}

		/// <summary>
		/// Deletes the given file or directory using the command line program "svn delete".
		/// </summary>
		/// <param name="stPath">The file or directory to be deleted.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		internal static int Delete(string stPath, string stAdditionalOptions)
		{
			string stDeleteCommand = string.Format("delete {0} {1}",
					stAdditionalOptions, QuoteArgument(stPath));

			return Exec(stDeleteCommand);
		}

		/// <summary>
		/// Adds a file or directory to Subversion using the command line program "svn add".
		/// </summary>
		/// <param name="stPath">The file or directory to be added.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		internal static int Add(string stPath, string stAdditionalOptions)
		{
			string stAddCommand = string.Format("add {0} {1}",
					stAdditionalOptions, QuoteArgument(stPath));

			return Exec(stAddCommand);
		}

		/// <summary>
		/// Updates a working copy of Subversion repository using the command line program "svn update".
		/// </summary>
		/// <param name="stPath">The local working copy.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		internal static int Update(string stPath, string stAdditionalOptions)
		{
			string stUpdateCommand = string.Format("update {0} {1}",
					stAdditionalOptions, QuoteArgument(stPath));

			return Exec(stUpdateCommand);
		}

		/// <summary>
		/// Moves a file or directory in the working copy using the command line program "svn move".
		/// </summary>
		/// <param name="stSrcPath">The source of the file or directory.</param>
		/// <param name="stDestPath">The destination of the file or directory.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		internal static int Move(string stSrcPath, string stDestPath, string stAdditionalOptions)
		{
			string stAddCommand = string.Format("move {0} {1} {2}",
					stAdditionalOptions, QuoteArgument(stSrcPath), QuoteArgument(stDestPath));

			return Exec(stAddCommand);
		}

		/// <summary>
		/// Locks a file using a command line program "svn lock".
		/// </summary>
		/// <param name="stPath">The local working copy.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		internal static int Lock(string stPath, string stAdditionalOptions)
		{
			string stLockCommand = string.Format("lock {0} {1}",
					stAdditionalOptions, QuoteArgument(stPath));

			return Exec(stLockCommand);
		}

		/// <summary>
		/// Unlocks a file using a command line program "svn unlock".
		/// </summary>
		/// <param name="stPath">The local working copy.</param>
		/// <param name="stAdditionalOptions">Any additional options to be passed to the command line program.</param>
		/// <returns>The exit code of the program that exected the subversion command.</returns>
		internal static int Unlock(string stPath, string stAdditionalOptions)
		{
			string stLockCommand = string.Format("unlock {0} {1}",
					stAdditionalOptions, QuoteArgument(stPath));

			return Exec(stLockCommand);
		}
	}
}
