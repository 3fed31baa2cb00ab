/*
 * Checks that a repository profile folder on disk holds the files its format version needs, adding
 * one text message per problem to a caller's list instead of throwing. CheckConsistency may skip
 * the check through an OEM customization switch. Otherwise it checks the root folder's files and
 * then each element subfolder. The root step reads formatinfo, decides whether extra files are
 * tolerated, and picks a nested RootFolderFileConsistencyChecker subclass whose file lists fit
 * that version; the subclasses call back into the outer CheckForFile, so all messages share one
 * format. The extra-files flag is instance state that the root step rewrites, so the
 * element-folder step must run after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Helper class just used for checking whether all necessary files exist.
	/// </summary>
	internal class FileSystemRepositoryProfileConsistencyChecker
	{
		string _stReposName;
		string _stProfileName;
		/// <summary>
		/// Whether unlisted files are tolerated; the constructor value is overwritten once a
		/// formatinfo file with a known major version is read.
		/// </summary>
		bool _bAllowAdditionalFiles;
		/// <summary>
		/// Set only by the legacy constructor. It selects the legacy file list regardless of
		/// formatinfo and skips the profiles and extensions subfolders.
		/// </summary>
		bool _bLegacyOnly;
		bool _bAllowMissingLegacyFiles;
		/// <summary>
		/// When true, a profile with a major version above 3 produces an incompatibility message;
		/// otherwise it is skipped without a message.
		/// </summary>
		bool _mentionUnknownNewVersions;

		/// <summary>
		/// Profile mode: both legacy flags keep their false default.
		/// </summary>
		public FileSystemRepositoryProfileConsistencyChecker(string stReposName,
													string stProfileName,
													bool bAllowAdditionalFiles, bool mentionUnknownNewVersions)
		{
			_stReposName = stReposName;
			_stProfileName = stProfileName;
			_bAllowAdditionalFiles = bAllowAdditionalFiles;
			_mentionUnknownNewVersions = mentionUnknownNewVersions;
		}

		/// <summary>
		/// Legacy mode: no profile name is stored, so _stProfileName remains null and OmitCheck
		/// uses &lt;LEGACY&gt; in its key instead.
		/// </summary>
		public FileSystemRepositoryProfileConsistencyChecker(string stReposName, bool bLegacyOnly, bool bAllowMissingLegacyFiles, bool mentionUnknownNewVersions)
		{
			_stReposName = stReposName;
			_bLegacyOnly = bLegacyOnly;
			_bAllowMissingLegacyFiles = bAllowMissingLegacyFiles;
			_mentionUnknownNewVersions = mentionUnknownNewVersions;
		}
		#region interface methods

		/// <summary>
		/// Check the consistency of the given folder according to the profile and add any failure to the BuildMessageList.
		/// </summary>
		/// <param name="stRootFolder">The profile folder.</param>
		/// <param name="lstMessages">List of messages.</param>
		public void CheckConsistency(string stRootFolder, List<string> lstMessages, bool checkAlways)
		{
			Debug.Assert(stRootFolder != null);
			Debug.Assert(lstMessages != null);
			// With checkAlways false, an omit switch configured for this repository, profile and
			// folder skips every check and adds no message.
			if (!checkAlways && OmitCheck(stRootFolder))
				return;

			Debug.Assert(Directory.Exists(stRootFolder));
			// Check the consistency of the root folder (and its subfolders)
			DoRootFolder_CheckConsisteny(stRootFolder, lstMessages);
		}
		#endregion

		private bool OmitCheck(string rootFolder)
		{
			// Without an IEngine3 engine there is no customization store to ask, so the check is
			// not omitted.
			IEngine3 engine = SystemInstances.Engine as IEngine3;
			if (engine == null)
				return false;

			string profilename = _bLegacyOnly ? "<LEGACY>" : _stProfileName;
			// Example: repository R, profile P and folder C:\x give ConsistencyCheckOmit|R|P|C:\x.
			// The folder path is part of the key, so the same profile in another folder is not
			// covered.
			string cfg = string.Format("ConsistencyCheckOmit|{0}|{1}|{2}", _stReposName, profilename, rootFolder);
			// A missing key means run the check; a present key returns its stored boolean.
			if (!engine.OEMCustomization.HasValue("VisualElemRepository", cfg))
				return false;

			return engine.OEMCustomization.GetBoolValue("VisualElemRepository", cfg);
		}

		#region subroutines to do consistency checks

		/// <summary>
		/// Check the consistency of the files in the root folder of a profile.
		/// Do a further check for the subfolders to do this.
		/// </summary>
		/// <param name="stFolder">Path to folder to check</param>
		/// <param name="lstMessages">Returned list of check messages.</param>
		private void DoRootFolder_CheckConsisteny(string stFolder, List<string> lstMessages)
		{
			Debug.Assert(Directory.Exists(stFolder));

			DirectoryInfo diRootFolder = new DirectoryInfo(stFolder);
			// Becomes true only outside legacy mode when the root has no subdirectories, meaning
			// no elements are installed. This lets the version checker excuse certain root files
			// from being present.
			bool bAllowNoInstalledElements = false;
			// If its legacy only we don't know the element folders
			// we only need to check for common files
			if (!_bLegacyOnly && diRootFolder.GetDirectories().Length == 0)
				bAllowNoInstalledElements = true;

			// check for existing files
			DoRootFolderFiles_CheckConsistency(diRootFolder, lstMessages, bAllowNoInstalledElements);

			// Check each sub folder for files that should be there according to the profile.
			DoRootFolderFolders_CheckConsistency(diRootFolder, lstMessages);
		}

		/// <summary>
		/// The methods deals with the files in the root folder of a profile.
		/// </summary>
		/// <param name="diRootFolder">Folder to check</param>
		/// <param name="lstMessages">Returned list of check messages</param>
		/// <param name="bAllowNoInstalledElements">True if the profile has no element folders.</param>
		private void DoRootFolderFiles_CheckConsistency(DirectoryInfo diRootFolder,
												 List<string> lstMessages, bool bAllowNoInstalledElements)
		{
			const string FORMATINFO = "formatinfo";

			// Any exception here, including a formatinfo part that int.Parse rejects, becomes a
			// single message instead of ending the whole check.
			try
			{
				string stFilePath = Path.Combine(diRootFolder.FullName, FORMATINFO);
				bool bFormatInfoExists = File.Exists(stFilePath);

				RootFolderFileConsistencyChecker checker = null;
				VersionInfo vi = null;
				if (bFormatInfoExists)
				{
					// formatinfo text 3.4 gives major 3, minor 4. Above major 3 the profile is
					// skipped. Otherwise the extra-files flag is rewritten: 3.4 and up true, 3.0
					// to 3.3 false, any 2.x true, and lower majors true only when minor is above 1
					// (1.2 true, 1.1 false).
					vi = new VersionInfo(Path.Combine(diRootFolder.FullName, FORMATINFO), FileSystemRepositorySourceWrapper.ENCODING);
					// at this time we don't know the content of profiles with a higher featur level, just skip it.
					if (vi.MajorVersion > 3)
					{
						// The message is optional, but the return happens either way, so no file
						// checks run for such profiles.
						if (_mentionUnknownNewVersions)
							lstMessages.Add(string.Format(Strings.Consistency_IncompatibleProfile, _stProfileName, _stReposName));

						return;
					}
					else if (vi.MajorVersion == 3)
					{
						// stable profiles might have additional files
						_bAllowAdditionalFiles = vi.MinorVersion > 3;
					}
					else if (vi.MajorVersion == 2)
					{
						// stable profiles might have additional files
						_bAllowAdditionalFiles = true;
					}
					else
					{
						// stable profiles might have additional files
						_bAllowAdditionalFiles = vi.MinorVersion > 1;
					}
				}

				// Without formatinfo, vi stays null; outside legacy mode the selector then reports
				// formatinfo as missing and returns no checker, so no root-file checks run.
				checker = GetRootfolderChecker(vi, diRootFolder, lstMessages, bAllowNoInstalledElements);

				if (checker != null)
				{
					checker.CheckForFiles();
					// The checker collects unlisted root files in every case, but they are only
					// reported here, as bare file names.
					if (!_bAllowAdditionalFiles)
					{
						foreach (string stFile in checker.NotNecessaryFiles)
						{
							lstMessages.Add(string.Format(Strings.Consistency_NotNeededFile, stFile, _stReposName, _stProfileName));
						}
					}
				}
			}
			catch (Exception e)
			{
				lstMessages.Add("Exception during ConsistencyCheck: " + e.Message);
			}
		}

		private void DoRootFolderFolders_CheckConsistency(DirectoryInfo diRootFolder, List<string> lstMessages)
		{
			DirectoryInfo[] diElements = diRootFolder.GetDirectories();
			foreach (DirectoryInfo diElementFolder in diElements)
			{
				// In legacy mode the profiles and extensions subfolders are not treated as element
				// folders; outside legacy mode every subfolder is.
				if (_bLegacyOnly && diElementFolder.Name == "profiles")
					continue;
				if (_bLegacyOnly && diElementFolder.Name == "extensions")
					continue;
				DoElementFolder_CheckConsistency(diElementFolder, lstMessages);
			}
		}

		private void DoElementFolder_CheckConsistency(DirectoryInfo diFolder, List<string> lstMessages)
		{
			// Each element folder needs exactly one description, smallicon0.bmp and
			// largeicon0.bmp. The icon messages are prefixed with the folder name; the description
			// message is not.
			CheckForFile(diFolder, "description", lstMessages, false);
			// ChangeExtension turns smallicon0 into smallicon0.bmp.
			string stIcon = string.Format("{0}{1}", "smallicon", 0);
			string stFile = Path.ChangeExtension(stIcon, "bmp");
			CheckForFile(diFolder, stFile, lstMessages, diFolder.Name, false);
			stIcon = string.Format("{0}{1}", "largeicon", 0);
			stFile = Path.ChangeExtension(stIcon, "bmp");
			CheckForFile(diFolder, stFile, lstMessages, diFolder.Name, false);

			if (!_bAllowAdditionalFiles)
			{
				FileInfo[] files = diFolder.GetFiles();
				// Matching ignores case: SmallIcon12.BMP is accepted, while smallicon.bmp (no
				// digits) or smallicon1.png is reported.
				Regex regSmallIcon = new Regex(string.Format(@"^{0}\d+\.{1}$",
					"smallicon", "bmp"), RegexOptions.IgnoreCase);
				Regex regLargeIcon = new Regex(string.Format(@"^{0}\d+\.{1}$",
					"largeicon", "bmp"), RegexOptions.IgnoreCase);
				// collect the files which are allowed and compare it to the existing files
				foreach (FileInfo fi in files)
				{
					// Anything other than description and numbered icons is reported as the folder
					// name combined with the file name.
					if (String.Compare("description", fi.Name, StringComparison.OrdinalIgnoreCase) != 0 &&
						!regSmallIcon.IsMatch(fi.Name) && !regLargeIcon.IsMatch(fi.Name))
						lstMessages.Add(string.Format(Strings.Consistency_NotNeededFile, Path.Combine(diFolder.Name, fi.Name), _stReposName, _stProfileName));
				}
			}
		}
		#endregion

		/// <summary>
		/// Overload without a prefix, so messages name the bare file.
		/// </summary>
		private void CheckForFile(DirectoryInfo diFolder, string stFile, List<string> lstMessages, bool bAllowMissing)
		{
			CheckForFile(diFolder, stFile, lstMessages, "", bAllowMissing);
		}

		private void CheckForFile(DirectoryInfo diFolder, string stFile, List<string> lstMessages, string stFolderPrefix, bool bAllowMissing)
		{
			// A null or empty prefix keeps the bare name; otherwise Elem1 and smallicon0.bmp are
			// joined by Path.Combine.
			string stMessageFileName = (stFolderPrefix == null || stFolderPrefix.Length == 0) ? stFile : Path.Combine(stFolderPrefix, stFile);
			// The name is passed to GetFiles as a search pattern; the number of matches drives
			// both messages below.
			FileInfo[] fi = diFolder.GetFiles(stFile);
			// If the file is missing and not excused, report it and stop. If it is missing but
			// excused, no message is added, because zero matches also fails the next test.
			if (fi.Length == 0  && !bAllowMissing)
			{
				lstMessages.Add(string.Format(Strings.Consistency_FileMissing, stMessageFileName, _stReposName, _stProfileName));
				return;
			}

			// More than one match is reported as duplicates, whatever bAllowMissing is.
			if (fi.Length > 1)
				lstMessages.Add(string.Format(Strings.Consistency_MultipleFiles, stMessageFileName, _stReposName, _stProfileName));
		}

		/// <summary>
		/// Legacy mode ignores formatinfo. 3.x uses the 3.3 checker. 2.3 and 2.2 have their own
		/// checkers, and every other 2.x uses the 2.0 checker. Majors above 3 never reach here
		/// because the caller returns first.
		/// </summary>
		private RootFolderFileConsistencyChecker GetRootfolderChecker(VersionInfo vi, DirectoryInfo diRootFolder, List<string> lstMessages, bool bAllowNoInstalledElems)
		{
			if (_bLegacyOnly)
				return new LegacyOnlyRootFolderFileConsistencyChecker(this, diRootFolder, 
					lstMessages, _bAllowAdditionalFiles, bAllowNoInstalledElems, _bAllowMissingLegacyFiles);
			if (vi != null)
			{
				if (vi.MajorVersion == 3)
					return new ProfileRootFolder_Version33_ConsistencyChecker(this, diRootFolder, lstMessages, bAllowNoInstalledElems, _bAllowAdditionalFiles);
				else if (vi.MajorVersion == 2)
				{
					if (vi.MinorVersion == 3)
						return new ProfileRootFolder_Version23_ConsistencyChecker(this, diRootFolder, lstMessages, bAllowNoInstalledElems, bAllowNoInstalledElems);
					else if (vi.MinorVersion == 2)
						return new ProfileRootFolder_Version22_ConsistencyChecker(this, diRootFolder, lstMessages, bAllowNoInstalledElems, _bAllowAdditionalFiles);
					else //MINOR_VERSION_DIPSAS_OLD_ICON_SUPPORT
						return new ProfileRootFolder_Version20_ConsistencyChecker(this, diRootFolder, lstMessages, bAllowNoInstalledElems, _bAllowAdditionalFiles);
				} 
			
				// Reached for majors other than 2 and 3: minor 0 selects the 1.0 lists and minor 1
				// or more the 1.1 lists; a negative minor falls through.
				if (vi.MinorVersion == 0)
				{
					// try to detect any pre ElreVia version checker files
					return new ProfileRootFolder_Version10_ConsistencyChecker(this, diRootFolder, lstMessages, bAllowNoInstalledElems, _bAllowAdditionalFiles);
				}
				else if (vi.MinorVersion >= 1)
				{
					return new ProfileRootFolder_Version11_ConsistencyChecker(this, diRootFolder, lstMessages, bAllowNoInstalledElems, _bAllowAdditionalFiles);	
				}
			}
			// With a null vi this reports formatinfo as missing. If the file exists, nothing is
			// reported. Either way no checker is returned, so no root-file checks follow.
			CheckForFile(diRootFolder, "formatinfo", lstMessages, false);
			return null;
		}

		/// <summary>
		/// Base of the version-specific root checks. Subclasses supply the file lists; the base
		/// checks the necessary files through the outer CheckForFile and then collects unlisted
		/// files.
		/// </summary>
		abstract class RootFolderFileConsistencyChecker
		{
			DirectoryInfo _diRootFolder;
			bool _bAllowNoInstalledElems;
			bool _bAllowAdditionalFiles;
			/// <summary>
			/// Filled by CheckForAdditionalFiles and exposed through NotNecessaryFiles.
			/// </summary>
			List<string> _lstNotNecessaryFiles = new List<string>();
			protected List<string> _lstMessages;
			protected FileSystemRepositoryProfileConsistencyChecker _parent;

			protected RootFolderFileConsistencyChecker(
				FileSystemRepositoryProfileConsistencyChecker parent,
				DirectoryInfo diRootFolder, List<string> lstMessages,
				bool bAllowNoInstalledElems, bool bAllowAdditionalFiles)
			{
				Debug.Assert(parent != null);
				Debug.Assert(diRootFolder != null);
				Debug.Assert(lstMessages != null);
				_parent = parent;
				_diRootFolder = diRootFolder;
				_lstMessages = lstMessages;
				_bAllowNoInstalledElems = bAllowNoInstalledElems;
				_bAllowAdditionalFiles = bAllowAdditionalFiles;
			}

			/// <summary>
			/// The AfterCheckForNecessaryFiles hook sees the messages from the necessary-file pass
			/// before any unlisted files are collected.
			/// </summary>
			public void CheckForFiles()
			{
				CheckForNecessaryFiles();
				CheckForAdditionalFiles();
			}

			private void CheckForAdditionalFiles()
			{
				FileInfo[] files = _diRootFolder.GetFiles();
				foreach (FileInfo fi in files)
				{
					// A file counts as listed if it matches a necessary or an always-allowed name,
					// ignoring case; THUMBS.DB, for example, is accepted.
					bool bIsNecessaryFile = false;
					foreach (string stNecessaryFile in NecessaryFileNames)
					{
						if (stNecessaryFile.Equals(fi.Name, StringComparison.OrdinalIgnoreCase))
						{
							bIsNecessaryFile = true;
							break;
						}
					}
					if (!bIsNecessaryFile)
					{
						foreach (string stAllowedFile in AlwaysAllowedFileNames)
						{
							if (stAllowedFile.Equals(fi.Name, StringComparison.OrdinalIgnoreCase))
							{
								bIsNecessaryFile = true;
								break;
							}
						}
					}
					if (!bIsNecessaryFile)
						_lstNotNecessaryFiles.Add(fi.Name);
				}
			}

			private void CheckForNecessaryFiles()
			{
				bool bAllowMissingFile;
				foreach (string stFile in NecessaryFileNames)
				{
					// A missing file is excused only when no elements are installed and its name
					// appears in AllowedMissingFilePathsWhenEmpty, compared ignoring case.
					if (_bAllowNoInstalledElems)
					{
						string[] allowed = AllowedMissingFilePathsWhenEmpty;
						bAllowMissingFile = (Array.Find(allowed, delegate(string stAllowed)
						{
							return stAllowed.Equals(stFile, StringComparison.OrdinalIgnoreCase);
						}) != null);
					}
					else
						bAllowMissingFile = false;
					_parent.CheckForFile(_diRootFolder, stFile, _lstMessages, bAllowMissingFile);
				}
				AfterCheckForNecessaryFiles();
			}

			public string[] NotNecessaryFiles
			{
				// Returns a new array, so callers cannot change the collected list.
				get { return _lstNotNecessaryFiles.ToArray(); }
			}

			protected virtual void AfterCheckForNecessaryFiles()
			{
			}

			protected virtual string[] AllowedMissingFilePathsWhenEmpty
			{
				get { return new string[] { }; }
			}

			protected virtual string[] AlwaysAllowedFileNames
			{
				// Accepted in the root in addition to the necessary names.
				get { return new string[] { "Thumbs.db", "formatinfo" }; }
			}

			/// <summary>
			/// Each subclass in this file builds a new array on every access.
			/// </summary>
			protected abstract string[] NecessaryFileNames { get; }
		}

		class LegacyOnlyRootFolderFileConsistencyChecker : RootFolderFileConsistencyChecker
		{
			bool _bAllowMissingLegacyFiles;

			public LegacyOnlyRootFolderFileConsistencyChecker(
				FileSystemRepositoryProfileConsistencyChecker parent,
				DirectoryInfo diRootFolder, List<string> lstMessages,
				bool bAllowNoInstalledElems, bool bAllowAdditionalFiles, bool bAllowMissingLegacyFiles) : base(parent, diRootFolder, lstMessages, bAllowNoInstalledElems, bAllowAdditionalFiles)
			{
				_bAllowMissingLegacyFiles = bAllowMissingLegacyFiles;
			}


			#region RootFolderFileConsistencyChecker Members

			protected override void AfterCheckForNecessaryFiles()
			{
				// Example: if all four legacy names were reported missing into an otherwise empty
				// list, Count is 4, and with missing legacy files allowed the whole list is
				// cleared. A partial set of files keeps its messages. The test counts every
				// message in the shared list, not only those from this pass.
				if(_bAllowMissingLegacyFiles && _lstMessages.Count == NecessaryFileNames.Length)
					_lstMessages.Clear();
			}

			protected override string[] NecessaryFileNames
			{
				get
				{
					// The inputs, repositoryinfo and compileinfo root files, plus an application
					// file named from the repository name.
					string[] filenames = {
						FileSystemRepositorySourceWrapper.RootFile_inputs, 
						FileSystemRepositorySourceWrapper.RootFile_repositoryinfo, 
						FileSystemRepositorySourceWrapper.RootFile_compileinfo, 
						string.Format("{0}.app", Utilities.RepositoryApplicationName(_parent._stReposName)),
					};
					return filenames;
				}
			}

			#endregion
		}

		/// <summary>
		/// Root lists for 1.0. Subclasses extend both lists through the two Additionally hooks
		/// instead of overriding the properties.
		/// </summary>
		class ProfileRootFolder_Version10_ConsistencyChecker : RootFolderFileConsistencyChecker
		{
			public ProfileRootFolder_Version10_ConsistencyChecker(
				FileSystemRepositoryProfileConsistencyChecker parent,
				DirectoryInfo diRootFolder, List<string> lstMessages,
				bool bAllowNoInstalledElems, bool bAllowAdditionalFiles)
				: base(parent, diRootFolder, lstMessages, bAllowNoInstalledElems, bAllowAdditionalFiles)
			{
			}

			#region RootFolderFileConsistencyChecker Members

			protected override string[] NecessaryFileNames
			{
				get
				{
					string[] filenames = {
						FileSystemRepositorySourceWrapper.RootFile_inputs, 
						FileSystemRepositorySourceWrapper.RootFile_repositoryinfo, 
						FileSystemRepositorySourceWrapper.RootFile_compileinfo, 
						FileSystemRepositorySourceWrapper.RootFile_formatinfo,
						FileSystemRepositorySourceWrapper.RootFile_profileinfo,
						FileSystemRepositorySourceWrapper.RootFile_timestamp,
						string.Format("{0}.app", Utilities.RepositoryApplicationName(_parent._stReposName)),
					};
					List<string> additionalFiles = new List<string>();
					additionalFiles.AddRange(filenames);
					additionalFiles.AddRange(AdditionallyNecessaryFiles);
					return additionalFiles.ToArray();
				}
			}

			/// <summary>
			/// Excused when no elements are installed: the first three names and the application
			/// file. formatinfo, profileinfo and timestamp stay required.
			/// </summary>
			protected override string[] AllowedMissingFilePathsWhenEmpty
			{
				get 
				{
					string[] filenames = {
						FileSystemRepositorySourceWrapper.RootFile_inputs, 
						FileSystemRepositorySourceWrapper.RootFile_repositoryinfo, 
						FileSystemRepositorySourceWrapper.RootFile_compileinfo, 
						string.Format("{0}.app", Utilities.RepositoryApplicationName(_parent._stReposName))
					};

					List<string> additionalFiles = new List<string>();
					additionalFiles.AddRange(filenames);
					additionalFiles.AddRange(AdditionallyAllowedFilesIfEmpty);
					return additionalFiles.ToArray();
				}
			}

			protected virtual string[] AdditionallyNecessaryFiles
			{
				get
				{
					return new string[] { };
				}
			}

			protected virtual string[] AdditionallyAllowedFilesIfEmpty
			{
				get
				{
					return new string[] { };
				}
			}

			#endregion
		}

		/// <summary>
		/// Adds VisualElements.dll and VisualElements.jar as required. It keeps the 1.0 excuse
		/// list, so these two files are required even with no elements installed.
		/// </summary>
		class ProfileRootFolder_Version11_ConsistencyChecker : ProfileRootFolder_Version10_ConsistencyChecker
		{
			public ProfileRootFolder_Version11_ConsistencyChecker(
				FileSystemRepositoryProfileConsistencyChecker parent,
				DirectoryInfo diRootFolder, List<string> lstMessages,
				bool bAllowNoInstalledElems, bool bAllowAdditionalFiles)
				: base(parent, diRootFolder, lstMessages, bAllowNoInstalledElems, bAllowAdditionalFiles)
			{
			}

			#region RootFolderFileConsistencyChecker Members

			protected override string[] AdditionallyNecessaryFiles
			{
				get
				{
					return new string[] { "VisualElements.dll", "VisualElements.jar" };
				}
			}

			#endregion
		}

		/// <summary>
		/// Used for 2.0, 2.1 and any other 2.x except 2.2 and 2.3.
		/// </summary>
		class ProfileRootFolder_Version20_ConsistencyChecker : RootFolderFileConsistencyChecker
		{
			public ProfileRootFolder_Version20_ConsistencyChecker(
				FileSystemRepositoryProfileConsistencyChecker parent,
				DirectoryInfo diRootFolder, List<string> lstMessages,
				bool bAllowNoInstalledElems, bool bAllowAdditionalFiles)
				: base(parent, diRootFolder, lstMessages, bAllowNoInstalledElems, bAllowAdditionalFiles)
			{
			}

			#region RootFolderFileConsistencyChecker Members

			/// <summary>
			/// With no elements installed, the two VisualElements files may also be missing.
			/// </summary>
			protected override string[] AllowedMissingFilePathsWhenEmpty
			{
				get
				{
					string[] filenames = {
						FileSystemRepositorySourceWrapper.RootFile_inputs, 
						FileSystemRepositorySourceWrapper.RootFile_repositoryinfo,
						"VisualElements.dll", 
						"VisualElements.jar"
					};
					return filenames;
				}
			}

			/// <summary>
			/// Unlike the 1.x lists, compileinfo and the application file are not required.
			/// </summary>
			protected override string[] NecessaryFileNames
			{
				get
				{
					string[] filenames = {
						FileSystemRepositorySourceWrapper.RootFile_inputs, 
						FileSystemRepositorySourceWrapper.RootFile_repositoryinfo, 
						FileSystemRepositorySourceWrapper.RootFile_formatinfo,
						
						FileSystemRepositorySourceWrapper.RootFile_profileinfo,
						FileSystemRepositorySourceWrapper.RootFile_timestamp,
						"VisualElements.dll", 
						"VisualElements.jar"
					};
					return filenames;
				}
			}

			#endregion
		}

		/// <summary>
		/// Same as the 2.0 lists, plus interfaceversioninfo in both the required and the excusable
		/// list.
		/// </summary>
		class ProfileRootFolder_Version22_ConsistencyChecker : RootFolderFileConsistencyChecker
		{
			public ProfileRootFolder_Version22_ConsistencyChecker(
				FileSystemRepositoryProfileConsistencyChecker parent,
				DirectoryInfo diRootFolder, List<string> lstMessages,
				bool bAllowNoInstalledElems, bool bAllowAdditionalFiles)
				: base(parent, diRootFolder, lstMessages, bAllowNoInstalledElems, bAllowAdditionalFiles)
			{
			}

			#region RootFolderFileConsistencyChecker Members

			protected override string[] AllowedMissingFilePathsWhenEmpty
			{
				get
				{
					string[] filenames = {
						FileSystemRepositorySourceWrapper.RootFile_inputs, 
						FileSystemRepositorySourceWrapper.RootFile_interfaceversioninfo,
						FileSystemRepositorySourceWrapper.RootFile_repositoryinfo, 
						"VisualElements.dll", 
						"VisualElements.jar"
					};
					return filenames;
				}
			}

			protected override string[] NecessaryFileNames
			{
				get
				{
					string[] filenames = {
						FileSystemRepositorySourceWrapper.RootFile_inputs, 
						FileSystemRepositorySourceWrapper.RootFile_repositoryinfo, 
						FileSystemRepositorySourceWrapper.RootFile_formatinfo,
						FileSystemRepositorySourceWrapper.RootFile_interfaceversioninfo,
						FileSystemRepositorySourceWrapper.RootFile_profileinfo,
						FileSystemRepositorySourceWrapper.RootFile_timestamp,
						"VisualElements.dll", 
						"VisualElements.jar"
					};
					return filenames;
				}
			}

			#endregion
		}

		/// <summary>
		/// Extends both 2.2 lists with translatedtexts.
		/// </summary>
		class ProfileRootFolder_Version23_ConsistencyChecker : ProfileRootFolder_Version22_ConsistencyChecker
		{
			public ProfileRootFolder_Version23_ConsistencyChecker(
				FileSystemRepositoryProfileConsistencyChecker parent,
				DirectoryInfo diRootFolder, List<string> lstMessages,
				bool bAllowNoInstalledElems, bool bAllowAdditionalFiles)
				: base(parent, diRootFolder, lstMessages, bAllowNoInstalledElems, bAllowAdditionalFiles)
			{
			}

			#region RootFolderFileConsistencyChecker Members

			protected override string[] AllowedMissingFilePathsWhenEmpty
			{
				get
				{
					List<string> filenames = new List<string>();
					filenames.AddRange(base.AllowedMissingFilePathsWhenEmpty);
					filenames.Add(FileSystemRepositorySourceWrapper.RootFile_translatedtexts);
					return filenames.ToArray();
				}
			}

			protected override string[] NecessaryFileNames
			{
				get
				{
					List<string> filenames = new List<string>();
					filenames.AddRange(base.NecessaryFileNames);
					filenames.Add(FileSystemRepositorySourceWrapper.RootFile_translatedtexts);
					return filenames.ToArray();
				}
			}

			#endregion
		}

		/// <summary>
		/// Used for every 3.x and inherits the 2.3 lists.
		/// </summary>
		class ProfileRootFolder_Version33_ConsistencyChecker : ProfileRootFolder_Version23_ConsistencyChecker
		{
			public ProfileRootFolder_Version33_ConsistencyChecker(
				FileSystemRepositoryProfileConsistencyChecker parent,
				DirectoryInfo diRootFolder, List<string> lstMessages,
				bool bAllowNoInstalledElems, bool bAllowAdditionalFiles)
				: base(parent, diRootFolder, lstMessages, bAllowNoInstalledElems, bAllowAdditionalFiles)
			{

			}
			protected override string[] NecessaryFileNames
			{
				get
				{
					List<string> necessaryFiles = new List<string>(base.NecessaryFileNames);
					// Remove drops the first exact, case-sensitive match. The jar stays in the
					// excuse list. A leftover jar becomes an unlisted file and is reported when
					// extra files are not tolerated (3.0 to 3.3).
					necessaryFiles.Remove("VisualElements.jar");
					return necessaryFiles.ToArray();
				}
			}
		}
	}
}
