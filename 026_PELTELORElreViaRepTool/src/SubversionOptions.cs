using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.RepTool
{
	/// <summary>
	/// Options for accessing Subversion.
	/// </summary>
	public class SubversionOptions
	{
		string _stRepositoryUrl;
		string _stUser, _stPassword;
		string _stWorkingCopy;		// root directory of working copy
		string _stTagsWorkingCopy;
		string _stTrunkWorkingCopy;

		/// <summary>
		/// Creates the subversion options.
		/// </summary>
		/// <param name="stRepositoryUrl">The URL of the subversion repository.</param>
		/// <param name="stUser">The subversion user name.</param>
		/// <param name="stPassword">The subversion password.</param>
		/// <param name="stWorkingCopy">The local working copy of the repository.</param>
		/// <param name="stTagsWorkingCopy">The directory inside the working copy that contains the TAGS.</param>
		/// <param name="stTrunkWorkingCopy">The directory inside the working copy that contains the TRUNK.</param>
		public SubversionOptions(string stRepositoryUrl, string stUser, string stPassword, string stWorkingCopy, string stTagsWorkingCopy, string stTrunkWorkingCopy)
		{
			// No argument is checked, so every property may be null and callers must test before
			// use.
			_stRepositoryUrl = stRepositoryUrl;
			_stUser = stUser;
			_stPassword = stPassword;
			_stWorkingCopy = stWorkingCopy;
			_stTagsWorkingCopy = stTagsWorkingCopy;
			_stTrunkWorkingCopy = stTrunkWorkingCopy;
		}

		/// <summary>
		/// Only svnuser and svnpassword are required. The first missing one is named in stError and
		/// null is returned. The repository URL and the working-copy directories are optional and
		/// come back as null when absent.
		/// </summary>
		internal static SubversionOptions FromCommandLine(CommandLine cmdLine, out string stError)
		{
			Debug.Assert(cmdLine != null);

			// user
			string stUser = cmdLine.GetOptionValue("svnuser");
			if (stUser == null)
			{
				stError = "'svnuser' missing";
				return null;
			}

			// password
			string stPassword = cmdLine.GetOptionValue("svnpassword");
			if (stPassword == null)
			{
				stError = "'svnpassword' missing";
				return null;
			}

			// working copy
			string stWorkingCopy = cmdLine.GetOptionValue("svnworkingcopy");

			// repository
			string stRepositoryUrl = cmdLine.GetOptionValue("svnrepository");

			// TAGs working copy
			string stTagsWorkingCopy = cmdLine.GetOptionValue("svntagsworkingcopy");

			// trunk working copy
			string stTrunkWorkingCopy = cmdLine.GetOptionValue("svntrunkworkingcopy");

			stError = null;
			return new SubversionOptions(stRepositoryUrl, stUser, stPassword, stWorkingCopy, stTagsWorkingCopy, stTrunkWorkingCopy);
		}

		/// <summary>
		/// The URL of the Subversion repository.
		/// </summary>
		public string RepositoryUrl
		{
			get { return _stRepositoryUrl; }
		}

		/// <summary>
		/// The Subversion user name.
		/// </summary>
		public string User
		{
			get { return _stUser; }
		}

		/// <summary>
		/// The Subversion password.
		/// </summary>
		public string Password
		{
			get { return _stPassword; }
		}

		/// <summary>
		/// The local working copy of the Subversion repository.
		/// </summary>
		public string WorkingCopy
		{
			get { return _stWorkingCopy; }
		}

		/// <summary>
		/// The directory inside the working copy that contains the TAGS.
		/// </summary>
		public string TagsWorkingCopy
		{
			get { return _stTagsWorkingCopy; }
		}

		/// <summary>
		/// The directory inside the working copy that contains the TRUNK.
		/// </summary>
		public string TrunkWorkingCopy
		{
			get { return _stTrunkWorkingCopy; }
		}
	}
}
