using System; 
using System.IO; 
using System.Collections.Generic; 
using System.Diagnostics; 

using PELTELOR.ElreVia.Core; 
using PELTELOR.ElreVia.Core.Components; 
using PELTELOR.ElreVia.Core.LanguageModel; 
using PELTELOR.ElreVia.Core.Objects; 
using PELTELOR.ElreVia.VisualElemRepository.Profiles; 
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// A wrapper class for an UNSTRUCTURED source of an visualization repository.
	/// </summary>
	public class FileSystemRepositorySourceWrapper
	{
		/// <summary>
		/// Text encoding used for all interface version, time stamp and symbol information files.
		/// </summary>
		public static readonly System.Text.Encoding ENCODING = System.Text.Encoding.UTF8;

		/// <summary>
		/// Root folder of an source where the visualization profiles are maintained
		/// </summary>
		internal const string PROFILES_ROOT_FOLDER     = "profiles";

		/// <summary>
		/// Root folder of an source where the visualization extensions are maintained
		/// </summary>
		internal const string EXTENSIONS_ROOT_FOLDER     = "extensions";

		/// <summary>
		/// major version of the format.
		/// </summary>
		public const int MAJOR_VERSION = 1;

		/// <summary>
		/// minor version of the format.
		/// </summary>
		public const int MINOR_VERSION = 0;

		/// <summary>
		/// Information about the format version.
		/// </summary>
		public const string FORMAT_INFO_FILENAME = "formatinfo";

		/// <summary>
		/// the EditTimeStamp of a profile
		/// </summary>
		public const string TIMESTAMP_FILENAME = "timestamp"; 

		/// <summary>
		/// the profile information of a profile
		/// </summary>
		public const string PROFILEINFO_FILENAME = "profileinfo";

		/// <summary>
		/// the interface version information about a profile
		/// </summary>
		public const string INTERFACEVERSIONINFO_FILENAME = "interfaceversioninfo";

		// The file names of a root folder as the consistency checkers read them.
		internal const string RootFile_formatinfo = FORMAT_INFO_FILENAME;
		internal const string RootFile_timestamp = TIMESTAMP_FILENAME;
		internal const string RootFile_profileinfo = PROFILEINFO_FILENAME;
		internal const string RootFile_interfaceversioninfo = INTERFACEVERSIONINFO_FILENAME;
		internal const string RootFile_compileinfo = FileSystemRepositorySourceProfileWrapper.CompileInfoFileName;
		internal const string RootFile_repositoryinfo = FileSystemRepositorySourceProfileWrapper.RepositoryInfoFileName;
		internal const string RootFile_inputs = FileSystemRepositorySourceProfileWrapper.InputsFileName;
		internal const string RootFile_translatedtexts = FileSystemRepositorySourceProfileWrapper.PersistantTextsTable;
			
		#region *** construction ******************************************************************

		public FileSystemRepositorySourceWrapper(RepositorySource src)
			: this()
		{
			Debug.Assert(src != null);
			_mySrc = src;
			
			_profiles.AddRange(_mySrc.PreloadedProfiles());
			_extensions.AddRange(_mySrc.PreloadedExtensions());
		}

		private FileSystemRepositorySourceWrapper()
		{
		}

		#endregion *** construction ***************************************************************

		#region *** writing ************************************************************************

		/// <summary>
		/// Adds an element to a profile by change information; nothing will be changed in current loaded underlying profile
		/// or the source of it.
		/// Use it for accumulating change information by targeted profile; the real add operation will be proved
		/// by method 'Update'.
		/// </summary>
		internal IVisualElementIdentification InstallElement(string stLibDisplayName, VisualizationProfile profile, ISignature signElement, string stMainElementLibrary, string[] stsLibsToLoad)
		{
			System.Diagnostics.Debug.Assert(stMainElementLibrary != null,"stMainElementLibrary != null");
			string stContainedMain;
			// The first install into a profile fixes its main library, compared
			// case-insensitively. Update never clears this entry, so later installs into the same
			// profile through this wrapper must name the same library or get
			// AmbigousMainLibrariesException. The entry is recorded before the duplicate-type
			// check below, so it stays even when that check throws.
			if (_dictProfilesToMainLib.TryGetValue(profile, out stContainedMain))
			{
				if (!stContainedMain.Equals(stMainElementLibrary, StringComparison.OrdinalIgnoreCase))
				{
					throw new AmbigousMainLibrariesException(stContainedMain, stMainElementLibrary);
				}
			}
			else
				_dictProfilesToMainLib.Add(profile, stMainElementLibrary);

			Debug.Assert(profile != null);
			RepositoryProfile repProfile = profile.RepositoryProfileInternal; 
			Debug.Assert(repProfile.Profile == profile);

			VisualElementIdentification ident = new VisualElementIdentification(signElement, stLibDisplayName, stsLibsToLoad);
			// A type name clashes only when it comes from a different installation library. Names
			// compare case-insensitively, libraries by ordinal equality. For example, "Button"
			// from library A and "BUTTON" from library B throw, while reinstalling "Button" from A
			// passes. Both the loaded content and installs already queued for this profile are
			// checked.
			if (ContainsElementType(repProfile, ident.TypeName, stLibDisplayName))
			{
				throw new VisualElementRepositoryNoTwoSameElementTypesException(ident.TypeName);
			}

			ChangeInstallationInformation info;
			// Installs are queued per profile. The RepositoryProfile captured by the first call is
			// the one Update later derives from.
			if (!_dictElemsToInstallByProfile.TryGetValue(profile, out info))
			{
				info = new ChangeInstallationInformation(repProfile);
				_dictElemsToInstallByProfile[profile] = info;
			}
			info.Elements.Add(ident);

			return ident;
		}

		/// <summary>
		/// Removes an element from a profile by change information; nothing will be changed in current loaded underlying profile
		/// or the source of it.
		/// Use it for accumulating change information by targeted profile; the real add operation will be proved
		/// by method 'Update'.
		/// </summary>
		internal void UninstallElement(VisualizationProfile profile, IVisualElementIdentification identification)
		{
			Debug.Assert(profile != null);
			RepositoryProfile repProfile = profile.RepositoryProfileInternal; 
			Debug.Assert(repProfile.Profile == profile);

			ChangeInstallationInformation info;
			// Removals are only queued here. DeriveChangedProfile matches them to current elements
			// by type name, not by identity.
			if (!_dictElemsToUninstallByProfile.TryGetValue(profile, out info))
			{
				info = new ChangeInstallationInformation(repProfile);
				_dictElemsToUninstallByProfile[profile] = info;
			}
			info.Elements.Add(identification);
		}

		/// <summary>
		/// Updates and reconciles all profiles of source folder; all uncommitted changes before will be
		/// commited both in current underlying structure and source folder of the repository.
		/// </summary>
		/// <param name="callback">Callback implementation for showing progress if applicable</param>
		/// <param name="forcedUpdateProfile">profile which will be updated in all case</param>
		/// <returns>Array of invoved profiles after updatng</returns>
		internal RepositoryProfile[] Update(PercentageLongRunningCallback callback, RepositoryProfile forcedUpdateProfile)
		{
			UndoManager undoMan = new UndoManager();
			RepositoryProfile[] invoved;

			try
			{
				// This builds duplicated profiles whose content is reassigned through undoable
				// actions. A later failure therefore also restores in-memory content, not only
				// files.
				invoved = DeriveNewProfiles(forcedUpdateProfile, undoMan);
			
				// With no queued changes and no forced profile, nothing is written. The format
				// info file and the installed/uninstalled lists are then left untouched.
				if (invoved.Length > 0)
				{
					string stProfileRootDirForFileSystem;
	
					// Combining with an empty name yields the profiles root folder itself. It must
					// exist before the profile wrappers write into it.
					stProfileRootDirForFileSystem = ProfilesRelativePath("");
					if (!Directory.Exists(stProfileRootDirForFileSystem))
						undoMan.DoAction(new CreateFolderAction(stProfileRootDirForFileSystem));

					foreach(RepositoryProfile profile in invoved)
					{
						string stMainLib;
						// Profiles reached only by uninstalls or by forcing have no recorded main
						// library, so it is taken from the profile itself.
						if (! _dictProfilesToMainLib.TryGetValue(profile._Profile, out stMainLib))
							stMainLib = Utilities.GetMainLibraryDisplayNameFromProfile(profile.Profile);

						Debug.Assert(stMainLib != null, "stMainLib != null");
						LibraryPlaceholderDefinitions placeholders
							= LibrariesInformationUtil.CreateVisuLibraryPlaceholderDefinitionsIf(stMainLib);
						Debug.Assert(placeholders != null, "placeholders != null");

						FileSystemRepositorySourceProfileWrapper wrapper = new FileSystemRepositorySourceProfileWrapper(_mySrc, profile);
						bool bOlderThan3520 = !VisuCodeConverter.ConversionApplicationGenerator.IsVisuElems_GE_3_5_2_0(stMainLib);
						// Extensions get only the main library placeholders plus the profile path
						// to link. Plain profiles also merge placeholders derived from their own
						// content.
						if (profile.Profile is IVisualizationExtension)
						{
							wrapper.Update(undoMan, callback,
							               invoved.Length, placeholders, bOlderThan3520, true
							               , ((IVisualizationExtension) profile.Profile).ProfilePathToLink);
						}
						else
						{
							LibraryPlaceholderDefinitions mainLibPlaceholders = new LibraryPlaceholderDefinitions(stMainLib, profile.Content);

							placeholders.Merge(mainLibPlaceholders);

							wrapper.Update(undoMan, callback, invoved.Length, placeholders, bOlderThan3520, false, string.Empty);
						}

					}
					
					// The old file is deleted and the new one written as two separate undoable
					// actions, so a rollback can restore the previous format info. Both run only
					// after every profile has been written.
					if (File.Exists(RepositoryRelativePath(FORMAT_INFO_FILENAME)))
						undoMan.DoAction(new DeleteFileAction(RepositoryRelativePath(FORMAT_INFO_FILENAME)));
					
					undoMan.DoAction(
						new WriteFormatInfoFileAction(RepositoryRelativePath(FORMAT_INFO_FILENAME), MAJOR_VERSION, MINOR_VERSION));

					// The result lists are replaced only after all writes succeeded. If Update
					// fails, the queues below keep their content, so the same changes can be
					// committed again.
					CollectElementsFromDictionary(_lstInstalledElements, _dictElemsToInstallByProfile);
					CollectElementsFromDictionary(_lstUninstalledElements, _dictElemsToUninstallByProfile);

					_dictElemsToInstallByProfile.Clear();
					_dictElemsToUninstallByProfile.Clear();
				}
				
			} 
			catch(Exception ex) 
			{
				Debug.WriteLine(ex.Message);
				// Every action recorded so far, including the in-memory content reassignment, is
				// reverted before the exception is rethrown.
				undoMan.RestoreState();

				throw;
			}
			finally
			{
				undoMan.Finish();

				// This runs on success and on failure alike. The primary project's undo history is
				// dropped whenever Update is called, even when nothing was written.
				IProject primProj = SystemInstances.Engine.Projects.PrimaryProject;

				if (primProj != null)
					SystemInstances.ObjectMgr.GetUndoManager(primProj.Handle).Clear();
			}

			return invoved;
		}

		internal void DestroyRepository()
		{
			FileUtilities.DeleteFolderContents(_mySrc.RootFolder);
		}

		/// <summary>
		/// Copies the folder of an existing profile into the folder of the destination profile.
		/// </summary>
		internal void DuplicateProfile(string stOldProfile, VisualizationProfile profileDest)
		{
			Debug.Assert(stOldProfile != null);
			Debug.Assert(profileDest != null);

			UndoManager undoMan = new UndoManager();

			try
			{
				string stSourcePath = ProfilesRelativePath(stOldProfile);
				string stDestPath = ProfilesRelativePath(profileDest.Name);
				// If the copy throws, the undo manager reverts what the copy action recorded
				// before rethrowing.
				undoMan.DoAction(new CopyDirectoryRecursivelyAction(stSourcePath, stDestPath));
			}
			catch
			{
				undoMan.RestoreState();
				throw;
			}
			finally
			{
				undoMan.Finish();
			}
		}

		/// <summary>
		/// Copies the folder of an existing extension into the folder of the destination extension.
		/// </summary>
		internal void DuplicateExtension(VisualizationProfile profileOld, VisualizationProfile profileDest)
		{
			Debug.Assert(profileOld != null);
			Debug.Assert(profileDest != null);
			Debug.Assert(profileOld is IVisualizationExtension);
			Debug.Assert(profileDest is IVisualizationExtension);

			UndoManager undoMan = new UndoManager();

			try
			{
				string stSourcePath = ExtensionsRelativePath((IVisualizationExtension)profileOld);
				string stDestPath = ExtensionsRelativePath((IVisualizationExtension)profileDest);
				undoMan.DoAction(new CopyDirectoryRecursivelyAction(stSourcePath, stDestPath));
			}
			catch
			{
				undoMan.RestoreState();
				throw;
			}
			finally
			{
				undoMan.Finish();
			}
		}

		/// <summary>
		/// Deletes the folder of a profile or an extension if it exists.
		/// </summary>
		internal void DeleteProfile(VisualizationProfile profileToDelete, bool bExtension)
		{
			Debug.Assert(profileToDelete != null);

			UndoManager undoMan = new UndoManager();

			try
			{
				string stProfilePath = string.Empty;
				if (bExtension)
				{
					// bExtension must agree with the profile's real type; otherwise this cast
					// throws InvalidCastException.
					IVisualizationExtension extension = (IVisualizationExtension)profileToDelete;
					stProfilePath = ExtensionsRelativePath(extension);
				}
				else
				{
					stProfilePath = ProfilesRelativePath(profileToDelete.Name);
				}

				// A profile without a folder is not an error. Nothing is recorded and nothing is
				// deleted.
				if (Directory.Exists(stProfilePath))
					undoMan.DoAction(new DeleteFolderAction(stProfilePath));
			}
			catch
			{
				undoMan.RestoreState();
				throw;
			}
			finally
			{
				undoMan.Finish();
			}
		}


		#endregion *** writing ************************************************************************

		#region *** properties/query *************************************************************

		/// <summary>
		/// Returns the installed after the last update.
		/// Only valid for one instance of the wrapper after updating and reading anew.
		/// </summary>
		internal IVisualElementIdentification[] InstalledElements
		{
			get
			{
				// Returns a copy. The content is replaced by each Update that involved at least
				// one profile.
				return _lstInstalledElements.ToArray();
			}
		}

		/// <summary>
		/// Returns the uninstalled after the last update.
		/// Only valid for one instance of the wrapper after updating and reading anew.
		/// </summary>
		internal IVisualElementIdentification[] UninstalledElements
		{
			get
			{
				return _lstUninstalledElements.ToArray();
			}
		}
		
		private static void CollectElementsFromDictionary(
			List<IVisualElementIdentification>                                               idents, 
			Dictionary<VisualizationProfile, ChangeInstallationInformation> dict)
		{
			Debug.Assert(dict != null);
			Debug.Assert(idents != null);
			
			// The target list is emptied first, so it reflects only the last committed batch.
			idents.Clear();

			foreach(KeyValuePair<VisualizationProfile, ChangeInstallationInformation> entry in dict)
			{
				foreach(IVisualElementIdentification ident in entry.Value.Elements)
					idents.Add(ident);
			}

		}

		#endregion *** properties/query *************************************************************

		#region *** reading ************************************************************************

		/// <summary>
		/// Reads profiles structurally in memory; limitations: they do not contain any element information
		/// yet after this method; use method 'ReadProfile' afterwards to obtain complete data.
		/// </summary>
		public void ReadStructural()
		{
			VersionInfo fileVersionInfo = new VersionInfo(RepositoryRelativePath(FORMAT_INFO_FILENAME), ENCODING);

			// A legacy-only repository returns here without recomputing _bContainsLegacy, so that
			// field keeps its previous value.
			if (fileVersionInfo.LegacyOnly)
			{
				if (Directory.Exists(_mySrc.RootFolder))
					ReadLegacy();
				return;
			}
			else
			{
				// An unknown major format version loads nothing and raises no error.
				if (fileVersionInfo.MajorVersion != MAJOR_VERSION)
					return;
			
				// This throws DirectoryNotFoundException when the profiles folder is missing.
				// Unlike extension companies, there is no null fallback, and that exception is not
				// caught here.
				string[] stsProfileDirs = GetProfileFolders();
				foreach(string stProfilePath in stsProfileDirs)
				{
					string stProfileName = Path.GetFileName(stProfilePath);
					
					try
					{
						long lTimestamp;
						VersionInfo vi;
						ProfileInformation profileInfo;

						ReadProfileInformation(stProfilePath, out lTimestamp, out vi, out profileInfo);

						// Profiles whose own format major version is above 3 are skipped.
						if (vi.MajorVersion <= 3)
						{
							profileInfo.InterfaceVersionInfo = new VersionInfo(RepositoryRelativePath(stProfilePath, INTERFACEVERSIONINFO_FILENAME), ENCODING);

							_profiles.Add(
									new VisualizationProfile(
									stProfileName
									, _mySrc 
									, profileInfo));
						}
					}
					catch
					{
						// onto next profile
					}
				}
			}

			_bContainsLegacy = CheckForLegacy();
		}

		/// <summary>
		/// Reads extensions structurally in memory; limitations: they do not contain any element information
		/// yet after this method; use method 'ReadProfile' afterwards to obtain complete data.
		/// </summary>
		public void ReadStructuralExtension()
		{
			VersionInfo fileVersionInfo = new VersionInfo(RepositoryRelativePath(FORMAT_INFO_FILENAME), ENCODING);

			if (fileVersionInfo.LegacyOnly)
			{
				if (Directory.Exists(_mySrc.RootFolder))
				{
					ReadLegacy();
				}
				return;
			}
			else
			{
				if (fileVersionInfo.MajorVersion != MAJOR_VERSION)
				{
					return;
				}

				string[] stsCompanies = GetExtensionCompanies();
				
				// A missing extensions folder yields null and means no extensions. Failures
				// listing names or versions are not caught and propagate.
				if (stsCompanies != null)
				foreach(string stCompanyPath in stsCompanies)
				{
					string company = Path.GetFileName(stCompanyPath);
					string[] stsNames = GetExtensionNames(stCompanyPath);
					foreach (string stPath in stsNames)
					{
						string[] stVersionPaths = GetExtensionVersions(stPath);
						string stName = Path.GetFileName(stPath);

						// The layout is extensions/<company>/<name>/<version>, and each version
						// folder is read like a profile folder.
						foreach(string stVersionPath in stVersionPaths)
						{
							try
							{
                                string stVersion = Path.GetFileName(stVersionPath);

								long lTimestamp;
								VersionInfo vi;
								ProfileInformation profileInfo;

								ReadProfileInformation(stVersionPath, out lTimestamp, out vi, out profileInfo);

								if (vi.MajorVersion <= 3)
								{
									profileInfo.InterfaceVersionInfo = new VersionInfo(RepositoryRelativePath(stVersionPath, INTERFACEVERSIONINFO_FILENAME), ENCODING);

									_extensions.Add(
										new VisualizationExtension(
											company, 
											stName,
											stVersion,
											_mySrc,
											profileInfo));
								}
							}
							catch
							{
								// onto next profile
							}
						}
					}
				}
				
				
			}

			_bContainsLegacy = CheckForLegacy();
		}

		/// <summary>
		/// Reads a profile from source and derives defined data for one profile.
		/// Also reads ProfileInformation from source.
		/// </summary>
		internal RepositoryProfile ReadProfile(VisualizationProfile profile, bool bLoadVisuProfileInformation)
		{
			Debug.Assert(profile != null);

			UndoManager undoMan = new UndoManager();
			
			try
			{
				if (bLoadVisuProfileInformation)
				{
					string stProfilePath = string.Empty;
					if (profile is IVisualizationExtension)
					{
						stProfilePath = ExtensionsRelativePath((IVisualizationExtension)profile);
					}
					else
					{
						stProfilePath = ProfilesRelativePath(profile.Name);
					}

					long lTimestamp;
					VersionInfo vi;
					ProfileInformation profileInfo;
					ReadProfileInformation(stProfilePath, out lTimestamp, out vi, out profileInfo);
					
					// Profile information with a major version above 3 is still assigned, but
					// without interface version info.
					if (vi.MajorVersion <= 3)
					{
						profileInfo.InterfaceVersionInfo = new VersionInfo(RepositoryRelativePath(stProfilePath, INTERFACEVERSIONINFO_FILENAME), ENCODING);
					}

					// The assignment is undoable, so a failure while reading the content restores
					// the previous profile information.
					undoMan.DoAction(new AssignProfileInformationAction(profile, profileInfo));
				}

				FileSystemRepositorySourceProfileWrapper wrapper = FileSystemRepositorySourceProfileWrapper.ForReading(_mySrc, profile);
				RepositoryContent content = wrapper.ReadRepositoryProfile();
				return new RepositoryProfile(profile, content);
			} 
			catch
			{
				undoMan.RestoreState();
				throw;
			}
			finally
			{
				undoMan.Finish();
			}
		}

		/// <summary>
		/// Returns a wrapper for reading structural.
		/// </summary>
		public static FileSystemRepositorySourceWrapper ForReading(RepositorySource src)
		{
			if (src == null)
				throw new ArgumentNullException("src");
	
			// Unlike the public constructor, this does not add the source's preloaded profiles or
			// extensions.
			return new FileSystemRepositorySourceWrapper() {_mySrc = src};
		}


		#endregion *** reading ************************************************************************

		#region *** properties/selector ************************************************************

		/// <summary>
		/// Contains a legacy repository either nor structural nor latest visu implementation. 
		/// </summary>
		public bool ContainsLegacyRepositoryContent
		{
			get
			{
				return _bContainsLegacy;
			}
		}


		internal ICollection<VisualizationProfile> PreLoadedProfiles
		{
			get
			{
				return _profiles;
			}
		}

		internal ICollection<VisualizationProfile> PreLoadedExtensions
		{
			get
			{
				return _extensions;
			}
		}

		#endregion *** properties/selector ************************************************************

		/// <summary>
		/// Checks consistency of transition from old repository to new one; does nothing but checking.
		/// 
		/// This method provokes that all old profiles are succesfully tranferred into latest visu
		/// files format of an repository.
		/// </summary>
		/// <param name="stRootfolder">where the new repository resides</param>
		/// <param name="stReposName">just for output messages</param>
		/// <param name="messages">output messages; returns on each message an standard inconsistent character, so prepending messages becomes quit easy</param>
		/// <returns>was fine or not</returns>
		internal static bool CheckConsistency(
			string                  stRootfolder,
			string                  stReposName, 
			bool                    mentionUnknownNewProfileVersions, 
			out string[]            messages)
		{
			Debug.Assert(stRootfolder != null);
			Debug.Assert(stReposName != null);
			
			List<string> lstMessages = new List<string>();

			if (!Directory.Exists(stRootfolder))
			{
				lstMessages.Add(string.Format(Strings.Consistency_RootfolderNotExisting, stReposName));
			}
			else
			{
				// An existing but completely empty root folder counts as consistent and produces
				// no messages.
				if ((Directory.GetFiles(stRootfolder).Length > 0) || (Directory.GetDirectories(stRootfolder).Length > 0))
				{
					VersionInfo fileVersionInfo = new VersionInfo(RepositoryRelativePath(stRootfolder, FORMAT_INFO_FILENAME), ENCODING);

					if (fileVersionInfo.LegacyOnly)
					{
						FileSystemRepositoryProfileConsistencyChecker checker = new FileSystemRepositoryProfileConsistencyChecker(stReposName, 
							true, false, true);

						checker.CheckConsistency(stRootfolder, lstMessages, false);
					}
					else
					{
						if (fileVersionInfo.MajorVersion != MAJOR_VERSION)
						{
							lstMessages.Add(string.Format(Strings.Consistency_IncompatibleVersion, stReposName));
						}
						else
						{
							FileSystemRepositoryProfileConsistencyChecker rootFolderChecker = new FileSystemRepositoryProfileConsistencyChecker(stReposName, 
								true, true, true);

							rootFolderChecker.CheckConsistency(stRootfolder, lstMessages, false);

							// Only the root format info's minor version is compared. For example,
							// a stored version 1.1 against MINOR_VERSION 0 lets the profile
							// checkers tolerate newer minor content.
							bool bMaybeMinorUpdate = fileVersionInfo.MinorVersion > MINOR_VERSION;

							string[] stsProfileDirs = GetProfileFolders(stRootfolder);
							foreach(string stCurrProfileDir in stsProfileDirs)
							{
								string stCurrProfile = Path.GetFileName(stCurrProfileDir);
								FileSystemRepositoryProfileConsistencyChecker checker 
									= new FileSystemRepositoryProfileConsistencyChecker(
										stReposName, 
										stCurrProfile, 
										bMaybeMinorUpdate,
										mentionUnknownNewProfileVersions);

								checker.CheckConsistency(stCurrProfileDir, lstMessages, false);
							}
						}
					}
				}
			}
			messages = lstMessages.ToArray();
			
			// The result is true only when no checker added a message.
			return (messages.Length == 0);
		}

		/// <summary>
		/// Returns visualization profile directories of assigned repository; Legacy repository
		/// profiles will no be returned.
		/// </summary>
		private static string[] GetProfileFolders(string stRootFolder)
		{
			string stProfilesFolder = RepositoryRelativePath(stRootFolder, PROFILES_ROOT_FOLDER);

			// Directory.GetDirectories throws DirectoryNotFoundException if the profiles folder
			// does not exist.
			string[] stsProfiles = Directory.GetDirectories(stProfilesFolder);
			
			return stsProfiles;
		}

		/// <summary>
		/// Returns visualization extension company directories of assigned repository; Legacy repository
		/// to install profiles will no be returned.
		/// </summary>
		private static string[] GetExtensionCompanies(string stRootFolder)
		{
			string stProfilesFolder = RepositoryRelativePath(stRootFolder, EXTENSIONS_ROOT_FOLDER);
			// Returns null rather than an empty array when there is no extensions folder. Callers
			// must check for null.
			if (Directory.Exists(stProfilesFolder))
				return Directory.GetDirectories(stProfilesFolder);
			return null;
		}

		/// <summary>
		/// Returns visualization extension name directories below a company directory.
		/// </summary>
		private static string[] GetExtensionNames(string stRootFolder)
		{
			string[] stsProfiles = Directory.GetDirectories(stRootFolder);
			
			return stsProfiles;
		}

		/// <summary>
		/// Returns visualization extension version directories below an extension name directory.
		/// </summary>
		private static string[] GetExtensionVersions(string stRootFolder)
		{
			string[] stsProfiles = Directory.GetDirectories(stRootFolder);
			
			return stsProfiles;
		}

		/// <summary>
		/// Returns visualization profile directories of the own repository source.
		/// </summary>
		private string[] GetProfileFolders()
		{
			return GetProfileFolders(_mySrc.RootFolder);
		}

		/// <summary>
		/// Returns visualization extension company directories of the own repository source.
		/// </summary>
		private string[] GetExtensionCompanies()
		{
			return GetExtensionCompanies(_mySrc.RootFolder);
		}

		/// <summary>
		/// New allowed profiles after update conversion including forced update profile.
		/// </summary>
		private RepositoryProfile[] DeriveNewProfiles(RepositoryProfile forcedUpdateProfile, UndoManager undoMan)
		{
			Debug.Assert(undoMan != null);
			
			// The dictionary is used as a set, so a profile that has both installs and removals,
			// and is also forced, is derived only once.
			Dictionary<RepositoryProfile, object> profilesToUpdate = new Dictionary<RepositoryProfile, object>();
			
			foreach(ChangeInstallationInformation info in _dictElemsToInstallByProfile.Values)
				profilesToUpdate[info.Profile] = null;

			foreach(ChangeInstallationInformation info in _dictElemsToUninstallByProfile.Values)
				profilesToUpdate[info.Profile] = null;

			if (forcedUpdateProfile != null && !profilesToUpdate.ContainsKey(forcedUpdateProfile))
				profilesToUpdate[forcedUpdateProfile] = null;

			List<RepositoryProfile> lstProfile = new List<RepositoryProfile>();

			foreach(RepositoryProfile profile in profilesToUpdate.Keys)
			{
				// The returned array holds the derived duplicates, not the profiles that were
				// queued.
				RepositoryProfile newProfile = DeriveChangedProfile(profile, undoMan);
				
				lstProfile.Add(newProfile);
			}
			
			return lstProfile.ToArray();
		}

		/// <summary>
		/// New elements and inputs will be derived by old existing elements and new ones after 'update' operation.
		/// </summary>
		private RepositoryProfile DeriveChangedProfile(RepositoryProfile profile, UndoManager undoMan)
		{
			Debug.Assert(profile != null);
			Debug.Assert(undoMan != null);

			Dictionary<string, IVisualElementIdentification> dictCurrent     = new Dictionary<string, IVisualElementIdentification>();

			// Elements are keyed by type name with case-sensitive default comparison, unlike the
			// case-insensitive duplicate check in ContainsElementType.
			foreach(IVisualElementIdentification ident in profile.Content.Elements)
				dictCurrent[ident.TypeName] = ident;

			ChangeInstallationInformation uninstInfo; 
			// Removals are applied before installs, so a type that is both uninstalled and
			// installed ends up installed. For example, current {A, B}, uninstall B and install C,
			// gives {A, C}.
			if (_dictElemsToUninstallByProfile.TryGetValue(profile._Profile, out uninstInfo))
				foreach(IVisualElementIdentification ident in uninstInfo.Elements)
					dictCurrent.Remove(ident.TypeName);

			ChangeInstallationInformation installInfo; 
			if (_dictElemsToInstallByProfile.TryGetValue(profile._Profile, out installInfo))
				foreach(IVisualElementIdentification ident in installInfo.Elements)
					dictCurrent[ident.TypeName] = ident;

			RepositoryProfile newProfile = profile.Duplicate();
			
			// reassign idents in new content
			IVisualElementIdentification[] idents = new IVisualElementIdentification[dictCurrent.Count];
			dictCurrent.Values.CopyTo(idents, 0);
			// The action also receives the old content and elements, so RestoreState can put them
			// back.
			undoMan.DoAction(new AssignElementsToContentAction(newProfile._Content, profile._Content, idents, profile.Content.Elements));

			// Inputs are rebuilt from the final element set only. Inputs offered only by removed
			// elements disappear.
			DeriveElementInputs(newProfile);

			return newProfile;
		}

		private void DeriveElementInputs(RepositoryProfile profile)
		{
			// Inputs with the same type name regardless of case collapse into one entry, and the
			// last element enumerated wins. For example, "Color" and "color" become one input.
			Dictionary<string, IVisualElementInputInformation> dictInputs     = new Dictionary<string, IVisualElementInputInformation>(StringComparer.OrdinalIgnoreCase);

			// collect inputs from remaining elements in dictionary
			foreach(IVisualElementIdentification ident in profile.Content.Elements)
				foreach(IVisualElementInputInformation input in ident.AvailableInputs)
					dictInputs[input.TypeName] = input;
			
			// assign these ones to new profile
			IVisualElementInputInformation[] inputs = new IVisualElementInputInformation[dictInputs.Count];
			dictInputs.Values.CopyTo(inputs, 0);
			profile._Content.Inputs = inputs;
			
			// assign inputs in all elements
			foreach(IVisualElementIdentification ident in profile.Content.Elements)
			{
				// Every element must be the concrete VisualElementIdentification; any other
				// implementation throws InvalidCastException here.
				VisualElementIdentification vi = (VisualElementIdentification) ident;
				vi.AssignInputs(profile.Content.Inputs);
			}
		}

		/// <summary>
		/// Checks two procedures:
		/// 1/ if element already exists within target profile
		/// 2/ if two same type names will occur
		/// </summary>
		private bool ContainsElementType(RepositoryProfile profile, string stType, string stSourceLib)
		{
			// Returns true on the first clash with an element from another library. Elements from
			// the same library never count.
			foreach(IVisualElementIdentification ident in profile.Content.Elements)
				if (stSourceLib != ident.InstallationLibrary && 
					string.Compare(stType, ident.TypeName, StringComparison.OrdinalIgnoreCase) == 0)
					return true;

			ChangeInstallationInformation info;
			if (_dictElemsToInstallByProfile.TryGetValue( (VisualizationProfile) profile.Profile, out info))
			{
				foreach(IVisualElementIdentification ident in info.Elements)
					if (stSourceLib != ident.InstallationLibrary &&
						string.Compare(stType, ident.TypeName, StringComparison.OrdinalIgnoreCase) == 0)
						return true;
			}
			
			return false;
		}

		private static string RepositoryRelativePath(string stRootFoler, string stFile)
		{
			return Path.Combine(stRootFoler, stFile);
		}

		private string RepositoryRelativePath(string stFile)
		{
			return RepositoryRelativePath(_mySrc.RootFolder, stFile);
		}

		/// <summary>
		/// Returns path concatenated by ProfilesFolder
		/// </summary>
		private string ProfilesRelativePath(string stRightPath)
		{
			return Path.Combine(RepositoryRelativePath(PROFILES_ROOT_FOLDER), stRightPath);
		}

		/// <summary>
		/// Returns the path of an extension below the extensions folder by company, name and version
		/// </summary>
		private string ExtensionsRelativePath(IVisualizationExtension extension)
		{
			// Company, name and version each form one nested folder level, so all three must be
			// valid folder names.
			return Path.Combine(Path.Combine(Path.Combine(RepositoryRelativePath(EXTENSIONS_ROOT_FOLDER),extension.Company), extension.Name),extension.Version);
		}

		private void ReadLegacy()
		{
			Debug.Assert(_mySrc != null);

			List<string> lstMessages = new List<string>();
			
			FileSystemRepositoryProfileConsistencyChecker checker 
				= new FileSystemRepositoryProfileConsistencyChecker(
				_mySrc.Name, 
				true, 
				false, 
				true);

			// Any consistency message means the legacy content is not loaded. This happens
			// silently and no legacy profile is added.
			checker.CheckConsistency(_mySrc.RootFolder, lstMessages, true);

			if (lstMessages.Count > 0)
				return;

			// A legacy repository is represented by exactly one profile for the whole source.
			_profiles.Add(new LegacyProfile(_mySrc));
		}

		/// <summary>
		/// Returns true or false if an memory tree with legacy repostory files does exist in src.
		/// </summary>
		private bool CheckForLegacy()
		{
			// Legacy content is detected only by a "repositoryinfo" file directly in the root
			// folder.
			return File.Exists(RepositoryRelativePath("repositoryinfo"));
		}

		/// <summary>
		/// Reads profileinformation and timestamp from profile folder
		/// </summary>
		private void ReadProfileInformation(string stProfilePath, out long lTimeStamp, out VersionInfo vi, out ProfileInformation profileInfo)
		{
			StreamReader reader = null;
			try
			{
				reader = new StreamReader(Path.Combine(stProfilePath, TIMESTAMP_FILENAME), ENCODING);
				// The timestamp file must contain one integer in text form. long.Parse accepts
				// surrounding whitespace and throws on anything else, and callers treat that as an
				// unreadable profile.
				lTimeStamp = long.Parse(reader.ReadToEnd());
			}
			finally
			{
				if (reader != null) 
				{
					reader.Close();
				}
				reader = null;
			}

			IArchiveReader archiveReader = (IArchiveReader) ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveReader);
			archiveReader.Initialize(Path.Combine(stProfilePath, PROFILEINFO_FILENAME));
			profileInfo = (ProfileInformation) archiveReader.Load();

			// This is the profile's own format info file, separate from the one in the repository
			// root.
			vi = new VersionInfo(Path.Combine(stProfilePath, FORMAT_INFO_FILENAME), ENCODING);
		}

		/// <summary>
		/// Changed profile information
		/// </summary>
        private Dictionary<RepositoryProfile, IDynamicArrayInformation> _dictProfilesToChangedDynamicArrays
            = new Dictionary<RepositoryProfile, IDynamicArrayInformation>();

	    /// <summary>
		/// Changes to commit in repository source profiles depending on update
		/// </summary>
		private Dictionary<VisualizationProfile, ChangeInstallationInformation> _dictElemsToInstallByProfile
			= new Dictionary<VisualizationProfile, ChangeInstallationInformation>();

		/// <summary>
		/// Uninstalled elements to work off with, depending on profile
		/// </summary>
		private Dictionary<VisualizationProfile, ChangeInstallationInformation> _dictElemsToUninstallByProfile
			= new Dictionary<VisualizationProfile, ChangeInstallationInformation>();

		/// <summary>
		/// Installed elements
		/// </summary>
		private List<IVisualElementIdentification> _lstInstalledElements
			= new List<IVisualElementIdentification>();

		/// <summary>
		/// Uninstalled elements
		/// </summary>
		private List<IVisualElementIdentification> _lstUninstalledElements
			= new List<IVisualElementIdentification>();

		/// <summary>
		/// profile by main library; to check for different main library names within one profile
		/// </summary>
		private Dictionary<VisualizationProfile, string> _dictProfilesToMainLib
			= new Dictionary<VisualizationProfile, string>();

		/// <summary>
		/// a legacy repository or nothing
		/// </summary>
		private bool _bContainsLegacy;

		private RepositorySource _mySrc;

		/// <summary>
		/// preloaded profiles structurally
		/// </summary>
		private List<VisualizationProfile> _profiles = new List<VisualizationProfile>();

		private List<VisualizationProfile> _extensions = new List<VisualizationProfile>();

		/// <summary>
		/// Holds the elements queued for one profile. It is used for both installs and removals,
		/// depending on which dictionary holds it.
		/// </summary>
		private class ChangeInstallationInformation
		{
			private RepositoryProfile _profile;
			private List<IVisualElementIdentification> _elementsToWorkOn = new List<IVisualElementIdentification>();
			
			/// <summary>
			/// The profile given here is the one Update derives the changed profile from.
			/// </summary>
			public ChangeInstallationInformation(RepositoryProfile profileToChange)
			{
				Debug.Assert(profileToChange != null);
				_profile = profileToChange;
			}

			public ChangeInstallationInformation()
			{
			}

			public RepositoryProfile Profile
			{
				get
				{
					return _profile;
				}
			}

			public List<IVisualElementIdentification> Elements
			{
				get
				{
					return _elementsToWorkOn;
				}
			}
		}
	}
}
