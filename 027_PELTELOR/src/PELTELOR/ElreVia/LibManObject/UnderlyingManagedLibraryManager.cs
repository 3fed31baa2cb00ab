/*
 * Keeps the ordered list of library repositories stored in the options and answers library
 * lookups, installs, removals, name mappings and category queries by passing them to the
 * repository objects. The constructor loads that list, appends a system repository when none is
 * present, runs a consistency check with warnings for the first instance only, and subscribes to
 * interprocess install/uninstall and dongle events. Those events are routed to the owning
 * repository, then the library loader, then this object's own events. Every change to the
 * repository list or the mapping table is written back to the options at once. Two save methods
 * write the primary project into a zip archive of per-object entries plus a language-model entry.
 * The newer format also writes shared string and schema tables and, when dongle licensing is on,
 * an encrypted language model with licensing and browser-cache entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.Compression.Zip;
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.LibManObject
{
	/// <summary>
	/// Helper class for the singleton implementation of IManagedLibraryManager.
	/// </summary>
	internal class UnderlyingManagedLibraryManager : IManagedLibraryManager9
	{
		/// <summary>
		/// Ordered repository list, holding AbstractManagedLibraryRepository instances that the
		/// foreach loops cast to. Order matters: FindLibrary stops at the first match for names
		/// without '*', and GetAllLibraries hides later duplicates.
		/// </summary>
		private ArrayList _repositories = new ArrayList();
		/// <summary>
		/// Exposed through LibraryProfileMgr; its blacklist drives
		/// MoveBlacklistLibrariesIntoQuarantine.
		/// </summary>
		private LibraryProfileManager _libraryProfileMgr = new LibraryProfileManager();
		
		/// <summary>
		/// Consistency check already performed?
		/// </summary>
		private static bool s_bConsistencyChecked = false;
		
		/// <summary>
		/// Initializes the object. This method loads the list of repositories from the options.
		/// </summary>
		public UnderlyingManagedLibraryManager()
		{
			// The options may return null, which is replaced by an empty list just below.
			_repositories = OptionsHelper.Repositories;
			
			// Be sure to have a system-wide (i.e. not removable) repository (in case the LibMan dialog is opened)
			if(_repositories == null)
				_repositories = new ArrayList();
			// The system repository is appended at the end when missing, so it ranks after any
			// user repositories in first-match lookups. The addition is not written back to the
			// options here.
			bool bAtLeastOneSystemRepos = false;
			foreach(AbstractManagedLibraryRepository reposTemp in _repositories)
				if (reposTemp is SystemManagedLibraryRepository)
				{
					bAtLeastOneSystemRepos = true;
					break;
				}
			if(!bAtLeastOneSystemRepos)
				_repositories.Add(new SystemManagedLibraryRepository());
				
			// Check consistency of the managed libraries
			{
				// The flag is static, so only the first instance created runs the check. It is set
				// before the loop, so a later instance does not repeat the check even if this one
				// throws.
				if(!s_bConsistencyChecked)
				{
					s_bConsistencyChecked = true;
					
					// Do it for every repository
					foreach(AbstractManagedLibraryRepository reposTemp in _repositories)
					{
						bool bResult;
						string[] astMessages;
						
						// A repository that fails without returning any messages raises no
						// warning.
						bResult = reposTemp.CheckConsistency(out astMessages);
						if(!bResult && astMessages != null && astMessages.Length > 0)
						{
							string stFirstLine = string.Format(
								Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ConsistencyCheckFailed1"),
								reposTemp.Name, reposTemp.RootFolder);
							string stLastLine = Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ConsistencyCheckFailed2");

							LStringBuilder sbMessages = new LStringBuilder();
							sbMessages.Append(stFirstLine);
							sbMessages.Append(Environment.NewLine);
							sbMessages.Append(Environment.NewLine);
							// At most 10 messages are listed. Example: 14 messages give 10 bullet
							// lines and then a '<...>' line, while exactly 10 messages give no
							// '<...>' line.
							for(int i = 0; i < Math.Min(astMessages.Length, 10); ++i)
							{
								sbMessages.Append("• ");
								sbMessages.Append(astMessages[i]);
								sbMessages.Append(Environment.NewLine);
							}
							if(astMessages.Length > 10)
							{
								sbMessages.Append("<...>");
								sbMessages.Append(Environment.NewLine);
							}
							sbMessages.Append(Environment.NewLine);
							sbMessages.Append(stLastLine);
							
							Core.SystemInstances.Engine.MessageService.Warning(sbMessages.ToString());
						}
					}
				}
			}
			
			// Interprocess install and uninstall notices go to HandleInstalled and
			// HandleUninstalled. Dongle changes go only to the library loader.
			Common.InterprocessReliableRepositoryEvents.Installed +=
				new EventHandler<ReliableRepositoryEventArgs>(HandleInstalled);
			Common.InterprocessReliableRepositoryEvents.Uninstalled +=
				new EventHandler<ReliableRepositoryEventArgs>(HandleUninstalled);

			Common.DongleWatcher.Changed += HandleDongleChanged;
		}
		

		//
		// implementation of IManagedLibraryManager
		//

		public int RepositoryCount
		{
			get
			{
				return _repositories.Count;
			}
		}
		
		/// <summary>
		/// nIndex goes straight to the ArrayList, which throws ArgumentOutOfRangeException when it
		/// is out of range.
		/// </summary>
		public IManagedLibraryRepository GetRepository(int nIndex)
		{
			return (IManagedLibraryRepository)_repositories[nIndex];
		}

		/// <summary>
		/// Returns a new array, so callers can keep it while the list is later changed.
		/// </summary>
		public IManagedLibraryRepository[] GetAllRepositories()
		{
			IManagedLibraryRepository[] reposArray = new IManagedLibraryRepository[_repositories.Count];
			_repositories.CopyTo(reposArray);
			return reposArray;
		}

		/// <summary>
		/// Returns -1 when the repository is not in the list.
		/// </summary>
		public int FindRepository(IManagedLibraryRepository repos)
		{
			return _repositories.IndexOf(repos);
		}

		/// <summary>
		/// Only editable repositories may be inserted. After inserting, the whole list is written
		/// back to the options.
		/// </summary>
		public void InsertRepository(int nIndex, IManagedLibraryRepository repos)
		{
			if (repos == null)
				throw new ArgumentNullException("repos");
			if (!repos.Editable)			// assertion: repos is really an AbstractManagedLibraryRepository
				throw new InvalidOperationException("Cannot insert a non-editable repository.");
			
			_repositories.Insert(nIndex, repos);
			OptionsHelper.Repositories = _repositories;
		}

		/// <summary>
		/// Builds a user-defined repository and passes it through the checked insert, which also
		/// saves the list.
		/// </summary>
		public IManagedLibraryRepository InsertRepository(int nIndex, string stRootFolder, string stName)
		{
			UserDefinedManagedLibraryRepository repos = new UserDefinedManagedLibraryRepository(
				stRootFolder, stName);
			InsertRepository(nIndex, repos);
			return repos;
		}

		/// <summary>
		/// ArrayList.Remove ignores a repository that is not in the list. The list is still saved,
		/// and the repository is still destroyed when bDestroy is true. Destroy runs only after the
		/// options have been updated.
		/// </summary>
		public void RemoveRepository(IManagedLibraryRepository repos, bool bDestroy)
		{
			if (repos == null)
				throw new ArgumentNullException("repos");
			if (!repos.Editable)			// assertion: repos is really an AbstractManagedLibraryRepository
				throw new InvalidOperationException("Cannot remove a non-editable repository.");
			
			_repositories.Remove(repos);
			OptionsHelper.Repositories = _repositories;
			if (bDestroy)
				((AbstractManagedLibraryRepository)repos).Destroy();
		}
		
		/// <summary>
		/// There is no Editable check, so system repositories can be reordered too. nNewIndex
		/// counts positions after the removal. Example: moving A to index 2 in [A, B, C] removes it
		/// to give [B, C] and then inserts it to give [B, C, A].
		/// </summary>
		public void MoveRepository(IManagedLibraryRepository repos, int nNewIndex)
		{
			int nOldIndex = _repositories.IndexOf(repos);
			if (nOldIndex < 0)
				throw new InvalidOperationException("The specified repository is not part of the manager.");
			
			_repositories.RemoveAt(nOldIndex);
			_repositories.Insert(nNewIndex, repos);
			OptionsHelper.Repositories = _repositories;
		}
		
		/// <summary>
		/// Like each per-repository method below, this accepts only
		/// AbstractManagedLibraryRepository instances. Any other value, null included, fails the
		/// 'as' cast and is reported with ArgumentNullException.
		/// </summary>
		public int GetLibraryCount(IManagedLibraryRepository repos)
		{
			AbstractManagedLibraryRepository reposForReal = repos as AbstractManagedLibraryRepository;
			if (reposForReal == null)
				throw new ArgumentNullException("repos");

			return reposForReal.GetLibraryCount();
		}
		
		public IManagedLibrary GetLibrary(IManagedLibraryRepository repos, string stDisplayName)
		{
			AbstractManagedLibraryRepository reposForReal = repos as AbstractManagedLibraryRepository;
			if (reposForReal == null)
				throw new ArgumentNullException("repos");

			return reposForReal.GetLibrary(stDisplayName);
		}

		public IManagedLibrary[] GetAllLibraries(IManagedLibraryRepository repos)
		{
			AbstractManagedLibraryRepository reposForReal = repos as AbstractManagedLibraryRepository;
			if (reposForReal == null)
				throw new ArgumentNullException("repos");

			return reposForReal.GetAllLibraries();
		}

		public IManagedLibrary InstallLibrary(
			IManagedLibraryRepository repos, string stPath, bool bOverwrite)
		{
			AbstractManagedLibraryRepository reposForReal = repos as AbstractManagedLibraryRepository;
			if (reposForReal == null)
				throw new ArgumentNullException("repos");

			return reposForReal.InstallLibrary(stPath, bOverwrite);
		}

		public void UninstallLibrary(IManagedLibraryRepository repos, IManagedLibrary library)
		{
			AbstractManagedLibraryRepository reposForReal = repos as AbstractManagedLibraryRepository;
			if (reposForReal == null)
				throw new ArgumentNullException("repos");
			
			reposForReal.UninstallLibrary(library);
		}

		/// <summary>
		/// Overload without a resolution context, so nothing is cached between calls.
		/// </summary>
		public IManagedLibrary FindLibrary(
			string stDisplayName, out IManagedLibraryRepository repos)
		{
			return this.FindLibrary(null, stDisplayName, out repos);
		}
		
		/// <summary>
		/// If a LibraryResolutionContext already holds a result for this name, that result is
		/// returned without searching. Otherwise, after the search, the result is handed to the
		/// context, even when no library was found.
		/// </summary>
		public IManagedLibrary FindLibrary(
			ILibraryResolutionContext ctx, string displayName, out IManagedLibraryRepository repos)
		{
			if (displayName == null)
				throw new ArgumentNullException("stDisplayName");
			
			if (ctx is LibraryResolutionContext)
			{
				IManagedLibrary foundLibrary;
				if (((LibraryResolutionContext)ctx).GetFindLibraryResult(displayName, out foundLibrary, out repos))
					return foundLibrary;
			}
			
			// A plain name takes the first match in list order, even if a later repository has a
			// newer version. A name containing '*' scans every available repository and keeps the
			// highest Version. Because the comparison is strict, an equal version keeps the
			// earlier repository. Example: if repository 1 returns 3.1 and repository 2 returns
			// 3.2, the '*' search yields repository 2.
			bool bFirstOneTakesIt = !displayName.Contains("*");
			IManagedLibrary library = null;
			IManagedLibraryRepository reposForLibrary = null;

			foreach(AbstractManagedLibraryRepository reposTemp in _repositories)
			{
				// Repositories that are not available are skipped entirely.
				if (reposTemp.CheckAvailability(false))
				{
					IManagedLibrary libTemp = reposTemp.GetLibrary(displayName);
					if (libTemp != null)
					{
						if (library == null || library.Version < libTemp.Version)
						{
							reposForLibrary = reposTemp;
							library = libTemp;
						}
					}

					// This is the early stop for names without '*'.
					if (libTemp != null)
					{
						if (bFirstOneTakesIt)
							break;
					}
				}
			}
			
			// The out parameter is always assigned, and it is null when nothing was found.
			repos = reposForLibrary;
			
			if (ctx is LibraryResolutionContext)
				((LibraryResolutionContext)ctx).PutFindLibraryResult(displayName, library, repos);
			
			return library;
		}
		
		/// <summary>
		/// With bExcludeShadowedLibs, a display name already seen in an earlier repository hides
		/// the later copies, so list order decides which copy is returned. Without it, every copy
		/// is returned. Any exception raised while handling one library is swallowed and only that
		/// library is left out.
		/// </summary>
		public IManagedLibrary[] GetAllLibraries(bool bExcludeShadowedLibs)
		{
			LList<IManagedLibrary> libs = new LList<IManagedLibrary>();
			
			LHashSet<string> uniqueRepoLibs = new LHashSet<string>();
			
			foreach(AbstractManagedLibraryRepository reposTemp in _repositories)
			{
				if (reposTemp.CheckAvailability(false))
				{
					IManagedLibrary[] libsTemp = reposTemp.GetAllLibraries();
					System.Diagnostics.Debug.Assert(libsTemp != null);
					foreach (IManagedLibrary it in libsTemp)
					{
						try
						{
							if (bExcludeShadowedLibs)
							{
								if (uniqueRepoLibs.Contains(it.DisplayName))
									continue;
							}
							uniqueRepoLibs.Add(it.DisplayName);
							libs.Add(it);
						}
						catch
						{
						}
					}
				}
			}
			
			return libs.ToArray();
		}
		
		/// <summary>
		/// Works only for the concrete ManagedLibrary type. Other implementations fail the cast
		/// with InvalidCastException.
		/// </summary>
		public string GetFilePath(IManagedLibrary managedLibrary)
		{
			if (managedLibrary == null)
				throw new ArgumentNullException("managedLibrary");
			return ((ManagedLibrary)managedLibrary).Path;
		}

		public bool CheckConsistency(IManagedLibraryRepository repos, out string[] messages)
		{
			if(repos == null)
				throw new ArgumentNullException("repos");
			// A repository that is not an AbstractManagedLibraryRepository fails this cast with
			// InvalidCastException.
			return ((AbstractManagedLibraryRepository)repos).CheckConsistency(out messages);
		}

		/// <summary>
		/// Checks a folder that does not need to be registered by wrapping it in a temporary
		/// user-defined repository. A folder that does not exist counts as consistent, with null
		/// messages.
		/// </summary>
		public bool CheckConsistency(string stRootPath, out string[] messages)
		{
			if (Directory.Exists(stRootPath))
			{
				UserDefinedManagedLibraryRepository tempRepos = new UserDefinedManagedLibraryRepository(
					stRootPath, "<<TEMPORARY>>");
				return tempRepos.CheckConsistency(out messages);
			}
			else
			{
				messages = null;
				return true;
			}
		}

		/// <summary>
		/// Returns the keys of the unmanaged-library mapping table stored in the options, in
		/// Hashtable order, which is unspecified. Returns an empty array when no table is stored.
		/// </summary>
		public string[] GetLibraryMappingSources()
		{
			Hashtable htable = OptionsHelper.UnmanagedLibraryMapping;
			if (htable != null)
			{
				string[] sources = new string[htable.Count];
				htable.Keys.CopyTo(sources, 0);
				return sources;
			}
			else
				return new string[0];
		}

		/// <summary>
		/// The source path is canonicalized before lookup, just as the set and remove methods
		/// canonicalize it before storing or removing. This keeps all three methods working on the
		/// same key form.
		/// </summary>
		public bool GetLibraryMappingTarget(string stMappingSource, out string stMappingTarget)
		{
			if (stMappingSource == null)
				throw new ArgumentNullException("stMappingSource");
			
			stMappingSource = Common.CanonicalizePath(stMappingSource);
			
			Hashtable htable = OptionsHelper.UnmanagedLibraryMapping;
			if (htable != null && htable.ContainsKey(stMappingSource))
			{
				stMappingTarget = (string)htable[stMappingSource];
				return true;
			}
			else
			{
				stMappingTarget = null;
				return false;
			}
		}

		/// <summary>
		/// A null target is stored as a null value rather than removing the key.
		/// GetLibraryMappingTarget then reports true with a null target. The table is written back
		/// to the options on every call.
		/// </summary>
		public void SetLibraryMappingTarget(string stMappingSource, string stMappingTarget)
		{
			if (stMappingSource == null)
				throw new ArgumentNullException("stMappingSource");
			
			Hashtable htable = OptionsHelper.UnmanagedLibraryMapping;
			if (htable == null)
				htable = new Hashtable();
			htable[Common.CanonicalizePath(stMappingSource)] = stMappingTarget;
			OptionsHelper.UnmanagedLibraryMapping = htable;
		}

		/// <summary>
		/// Removing a key that is not present does nothing. Nothing is written when no table is
		/// stored.
		/// </summary>
		public void RemoveLibraryMappingTarget(string stLibrary)
		{
			if (stLibrary == null)
				throw new ArgumentNullException("stLibrary");

			Hashtable htable = OptionsHelper.UnmanagedLibraryMapping;
			if (htable != null)
			{
				htable.Remove(Common.CanonicalizePath(stLibrary));
				OptionsHelper.UnmanagedLibraryMapping = htable;
			}
		}
		
		
		/// <summary>
		/// Category cache keyed by category Id. It is null until the first category query, and
		/// InitCategoryTable fills it once. Nothing in this class resets it.
		/// </summary>
		private LDictionary<Guid, ILibraryCategory> _categories;
		
		/// <summary>
		/// Returns null for an unknown Id, because TryGetValue leaves the out value at its default.
		/// </summary>
		public ILibraryCategory GetLibraryCategory(Guid categoryId)
		{
			InitCategoryTable();
			ILibraryCategory category;
			_categories.TryGetValue(categoryId, out category);
			return category;
		}
		
		/// <summary>
		/// A category counts as top-level when its ParentCategoryId is Guid.Empty.
		/// </summary>
		public ILibraryCategory[] GetAllLibraryCategories(bool bTopLevelOnly)
		{
			InitCategoryTable();
			LList<ILibraryCategory> all = new LList<ILibraryCategory>();
			foreach (ILibraryCategory cat in _categories.Values)
			{
				if (!bTopLevelOnly || cat.ParentCategoryId == Guid.Empty)
					all.Add(cat);
			}
			return all.ToArray();
		}
		
		private void InitCategoryTable()
		{
			if (_categories != null)
				return;
			
			// File-based repositories supply their categories directly. Other repositories are
			// read library by library through each library's 'LibraryCategories' project-info
			// value. When an Id appears again, an entry with a higher or equal version replaces
			// the stored one. On a tie the later repository in list order therefore wins. Example:
			// 1.0 is stored, another 1.0 replaces it, and a later 0.9 does not.
			_categories = new LDictionary<Guid, ILibraryCategory>();

			// take repository categories preferably
			//   (load from library entries where repositories do not state info)
			
			foreach (IManagedLibraryRepository repo in GetAllRepositories())
			{
				if (repo is AbstractFileBasedManagedLibraryRepository)
				{
					if (((AbstractFileBasedManagedLibraryRepository)repo).CheckAvailability(false))
					{
						ILibraryCategory[] cats = 
							((AbstractFileBasedManagedLibraryRepository)repo).GetLibraryCategories();
						if (cats.Length > 0)
						{
							foreach (ILibraryCategory cat in cats)
							{
								if (_categories.ContainsKey(cat.Id))
								{
									ILibraryCategory existing = _categories[cat.Id];
									Version vorg = existing.Version.ToVersion();
									Version vnew = cat.Version.ToVersion();
									if (vnew >= vorg)
										_categories[cat.Id] = cat;		// added in later version
								}
								else
								{
									_categories[cat.Id] = cat;
								}
							}
						}
					}
				}
				else
				{
					foreach (IManagedLibrary lib in GetAllLibraries(repo))
					{
						// An error while reading one library's project info skips only that
						// library.
						try
						{
							ILibraryCategory[] cats = lib.ProjectInfo.GetValue("LibraryCategories") as ILibraryCategory[];
							if (cats == null)
								continue;
							foreach (ILibraryCategory cat in cats)
							{
								if (_categories.ContainsKey(cat.Id))
								{
									ILibraryCategory existing = _categories[cat.Id];
									Version vorg = existing.Version.ToVersion();
									Version vnew = cat.Version.ToVersion();
									if (vnew >= vorg)
										_categories[cat.Id] = cat;		// added in later version
								}
								else
								{
									_categories[cat.Id] = cat;
								}
							}
						}
						catch
						{
						}
					}
				}
			}
		}

		
		/// <summary>
		/// These reflection handles are static, so they are shared by all instances. They are
		/// resolved together from a plug-in type looked up by a fixed Guid.
		/// </summary>
		private static MethodInfo s_objectSetAccessor;
		private static MethodInfo	s_setObjectMethod;
		private static MethodInfo	s_setObjectMethod2;
		
		/// <summary>
		/// Swaps the object held by a cloned meta-object using reflection. It tries the Object
		/// property setter first, which may be non-public because GetSetMethod(true) is used. Next
		/// it tries SetObject(IObject, bool) with true, then SetObject(IObject, bool, long) with
		/// true and -1. The first handle found is the only one used.
		/// </summary>
		private void SetObject(IMetaObject metaObject, IObject obj)
		{
			// The lookup runs again only while all three handles are null.
			if (s_setObjectMethod == null && s_setObjectMethod2 == null && s_objectSetAccessor == null)
			{
				System.Type type = Core.Components.ComponentManager.Singleton.GetPlugInType(
					new Guid("{81297157-7EC9-45ce-845E-84CAB2B88ADE}"), true);

				PropertyInfo objectInfo = type.GetProperty("Object");
				s_objectSetAccessor = objectInfo.GetSetMethod(true);
				
				s_setObjectMethod = type.GetMethod("SetObject",
					new Type[] { typeof(IObject), typeof(bool) });
					
				s_setObjectMethod2 = type.GetMethod("SetObject",
					new Type[] { typeof(IObject), typeof(bool), typeof(long) });
			}
			
			if (s_objectSetAccessor != null)
				s_objectSetAccessor.Invoke(metaObject, new object[] { obj });
			else if (s_setObjectMethod != null)
				s_setObjectMethod.Invoke(metaObject, new object[] { obj, true });
			else if (s_setObjectMethod2 != null)
				s_setObjectMethod2.Invoke(metaObject, new object[] { obj, true, -1 });
			else
				System.Diagnostics.Debug.Fail("No way found to modify the meta-object's object.");
		}

		/// <summary>
		/// Plug-in Guids of the archive writers. The two 'NEW' writers are used by the current
		/// format and the other two by the legacy format. In each format, only the language-model
		/// entry is written by the encrypted writer.
		/// </summary>
		private static readonly Guid GUID_NEWBINARYARCHIVEWRITER = new Guid(
			"{0AC4FA61-B0F0-45ad-AC61-149FAA314427}");

		private static readonly Guid GUID_NEWENCRYPTEDBINARYARCHIVEWRITER = new Guid(
			"{7D5B0BC9-D106-49e3-8D91-3546E25CF0A7}");

		private static readonly Guid GUID_BINARYARCHIVEWRITER = new Guid(
			"{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");

		private static readonly Guid GUID_ENCRYPTEDBINARYARCHIVEWRITER = new Guid(
			"{7489D2FE-D305-4953-8555-BD52FE2FECAA}");

		/// <summary>
		/// Saves without a profile or a reporter.
		/// </summary>
		public void SavePrimaryProjectAsCompiledLibrary(string stPath)
		{
			this.SavePrimaryProjectAsCompiledLibrary(stPath, null, null);
		}

		/// <summary>
		/// The project info and dongle data are checked before File.Create, so a failed check
		/// leaves no output file. The steps run in a fixed order: objects, then FinishLoadProject,
		/// then the language model, then the shared-data tables, then the licensing and
		/// browser-cache entries. The object entries and the language model all receive the same
		/// shared storage before it is saved. The licensing and browser-cache entries are written
		/// only when a password exists.
		/// </summary>
		public void SavePrimaryProjectAsCompiledLibrary(string stPath, Profile profile, IArchiveReporter reporter)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				throw new InvalidOperationException("No primary project available");
			int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

			// Also returns the 'Title, Version (Company)' string that is later stored in the
			// browser cache.
			string stLibraryInfo = CheckSufficientProjectInfo(projectHandle);
			
			byte[] password;
			byte[] encryptedPassword;
			int firmCode;
			int productCode;
			// password stays null when dongle licensing is off. That null later selects the
			// unencrypted language-model path and leaves out the licensing entries.
			GetDongleLicensingInfo(projectHandle, out password, out encryptedPassword, out firmCode, out productCode);

			FileStream outStream = File.Create(stPath);
			ZipOutputStream zip = null;
			try
			{
				zip = new ZipOutputStream(outStream);

				// Level 9 is the strongest deflate compression.
				zip.SetLevel(9);
				zip.SetComment("Automatically generated by ElreVia");

				// Created by the first archive writer and passed to every later writer. All
				// entries therefore share one string table and one schema table, which are written
				// near the end.
				ISharedDataStorage sharedDataStorage = null;
				
				// for qualified-only names, we need shared schema information that exists its
				//   own right in the archive
				
				IMetaObject metaObject;

				IProgressCallback progressCallback = SystemInstances.Engine.StartLengthyOperation();
				HashSet<Guid> guidUpdatedLanguageModels = new HashSet<Guid>();
				try
				{
					Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(projectHandle);
					System.Diagnostics.Debug.Assert(guids != null);
			    	LList<Guid> objects = new LList<Guid>();
			    	objects.AddRange(guids);
			    
					LDictionary<Guid, bool> readInObjects = new LDictionary<Guid, bool>();
					
					progressCallback.NextTask(SystemInstances.Engine.ResourceManager.GetString(
						typeof(Strings), "CopyingObjectStubsTask"),
						guids.Length,
						SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CopyingObjectStubsUnit"));
						
			    	// Each pass walks the pending list backwards, so RemoveAt(i) never shifts an
			    	// item that has not been visited yet. A child waits until its parent has a
			    	// readInObjects entry, and a skipped parent (false) makes the child skipped as
			    	// well. Example: with [parent, child], the first pass reaches the child first,
			    	// finds no parent entry and waits; it then writes the parent, and the next
			    	// pass writes the child.
			    	while(objects.Count > 0)
			    	{
			    		// we have to read in objects with according parent objects first
			    		for(int i = objects.Count - 1; i >= 0; --i)
			    		{
							IMetaObjectStub metaObjectStubTemp = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objects[i]);
							System.Diagnostics.Debug.Assert(metaObjectStubTemp != null);
							
							if (metaObjectStubTemp.ParentObjectGuid != Guid.Empty)
							{
								bool readIn;
								if (!readInObjects.TryGetValue(metaObjectStubTemp.ParentObjectGuid, out readIn))
									continue;
								if (!readIn)
								{
									readInObjects[metaObjectStubTemp.ObjectGuid] = false;
									objects.RemoveAt(i);
									progressCallback.TaskProgress(metaObjectStubTemp.Name);
									continue;
								}
							}

							// Device, unknown and transient objects are not archived. Marking them
							// false also drops all their descendants.
							if(typeof(IDeviceObject).IsAssignableFrom(metaObjectStubTemp.ObjectType) ||
								typeof(IUnknownObject).IsAssignableFrom(metaObjectStubTemp.ObjectType) ||
								typeof(ITransientObject).IsAssignableFrom(metaObjectStubTemp.ObjectType))
							{
								readInObjects[metaObjectStubTemp.ObjectGuid] = false;
								objects.RemoveAt(i);
								progressCallback.TaskProgress(metaObjectStubTemp.Name);
								continue;
							}
							
							// Decides whether the real content is archived or only an EmptyObject
							// placeholder of the same type. ILanguageModelProvider2 objects decide
							// for themselves, other language-model providers get a placeholder,
							// and every other object keeps its content.
							bool bArchiveContent;
							if(typeof(ILanguageModelProvider2).IsAssignableFrom(metaObjectStubTemp.ObjectType))
							{
								IMetaObject metaObjectTemp = SystemInstances.ObjectMgr.GetObjectToRead(
									projectHandle, objects[i]);
								System.Diagnostics.Debug.Assert(metaObjectTemp != null);

								ILanguageModelProvider2 lmpTemp = metaObjectTemp.Object as ILanguageModelProvider2;
								System.Diagnostics.Debug.Assert(lmpTemp != null);
								
								bArchiveContent = lmpTemp.NeedsContextForLanguageModelProvision;
								if (bArchiveContent)
									guidUpdatedLanguageModels.Add(metaObjectTemp.ObjectGuid);
							}
							else
								bArchiveContent = !typeof(ILanguageModelProvider).IsAssignableFrom(metaObjectStubTemp.ObjectType);

							metaObject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, objects[i]);
							System.Diagnostics.Debug.Assert(metaObject != null);
							
							IObject originalObjectTemp = metaObject.Object;
							System.Diagnostics.Debug.Assert(originalObjectTemp != null);
							
							// The meta-object is cloned, so SetObject swaps the placeholder into
							// the clone and not into the project's own meta-object.
							IMetaObject metaObjectTemp2 = (IMetaObject)((System.ICloneable)metaObject).Clone();
							System.Diagnostics.Debug.Assert(metaObjectTemp2 != null);
							
							IObject objectTemp2 = bArchiveContent ?
								(IObject)((ICloneable)originalObjectTemp).Clone() :
								(IObject)new EmptyObject(metaObjectStubTemp.ObjectType, metaObjectStubTemp.EmbeddedObjectTypes);
							System.Diagnostics.Debug.Assert(objectTemp2 != null);
							
							SetObject(metaObjectTemp2, objectTemp2);
							
							// Each object gives two entries named after its Guid: '<guid>.meta'
							// for the meta-object and '<guid>.object' for the content.
							Guid metaObjectGuid = metaObjectTemp2.ObjectGuid;
							ZipEntry entry = new ZipEntry(metaObjectGuid.ToString() + ".meta");
							zip.PutNextEntry(entry);
							
							// A new writer is created for each entry and bound to the zip after
							// PutNextEntry, so its output lands in that entry.
							// ForceNonGenericCollectionSerialization is set only when the writer
							// implements IArchiveWriter4.
							IArchiveWriter2 sw = (IArchiveWriter2)ComponentManager.Singleton.CreateInstance(
								GUID_NEWBINARYARCHIVEWRITER);
							System.Diagnostics.Debug.Assert(sw != null);
							if (sw is IArchiveWriter4)
								((IArchiveWriter4)sw).ForceNonGenericCollectionSerialization = true;
							
							sw.Initialize(zip, Encoding.UTF32);
							if (sharedDataStorage == null)
								sharedDataStorage = sw.CreateSharedDataStorage();
							sw.Save(metaObjectTemp2, sharedDataStorage);
							
							Guid objectGuid = metaObjectTemp2.ObjectGuid;
							entry = new ZipEntry(objectGuid.ToString() + ".object");
							zip.PutNextEntry(entry);
							
							sw = (IArchiveWriter2)ComponentManager.Singleton.CreateInstance(
								GUID_NEWBINARYARCHIVEWRITER);
							System.Diagnostics.Debug.Assert(sw != null);
							if (sw is IArchiveWriter4)
								((IArchiveWriter4)sw).ForceNonGenericCollectionSerialization = true;
							
							sw.Initialize(zip, Encoding.UTF32);
							if (sharedDataStorage == null)
								sharedDataStorage = sw.CreateSharedDataStorage();
							sw.Save(objectTemp2, sharedDataStorage);
							
							// Marking the object as written lets its children follow in this pass
							// or a later one.
							readInObjects[metaObjectStubTemp.ObjectGuid] = true;
							objects.RemoveAt(i);
							progressCallback.TaskProgress(metaObjectStubTemp.Name);
			    		}
			    	}
				}
				finally
				{
					progressCallback.Finish();
				}

				SystemInstances.ObjectMgr.FinishLoadProject(projectHandle);
				
				progressCallback = SystemInstances.Engine.StartLengthyOperation();
				try
				{
					progressCallback.NextTask(SystemInstances.Engine.ResourceManager.GetString(
						typeof(Strings), "StoringLanguageModel"), -1, null);

					// We'll store the current precompile context (this prevents the target users
					//   from having to re-compile their projects)
					
					ILanguageModelManager8 lmmTemp = SystemInstances.LanguageModelMgr as ILanguageModelManager8;
					if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 5, 4, 0))
					{
						foreach (Guid lmpGuid in guidUpdatedLanguageModels)
							((ILanguageModelManager5)lmmTemp).RemoveLanguageModelOfObject(projectHandle, lmpGuid, false);
					}

					if (lmmTemp == null)
						throw new NotSupportedException("This operation requires at least ILanguageModelManager8");
					IPreCompileContext2 ctxTemp = lmmTemp.GetPrecompileContext(Guid.Empty) as IPreCompileContext2;
					if (ctxTemp == null)
						throw new NotSupportedException("This operation requires at least IPreCompileContext2");

					ZipEntry entry = new ZipEntry("__languagemodel.auxiliary");
					zip.PutNextEntry(entry);

					IArchiveWriter2 sw = (IArchiveWriter2)ComponentManager.Singleton.CreateInstance(
						GUID_NEWENCRYPTEDBINARYARCHIVEWRITER);
					System.Diagnostics.Debug.Assert(sw != null);
					// Without a password, the encrypted writer writes straight into the zip entry.
					// With a password, the context is first written to memory and then encrypted
					// into the entry with the random password. The password itself is stored only
					// in dongle-encrypted form, in the licensing entry.
					if (password == null)
					{
						sw.Initialize(zip, Encoding.UTF32);
						lmmTemp.SavePreCompileContextToArchive(ctxTemp, sw, sharedDataStorage, profile, reporter);
					}
					else
					{
						ChunkedMemoryStream streamTemp = new ChunkedMemoryStream();
						sw.Initialize(streamTemp, Encoding.UTF32);
						lmmTemp.SavePreCompileContextToArchive(ctxTemp, sw, sharedDataStorage, profile, reporter);
						// Rewinds the stream so the encryption reads the context from its first
						// byte.
						streamTemp.Position = 0;
						EncryptionUtil.EncryptStream(streamTemp, zip, password);
						streamTemp.Close();
					}
					
					if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 5, 4, 0))
					{
						IEngine2 engine2 = SystemInstances.Engine as IEngine2;
						if (engine2 != null)
						{
							foreach (Guid lmpGuid in guidUpdatedLanguageModels)
								engine2.UpdateLanguageModel(projectHandle, lmpGuid);
						}
					}
				}
				finally
				{
					progressCallback.Finish();
				}
				
				// The primary stream becomes the string-table entry and the secondary stream the
				// schema-table entry. The storage is still null when no object was written, and
				// then both entries are left out.
				if (sharedDataStorage != null)
				{
					using (ChunkedMemoryStream primaryStream = new ChunkedMemoryStream())
					using (ChunkedMemoryStream secondaryStream = new ChunkedMemoryStream())
					{
						sharedDataStorage.Save(primaryStream, secondaryStream);
						
						byte[] serialized = primaryStream.ToArray();
						ZipEntry sharedDataEntry = new ZipEntry("__shared_data_storage_string_table__.auxiliary");
						zip.PutNextEntry(sharedDataEntry);
						zip.Write(serialized, 0, serialized.Length);

						serialized = secondaryStream.ToArray();
						sharedDataEntry = new ZipEntry("__shared_data_storage_schema_table__.auxiliary");
						zip.PutNextEntry(sharedDataEntry);
						zip.Write(serialized, 0, serialized.Length);
					}
				}

				// Dongle licensing information
				if (password != null)
				{
					// Writes an XML element holding FirmCode, ProductCode and the Base64
					// dongle-encrypted password. The plain password is not written.
					StringBuilder sb = new StringBuilder();
					using (XmlTextWriter xtw = new XmlTextWriter(new StringWriter(sb)))
					{
						xtw.Formatting = Formatting.Indented;
						xtw.WriteStartElement("DongleInformation");
						xtw.WriteElementString("FirmCode", XmlConvert.ToString(firmCode));
						xtw.WriteElementString("ProductCode", XmlConvert.ToString(productCode));
						xtw.WriteElementString("EncryptedPassword", Convert.ToBase64String(encryptedPassword));
						xtw.WriteEndElement();
					}
					byte[] serialized = Encoding.UTF8.GetBytes(sb.ToString());
					ZipEntry dongleLicensingEntry = new ZipEntry("__dongle_licensing__.auxiliary");
					zip.PutNextEntry(dongleLicensingEntry);
					zip.Write(serialized, 0, serialized.Length);
					
					// Persistent browser cache
					ILanguageModelManager mgrTemp = SystemInstances.LanguageModelMgr;
					// The browser cache is built from the current precompile context and the
					// library info string, and is stored only for dongle-licensed libraries.
					IPreCompileContext ctxTemp2 = mgrTemp.GetPrecompileContext(Guid.Empty);
					LibraryBrowserLibrary blTemp = new LibraryBrowserLibrary(
						projectHandle, ctxTemp2, stLibraryInfo);
					StringBuilder sb2 = new StringBuilder();
					using (XmlTextWriter xtw = new XmlTextWriter(new StringWriter(sb2)))
					{
						blTemp.Save(xtw);
					}
					byte[] serialized2 = Encoding.UTF8.GetBytes(sb2.ToString());
					ZipEntry browserCacheEntry = new ZipEntry("__browser_cache__.auxiliary");
					zip.PutNextEntry(browserCacheEntry);
					zip.Write(serialized2, 0, serialized2.Length);
				}
			}
			finally
			{
				// Runs even after a failure, so a partly written archive is still flushed and
				// closed at stPath.
				zip.Flush();
				zip.Close();
			}
		}
		
		/// <summary>
		/// Uses the same ordered object pass as the current format, with older writers and no
		/// shared storage. Dongle settings are not read and no language models are removed. The
		/// encrypted writer always writes directly into the entry. No shared-data, licensing or
		/// browser-cache entries are written.
		/// </summary>
		public void SavePrimaryProjectAsCompiledLibraryInLegacyFormat(string stPath)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				throw new InvalidOperationException("No primary project available");
			int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

			CheckSufficientProjectInfo(projectHandle);
			
			FileStream outStream = File.Create(stPath);
			ZipOutputStream zip = null;
			try
			{
				zip = new ZipOutputStream(outStream);

				zip.SetLevel(9);
				zip.SetComment("Automatically generated by ElreVia");

				IMetaObject metaObject;

				IProgressCallback progressCallback = SystemInstances.Engine.StartLengthyOperation();
				try
				{
					Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(projectHandle);
					System.Diagnostics.Debug.Assert(guids != null);
			    	LList<Guid> objects = new LList<Guid>();
			    	objects.AddRange(guids);
			    
					LDictionary<Guid, bool> readInObjects = new LDictionary<Guid, bool>();
					
					progressCallback.NextTask(SystemInstances.Engine.ResourceManager.GetString(
						typeof(Strings), "CopyingObjectStubsTask"),
						guids.Length,
						SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CopyingObjectStubsUnit"));
						
			    	while(objects.Count > 0)
			    	{
			    		// we have to read in objects with according parent objects first
			    		for(int i = objects.Count - 1; i >= 0; --i)
			    		{
							IMetaObjectStub metaObjectStubTemp = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objects[i]);
							System.Diagnostics.Debug.Assert(metaObjectStubTemp != null);
							
							if (metaObjectStubTemp.ParentObjectGuid != Guid.Empty)
							{
								bool readIn;
								if (!readInObjects.TryGetValue(metaObjectStubTemp.ParentObjectGuid, out readIn))
									continue;
								if (!readIn)
								{
									readInObjects[metaObjectStubTemp.ObjectGuid] = false;
									objects.RemoveAt(i);
									progressCallback.TaskProgress(metaObjectStubTemp.Name);
									continue;
								}
							}

							// Transient objects are archived here, unlike in the current format.
							if(typeof(IDeviceObject).IsAssignableFrom(metaObjectStubTemp.ObjectType) ||
								typeof(IUnknownObject).IsAssignableFrom(metaObjectStubTemp.ObjectType))
							{
								readInObjects[metaObjectStubTemp.ObjectGuid] = false;
								objects.RemoveAt(i);
								progressCallback.TaskProgress(metaObjectStubTemp.Name);
								continue;
							}
							
							bool bArchiveContent;
							if(typeof(ILanguageModelProvider2).IsAssignableFrom(metaObjectStubTemp.ObjectType))
							{
								IMetaObject metaObjectTemp = SystemInstances.ObjectMgr.GetObjectToRead(
									projectHandle, objects[i]);
								System.Diagnostics.Debug.Assert(metaObjectTemp != null);

								ILanguageModelProvider2 lmpTemp = metaObjectTemp.Object as ILanguageModelProvider2;
								System.Diagnostics.Debug.Assert(lmpTemp != null);
								
								bArchiveContent = lmpTemp.NeedsContextForLanguageModelProvision;
							}
							else
								bArchiveContent = !typeof(ILanguageModelProvider).IsAssignableFrom(metaObjectStubTemp.ObjectType);

							metaObject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, objects[i]);
							System.Diagnostics.Debug.Assert(metaObject != null);
							
							IObject originalObjectTemp = metaObject.Object;
							System.Diagnostics.Debug.Assert(originalObjectTemp != null);
							
							IMetaObject metaObjectTemp2 = (IMetaObject)((System.ICloneable)metaObject).Clone();
							System.Diagnostics.Debug.Assert(metaObjectTemp2 != null);
							
							IObject objectTemp2 = bArchiveContent ?
								(IObject)((ICloneable)originalObjectTemp).Clone() :
								(IObject)new EmptyObject(metaObjectStubTemp.ObjectType, metaObjectStubTemp.EmbeddedObjectTypes);
							System.Diagnostics.Debug.Assert(objectTemp2 != null);
							
							SetObject(metaObjectTemp2, objectTemp2);
							
							Guid metaObjectGuid = metaObjectTemp2.ObjectGuid;
							ZipEntry entry = new ZipEntry(metaObjectGuid.ToString() + ".meta");
							zip.PutNextEntry(entry);
							
							IArchiveWriter sw = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(
								GUID_BINARYARCHIVEWRITER);
							System.Diagnostics.Debug.Assert(sw != null);
							
							sw.Initialize(zip, Encoding.UTF32);
							sw.Save(metaObjectTemp2);
							
							Guid objectGuid = metaObjectTemp2.ObjectGuid;
							entry = new ZipEntry(objectGuid.ToString() + ".object");
							zip.PutNextEntry(entry);
							
							sw = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(
								GUID_BINARYARCHIVEWRITER);
							System.Diagnostics.Debug.Assert(sw != null);
							
							sw.Initialize(zip, Encoding.UTF32);
							sw.Save(objectTemp2);
							
							readInObjects[metaObjectStubTemp.ObjectGuid] = true;
							objects.RemoveAt(i);
							progressCallback.TaskProgress(metaObjectStubTemp.Name);
			    		}
			    	}
				}
				finally
				{
					progressCallback.Finish();
				}

				SystemInstances.ObjectMgr.FinishLoadProject(projectHandle);

				progressCallback = SystemInstances.Engine.StartLengthyOperation();
				try
				{
					progressCallback.NextTask(SystemInstances.Engine.ResourceManager.GetString(
						typeof(Strings), "StoringLanguageModel"), -1, null);

					// We'll store the current precompile context (this prevents the target users
					//   from having to re-compile their projects)
					
					ILanguageModelManager5 lmmTemp = SystemInstances.LanguageModelMgr as ILanguageModelManager5;
					if (lmmTemp == null)
						throw new NotSupportedException("This operation requires at least ILanguageModelManager5");
					IPreCompileContext2 ctxTemp = lmmTemp.GetPrecompileContext(Guid.Empty) as IPreCompileContext2;
					if (ctxTemp == null)
						throw new NotSupportedException("This operation requires at least IPreCompileContext2");

					ZipEntry entry = new ZipEntry("__languagemodel.auxiliary");
					zip.PutNextEntry(entry);
					
					IArchiveWriter sw = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(
						GUID_ENCRYPTEDBINARYARCHIVEWRITER);
					System.Diagnostics.Debug.Assert(sw != null);
					
					sw.Initialize(zip, Encoding.UTF32);
					lmmTemp.SavePreCompileContextToArchive(ctxTemp, sw);
				}
				finally
				{
					progressCallback.Finish();
				}
			}
			finally
			{
				zip.Flush();
				zip.Close();
			}
		}
		
		/// <summary>
		/// Reads Title, Version and Company from the project-info object. Each one that is missing
		/// or blank throws its own exception, checked in that order, and whitespace-only text
		/// counts as blank. Example: Title 'T' and Company 'C' give 'T, ' followed by the version
		/// text and then ' (C)'.
		/// </summary>
		private static string CheckSufficientProjectInfo(int nProjectHandle)
		{
			if (!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, Common.GUID_PROJECTINFOOBJECT))
				throw new ManagedLibraryNoProjectInfoException();

			IMetaObject planguageObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle,
				Common.GUID_PROJECTINFOOBJECT);
			System.Diagnostics.Debug.Assert(planguageObject != null);
			IProjectInfoObject	projectInfoObject = (IProjectInfoObject)planguageObject.Object;
			System.Diagnostics.Debug.Assert(projectInfoObject != null);

			string stTitle = projectInfoObject.GetValue("Title") as string;
			IVersion version = projectInfoObject.GetValue("Version") as IVersion;
			string stCompany = projectInfoObject.GetValue("Company") as string;
			
			if (stTitle == null || stTitle.Trim().Length == 0)
				throw new ManagedLibraryNoTitleException();
			if (version == null)
				throw new ManagedLibraryNoVersionException();
			if (stCompany == null || stCompany.Trim().Length == 0)
				throw new ManagedLibraryNoCompanyException();
			
			return string.Format("{0}, {1} ({2})", stTitle, version, stCompany);
		}
		
		/// <summary>
		/// Licensing is on only when ActivateDongleLicensing exists and is a true bool. In that
		/// case FirmCode and ProductCode must both be ints, or the matching exception is thrown. A
		/// new 32-byte random password is generated on each call and encrypted by the dongle found
		/// for those codes. Any failure there is rethrown as
		/// LibraryLicenseProtectionDongleException carrying the codes.
		/// </summary>
		private static void GetDongleLicensingInfo(int projectHandle, out byte[] password, out byte[] encryptedPassword, out int firmCode, out int productCode)
		{
			if (!SystemInstances.ObjectMgr.ExistsObject(projectHandle, Common.GUID_PROJECTINFOOBJECT))
				throw new ManagedLibraryNoProjectInfoException();

			IMetaObject planguageObject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle,
				Common.GUID_PROJECTINFOOBJECT);
			System.Diagnostics.Debug.Assert(planguageObject != null);
			IProjectInfoObject	projectInfoObject = (IProjectInfoObject)planguageObject.Object;
			System.Diagnostics.Debug.Assert(projectInfoObject != null);

			if (projectInfoObject.ContainsValue("ActivateDongleLicensing")
				&& (projectInfoObject.GetValue("ActivateDongleLicensing") as bool? ?? false))
			{
				if (projectInfoObject.ContainsValue("FirmCode") && projectInfoObject.GetValue("FirmCode") is int)
					firmCode = (int)projectInfoObject.GetValue("FirmCode");
				else
					throw new ManagedLibraryUnknownLicensingFirmCodeException();
				
				if (projectInfoObject.ContainsValue("ProductCode") && projectInfoObject.GetValue("ProductCode") is int)
					productCode = (int)projectInfoObject.GetValue("ProductCode");
				else
					throw new ManagedLibraryUnknownLicensingProductCodeException();
				
				password = EncryptionUtil.GenerateRandomBytes(32);

				try
				{
					using (CodeMeterDongle dongle = CodeMeterDongle.FindByProductCode((uint)firmCode, (uint)productCode, false))
					{
						encryptedPassword = dongle.Encrypt(password);
					}
				}
				catch
				{
					// use application-specific exception to customize error message
					throw new LibraryLicenseProtectionDongleException(firmCode, productCode);
				}
			}
			else
			{
				// license not protected
				password = null;
				// With licensing off, the byte arrays are null and the codes are 0.
				encryptedPassword = null;
				firmCode = 0;
				productCode = 0;
			}
		}

		
		public ILibraryProfileManager LibraryProfileMgr
		{
			get
			{
				return _libraryProfileMgr;
			}
		}

		/// <summary>
		/// Each call builds a new browser over this manager. This overload lists all versions.
		/// </summary>
		public Controls.ILibraryBrowser GetLibraryBrowser(Core.IProgressCallback callback)
		{
			return new GlobalLibraryBrowser(this, callback, false);
		}
		
		public Controls.ILibraryBrowser GetLibraryBrowser(Core.IProgressCallback callback, bool newestVersionsOnly)
		{
			return new GlobalLibraryBrowser(this, callback, newestVersionsOnly);
		}
		
		/// <summary>
		/// Tries every blacklist entry as a display name in every repository. Progress counts one
		/// unit per pair, so 3 entries and 2 repositories give 6 steps. Only
		/// IManagedLibraryRepository4 repositories can quarantine, and an error for one pair is
		/// swallowed. Returns sorted 'Repository: Library' strings for the libraries that were
		/// moved.
		/// </summary>
		public string[] MoveBlacklistLibrariesIntoQuarantine(Core.IProgressCallback callback)
		{
			IManagedLibraryRepository[] repositories = GetAllRepositories();
			string[] blacklist = _libraryProfileMgr.Blacklist.GetEntries();
			
			if (callback != null)
				callback.NextTask(Strings.MovingBlacklistLibrariesIntoQuarantineTask,
					repositories.Length * blacklist.Length,
					Strings.MovingBlacklistLibrariesIntoQuarantineUnit);
			
			LList<string> movedLibs = new LList<string>();
			
			foreach (string blacklistEntry in blacklist)
			{
				foreach (IManagedLibraryRepository repository in repositories)
				{
					try
					{
						if (callback != null)
							callback.TaskProgress(string.Empty);
						
						IManagedLibrary lib = GetLibrary(repository, blacklistEntry);
						if (lib != null && repository is IManagedLibraryRepository4)
						{
							((IManagedLibraryRepository4)repository).MoveLibraryIntoQuarantine(lib);
							movedLibs.Add(string.Format("{0}: {1}", repository.Name, lib.DisplayName));
						}
					}
					catch
					{
					}
				}
			}
			
			movedLibs.Sort();
			
			return movedLibs.ToArray();
		}

		/// <summary>
		/// Raised by HandleInstalled and HandleUninstalled after the repository and the library
		/// loader have been updated.
		/// </summary>
		public event EventHandler<GlobalManagedLibraryEventArgs> Installed;
		public event EventHandler<GlobalManagedLibraryEventArgs> Uninstalled;
		
		//
		// implementation of interface IManagedLibraryManager2
		//
		public void BeginCompoundOperation(IManagedLibraryRepository repos)
		{
			// Only forwards to the repository. Pairing Begin with End is up to the caller.
			AbstractManagedLibraryRepository reposF = repos as AbstractManagedLibraryRepository;
			if (reposF == null)
				throw new ArgumentNullException("repos");

			reposF.BeginCompoundOperation();
		}

		public void EndCompoundOperation(IManagedLibraryRepository repos)
		{
			AbstractManagedLibraryRepository reposF = repos as AbstractManagedLibraryRepository;
			if (reposF == null)
				throw new ArgumentNullException("repos");

			reposF.EndCompoundOperation();
		}

		public bool IsInCompoundOperation(IManagedLibraryRepository repos)
		{
			AbstractManagedLibraryRepository reposF = repos as AbstractManagedLibraryRepository;
			if (reposF == null)
				throw new ArgumentNullException("repos");

			return reposF.IsInCompoundOperation;
		}

		protected virtual void OnInstalled(GlobalManagedLibraryEventArgs e)
		{
			if (Installed != null)
				Installed(this, e);
		}

		protected virtual void OnUninstalled(GlobalManagedLibraryEventArgs e)
		{
			if (Uninstalled != null)
				Uninstalled(this, e);
		}

		/// <summary>
		/// The owning repository is updated first, then the library loader, then this manager's
		/// subscribers. Subscribers receive a null repository when the path lies under no
		/// registered root.
		/// </summary>
		private void HandleInstalled(object sender, ReliableRepositoryEventArgs e)
		{
			IManagedLibraryRepository reposTemp = FindRepositoryByLibraryPath(e.Path);
			if(reposTemp is AbstractManagedLibraryRepository)
				((AbstractManagedLibraryRepository)reposTemp).HandleInstalled(e);
			
			Common.LibraryLoader.HandleInstalled(e);

			GlobalManagedLibraryEventArgs e2 = new GlobalManagedLibraryEventArgs(
				e.DisplayName, reposTemp);
			OnInstalled(e2);
		}

		private void HandleUninstalled(object sender, ReliableRepositoryEventArgs e)
		{
			IManagedLibraryRepository reposTemp = FindRepositoryByLibraryPath(e.Path);
			if(reposTemp is AbstractManagedLibraryRepository)
				((AbstractManagedLibraryRepository)reposTemp).HandleUninstalled(e);

			Common.LibraryLoader.HandleUninstalled(e);

			GlobalManagedLibraryEventArgs e2 = new GlobalManagedLibraryEventArgs(
				e.DisplayName, reposTemp);
			OnUninstalled(e2);
		}

		private void HandleDongleChanged(object sender, DongleWatcherEventArgs e)
		{
			Common.LibraryLoader.HandleDongleChanged(e);
		}
		
		/// <summary>
		/// Returns the first repository, in list order, whose canonical root is a text prefix of
		/// the canonical path. A null path becomes empty, which matches only a repository whose
		/// canonical root is empty.
		/// </summary>
		private IManagedLibraryRepository FindRepositoryByLibraryPath(string path)
		{
			path = (path != null) ? Common.CanonicalizePath(path) : string.Empty;
			foreach(IManagedLibraryRepository repos in _repositories)
			{
				string stRepositoryPath = Common.CanonicalizePath(repos.RootFolder);
				
				if (path.StartsWith(stRepositoryPath))
					return repos;
			}
			return null;
		}
		
		/// <summary>
		/// Returns a new context on each call. Passing the same context to FindLibrary reuses
		/// earlier lookup results for the same name.
		/// </summary>
		public ILibraryResolutionContext CreateResolutionContext()
		{
			return new LibraryResolutionContext();
		}
	}
}
