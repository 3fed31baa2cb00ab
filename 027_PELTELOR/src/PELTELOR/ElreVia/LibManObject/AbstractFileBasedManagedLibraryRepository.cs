/*
 * Keeps a library repository on disk, laid out as root\company\title\version folders, each holding
 * one library file with its project-info and dependency files. Queries are answered from two
 * in-memory dictionaries: libraries keyed by display name and categories keyed by id. These are
 * filled from an XML cache file in the root folder, or by scanning the folder tree when that file
 * is absent or unreadable, and are dropped when the file's write time is newer than this
 * instance's last read or write. Install and uninstall change the files, then update the
 * dictionaries, the cache file and the library browser, and raise events; inside a compound
 * operation the cache write and the events wait for the outermost EndCompoundOperation. An
 * interface library is first installed as a SANDBOX_ copy, checked against its neighbouring
 * versions, and removed again before the real install.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.LibManObject
{
	/// <summary>
	/// Every folder path this class builds below RootFolder goes through CheckInsideRootFolder, so
	/// a derived path that resolves outside the repository throws instead of being used.
	/// </summary>
	public abstract class AbstractFileBasedManagedLibraryRepository : AbstractManagedLibraryRepository
	{
		/// <summary>
		/// Component id passed to ComponentManager.Singleton.CreateInstance to obtain the
		/// IArchiveWriter that stores a library's project info during installation.
		/// </summary>
		private static readonly Guid GUID_BINARYARCHIVEWRITER = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");

		// The (global) cache gets an inconsistent if the user changes the file system of a local repository without using
		// this managed object (which is quite all the time if the repository is a network share and the user uses other
		// clients to access the repository at the same time).
		// The so-called cache file solves this problem: It is read if the current version of the cache is requested if
		// there is no up-to-date version in the memory. If the cache file is not there, a complete scan of the repository
		// is done to cache.
		private static readonly String CACHE_FILE = "cache";
		/// <summary>
		/// File name in the root folder behind LibraryProfilePath and both profile stream methods.
		/// </summary>
		private static readonly String PROFILE_FILE = "profile";

		// Cache
		private DateTime						_cacheFileTimestamp		= DateTime.MinValue;
		/// <summary>
		/// Null means not loaded or invalidated; the CachedLibraries getter then reloads it. When
		/// built by ReadCache or CollectCache, its keys compare with DisplayNameComparer.
		/// </summary>
		private LDictionary<String, IManagedLibrary>	_cachedLibraries;
		/// <summary>
		/// Holds one category per id. Whenever two libraries carry the same id, the category with
		/// the equal or higher version wins.
		/// </summary>
		private LDictionary<Guid, ILibraryCategory>		_cachedLibraryCategories;
		/// <summary>
		/// Memoized NewestVersion results keyed by "title, company", e.g. "Lib, Co". Null results
		/// are stored too. Only HandleInstalled and HandleUninstalled clear it.
		/// </summary>
		private readonly LDictionary<String, Version>	_cachedNewestVersions	= new LDictionary<String, Version>();
		// Compound Operation
		private Int32							_compoundOperationDepth;
		/// <summary>
		/// Installs and uninstalls queued while the depth is above zero, replayed in order as
		/// events by EndCompoundOperation.
		/// </summary>
		private LList<CompoundOperationItem>	_compoundOperationItems	= new LList<CompoundOperationItem>();
		/// <summary>
		/// Created on first use by GetLibraryBrowserInternal and kept for the life of the
		/// repository object.
		/// </summary>
		private LocalLibraryBrowser				_libraryBrowser;


		protected AbstractFileBasedManagedLibraryRepository()
		{
		}

		/// <summary>
		/// Availability only means that RootFolder exists as a directory. With bThrowOnFailure a
		/// missing folder raises ManagedLibraryRepositoryNotAvailableException instead of returning
		/// false.
		/// </summary>
		public override Boolean CheckAvailability(Boolean bThrowOnFailure)
		{
			if (Directory.Exists(RootFolder))
				return true;
			else if (bThrowOnFailure)
				throw new ManagedLibraryRepositoryNotAvailableException(Name, RootFolder);
			return false;
		}

		/// <summary>
		/// Accepts the folder as a repository when it is missing, has a readable cache file, has no
		/// cache file but a scan finds at least one library, or is empty. A cache file that exists
		/// but fails to read skips the scan and falls through to the empty-folder test. On success
		/// messages is an empty array; otherwise it holds one formatted message.
		/// </summary>
		public override Boolean CheckConsistency(out String[] messages)
		{
			// A missing folder counts as consistent here; availability is checked separately by
			// CheckAvailability.
			if (!CheckAvailability(false))
			{
				messages = new String[] {};
				return true;
			}

			String stCacheFile = Path.Combine(RootFolder, CACHE_FILE);
			LDictionary<String, IManagedLibrary> cachedLibraries;
			LDictionary<Guid, ILibraryCategory> cachedLibraryCategories;

			// If the cache file exists and is readable, just do so
			if (File.Exists(stCacheFile) && ReadCache(stCacheFile, out cachedLibraries, out cachedLibraryCategories))
			{
				messages = new String[] {};
				return true;
			}
			// If there is no cache file, but already installed libraries are there do a brute-force scan
			else if (!File.Exists(stCacheFile))
			{
				// The scan result is only counted, not written back, so this check never creates
				// the cache file.
				CollectCache(RootFolder, out cachedLibraries, out cachedLibraryCategories);
				if (cachedLibraries != null && cachedLibraries.Count > 0)
				{
					messages = new String[] {};
					return true;
				}
			}
			// Check for an empty directory
			if (Directory.GetFileSystemEntries(RootFolder).Length == 0)
			{
				messages = new String[] {};
				return true;
			}
			// If the directory does not exist, does not contain libraries
			// or the checks have failed, we decline
			messages = new String[] {String.Format(Strings.FolderDoesNotAppearToBeARepository, RootFolder)};
			return false;
		}

		/// <summary>
		/// Drops the dictionary when the cache file is gone or was written after the time in
		/// _cacheFileTimestamp, for example by another client on a shared folder. It then reloads
		/// in two steps: first the cache file, then, if that gives null, a full scan whose result
		/// is written back as a new cache file.
		/// </summary>
		private IDictionary<String, IManagedLibrary> CachedLibraries
		{
			get
			{
				String stCacheFile = Path.Combine(RootFolder, CACHE_FILE);
				FileInfo fiCacheFile = new FileInfo(stCacheFile);
				if (!fiCacheFile.Exists || fiCacheFile.LastWriteTime > _cacheFileTimestamp)
					_cachedLibraries = null;
				if (_cachedLibraries == null)
				{
					// Try to read the cache file first
					ReadCache(stCacheFile, out _cachedLibraries, out _cachedLibraryCategories);
					// Stamped with the file time seen before reading, so a later external write
					// shows a newer time and triggers the next reload.
					_cacheFileTimestamp = fiCacheFile.LastWriteTime;
				}
				if (_cachedLibraries == null)
				{
					// If there is no cache file, brute-force the cache and update the cache file
					CollectCache(RootFolder, out _cachedLibraries, out _cachedLibraryCategories);
					WriteCache(stCacheFile, _cachedLibraries, _cachedLibraryCategories);
					// The stamp is DateTime.Now instead of the file's own time, so the file just
					// written is not taken as external on the next access.
					_cacheFileTimestamp = DateTime.Now;
				}
				return _cachedLibraries;
			}
		}

		/// <summary>
		/// Same invalidation and reload steps as CachedLibraries. Both getters refill the two
		/// dictionaries together, so libraries and categories always come from the same read or
		/// scan.
		/// </summary>
		private IDictionary<Guid, ILibraryCategory> CachedLibraryCategories
		{
			get
			{
				String stCacheFile = Path.Combine(RootFolder, CACHE_FILE);
				FileInfo fiCacheFile = new FileInfo(stCacheFile);
				if (!fiCacheFile.Exists || fiCacheFile.LastWriteTime > _cacheFileTimestamp)
					_cachedLibraryCategories = null;
				if (_cachedLibraryCategories == null)
				{
					// Try to read the cache file first
					ReadCache(stCacheFile, out _cachedLibraries, out _cachedLibraryCategories);
					_cacheFileTimestamp = fiCacheFile.LastWriteTime;
				}
				if (_cachedLibraryCategories == null)
				{
					// If there is no cache file, brute-force the cache and update the cache file
					CollectCache(RootFolder, out _cachedLibraries, out _cachedLibraryCategories);
					WriteCache(stCacheFile, _cachedLibraries, _cachedLibraryCategories);
					_cacheFileTimestamp = DateTime.Now;
				}
				return _cachedLibraryCategories;
			}
		}

		/// <summary>
		/// Inserts or replaces the entry under its display name, then merges the library's
		/// categories. An unknown id is added. A known id is replaced only when the incoming
		/// version is equal or higher; for example, with 1.2 cached, an incoming 1.2 replaces it
		/// and 1.1 is ignored. Going through the getters can trigger a reload from disk first.
		/// </summary>
		private void AddLibraryToCache(IManagedLibrary managedLibrary)
		{
			Debug.Assert(managedLibrary != null);
			CachedLibraries[managedLibrary.DisplayName] = managedLibrary;
			ILibraryCategory[] categories = managedLibrary.ProjectInfo.GetValue("LibraryCategories") as ILibraryCategory[];
			if (categories != null)
				foreach (ILibraryCategory category in categories)
				{
					if (CachedLibraryCategories.ContainsKey(category.Id))
					{
						ILibraryCategory currentCategory = CachedLibraryCategories[category.Id];
						Version currentVersion = currentCategory.Version.ToVersion();
						Version version = category.Version.ToVersion();
						if (version >= currentVersion)
						{
							CachedLibraryCategories[category.Id] = category;
						}
					}
					else
						CachedLibraryCategories[category.Id] = category;
				}
		}

		/// <summary>
		/// Works on the field rather than the CachedLibraries getter, so removal never starts a
		/// reload or a scan of the folder tree.
		/// </summary>
		private void RemoveLibraryFromCache(IManagedLibrary managedLibrary)
		{
			Debug.Assert(managedLibrary != null);
			if (_cachedLibraries == null)        // This removal is not necessary because the cache is not updated yet any more (and all queries will throw an exception).
				return;                         // This check fixes frequent crashes when uninstalling old libraries from project folder.
			_cachedLibraries.Remove(managedLibrary.DisplayName);
		}

		/// <remarks>
		/// The file is nothing but an XML dump that doesn't even try to be comprehensive.
		/// </remarks>
		private static Boolean ReadCache(String stFile, out LDictionary<String, IManagedLibrary> cachedLibraries, out LDictionary<Guid, ILibraryCategory> cachedLibraryCategories)
		{
			try
			{
				cachedLibraries = new LDictionary<String, IManagedLibrary>(DisplayNameComparer.Singleton);

				cachedLibraryCategories = new LDictionary<Guid, ILibraryCategory>();

				String stBaseDir = Path.GetDirectoryName(stFile);

				XmlDocument xmldoc = new XmlDocument();
				// With no resolver the XML loader does not fetch external DTDs or entities that
				// the file might reference.
				xmldoc.XmlResolver = null;
				xmldoc.Load(stFile);
				if (xmldoc.DocumentElement.Name != "LibraryRepository")
				{
					cachedLibraries = null;
					cachedLibraryCategories = null;
					return false;
				}

				foreach (XmlNode node in xmldoc.DocumentElement.ChildNodes)
				{
					if (node is XmlElement && node.Name == "Library")
					{
						// WriteCache stores paths relative to the cache file's folder;
						// MakeAbsolute joins them back and leaves rooted paths as they are.
						String stPath    = MakeAbsolute(stBaseDir, ((XmlElement) node).GetAttribute("Path"));
						String stTitle   = ((XmlElement) node).GetAttribute("Title");
						String stVersion = ((XmlElement) node).GetAttribute("Version");
						String stCompany = ((XmlElement) node).GetAttribute("Company");
						String stDNS     = ((XmlElement) node).GetAttribute("DefaultNamespace");
						String stCategoryIds = ((XmlElement) node).GetAttribute("CategoryIds");
						String stFirmCode = ((XmlElement) node).GetAttribute("FirmCode");
						String stProductCode = ((XmlElement) node).GetAttribute("ProductCode");
						String stActivationUrl = ((XmlElement) node).GetAttribute("ActivationUrl");
						String stActivationMail = ((XmlElement) node).GetAttribute("ActivationMail");

						// new Version throws on an empty or malformed Version attribute; the outer
						// catch then rejects the whole file, not just this entry.
						Version version8 = new Version(stVersion);
						Guid[] categoryIds;
						// CategoryIds is the semicolon list written by WriteCache. GetAttribute
						// returns an empty string when the attribute is absent, which gives an
						// empty array. Any part that Guid can't parse aborts the whole read.
						if (stCategoryIds.Trim().Length > 0)
						{
							String[] ids = stCategoryIds.Split(';');
							categoryIds = new Guid[ids.Length];
							for (Int32 i = 0; i < ids.Length; i++)
							{
								categoryIds[i] = new Guid(ids[i]);
							}
						}
						else
						{
							categoryIds = new Guid[0];
						}

						UInt32? firmCode = null;
						UInt32? productCode = null;
						// Parsing is tried only when both codes are non-empty, and a parse error
						// is swallowed so a bad code doesn't reject the cache file.
						if (!String.IsNullOrEmpty(stFirmCode) && !String.IsNullOrEmpty(stProductCode))
						{
							try
							{
								firmCode = UInt32.Parse(stFirmCode);
								productCode = UInt32.Parse(stProductCode);
							}
							catch
							{
							}
						}

						// WriteCache saves ge33 files under the .compiled-library extension, so
						// here the ge33 sibling is preferred whenever it exists on disk.
						if (String.Equals(Path.GetExtension(stPath), ".compiled-library", StringComparison.OrdinalIgnoreCase))
						{
							String stAlternativePath = Path.ChangeExtension(stPath, ".compiled-library-ge33");
							if (File.Exists(stAlternativePath))
							{
								stPath = stAlternativePath;
							}
						}

						// The folder's actual file is then chosen by extension priority:
						// .compiled-library-ge33, then .compiled-library, then .library. The first
						// file of the winning pattern replaces the stored path, so a renamed file
						// in the same folder is still found.
						DirectoryInfo dirInfo = new DirectoryInfo(Path.GetDirectoryName(stPath));
						FileInfo[] libFiles = dirInfo.GetFiles("*.compiled-library-ge33");
						if (libFiles == null || libFiles.Length == 0)
						{
							libFiles = dirInfo.GetFiles("*.compiled-library");
						}
						if (libFiles == null || libFiles.Length == 0)
						{
							libFiles = dirInfo.GetFiles("*.library");
						}
						if (libFiles != null && libFiles.Length > 0)
						{
							stPath = libFiles[0].FullName;
						}
						else
						{
							break;
						}

						ManagedLibrary library = new ManagedLibrary(stPath, stTitle, version8,
							                                        stCompany, stDNS,
							                                        categoryIds, 
							                                        firmCode,
							                                        productCode,
							                                        stActivationUrl,
							                                        stActivationMail);
	
						cachedLibraries[library.DisplayName] = library;
					}
					else if (node is XmlElement && node.Name == "LibraryCategory")
					{
						// CachedLibraryCategory reads its own fields from the element. A later
						// element with the same id overwrites the earlier one.
						CachedLibraryCategory category = new CachedLibraryCategory((XmlElement) node);
						cachedLibraryCategories[category.Id] = category;
					}
				}
				if (cachedLibraryCategories == null || cachedLibraryCategories.Count == 0)
				{
					cachedLibraries = null;
					cachedLibraryCategories = null;
				}
			}
			catch
			{
				cachedLibraries = null;
				cachedLibraryCategories = null;
				return false;
			}
			return true;
		}

		/// <remarks>
		/// The file is nothing but an XML dump that doesn't even try to be comprehensive.
		/// </remarks>
		private static void WriteCache(String stFile, IDictionary<String, IManagedLibrary> cachedLibraries, IDictionary<Guid, ILibraryCategory> cachedLibraryCategories)
		{
			if (cachedLibraries == null || cachedLibraryCategories == null)
				return;
			Debug.Assert(stFile                   != null);
			Debug.Assert(cachedLibraries          != null);
			Debug.Assert(cachedLibraryCategories  != null);
			String stDirectory = Path.GetDirectoryName(stFile);

			// Encoding.Unicode writes UTF-16; XmlDocument.Load in ReadCache detects that encoding
			// from the byte order mark.
			XmlTextWriter xmlwriter = new XmlTextWriter(stFile, Encoding.Unicode);
			xmlwriter.Formatting = Formatting.Indented;
			// Write global element
			xmlwriter.WriteStartElement("LibraryRepository");

			foreach (ManagedLibrary library in cachedLibraries.Values)
			{
				Guid[] categoryIds = library.CategoryIds;
				// Format "B" gives the braced GUID form, which the Guid constructor in ReadCache
				// parses back.
				String[] categoryIdsStrings = new String[categoryIds != null ? categoryIds.Length : 0];
				for (Int32 i = 0; i < categoryIdsStrings.Length; i++)
					categoryIdsStrings[i] = categoryIds[i].ToString("B");

				String path = library.Path;
				// For example, a path ending in x.compiled-library-ge33 is saved as
				// x.compiled-library; ReadCache swaps back when the ge33 file exists.
				if (String.Equals(Path.GetExtension(path), ".compiled-library-ge33", StringComparison.OrdinalIgnoreCase))
				{
					path = Path.ChangeExtension(path, ".compiled-library");
				}

				xmlwriter.WriteStartElement("Library");
				xmlwriter.WriteAttributeString("Path", MakeRelative(stDirectory, path));
				xmlwriter.WriteAttributeString("Title", library.Title);
				xmlwriter.WriteAttributeString("Version", library.Version.ToString());
				xmlwriter.WriteAttributeString("Company", library.Company);
				xmlwriter.WriteAttributeString("DefaultNamespace", library.DefaultNamespace);
				xmlwriter.WriteAttributeString("CategoryIds", String.Join(";", categoryIdsStrings));
				UInt32 firmCode;
				UInt32 productCode;
				String activationUrl;
				String activationMail;
				// License attributes are written only when the library reports required license
				// info; otherwise they are left out, and ReadCache leaves both codes null.
				if (library != null && ((IManagedLibrary3) library).GetRequiredLicenseInfo(out firmCode, out productCode, out activationUrl, out activationMail))
				{
					xmlwriter.WriteAttributeString("FirmCode", firmCode.ToString(CultureInfo.InvariantCulture));
					xmlwriter.WriteAttributeString("ProductCode", productCode.ToString(CultureInfo.InvariantCulture));
					xmlwriter.WriteAttributeString("ActivationUrl", activationUrl ?? String.Empty);
					xmlwriter.WriteAttributeString("ActivationMail", activationMail ?? String.Empty);
				}
				xmlwriter.WriteEndElement();
			}
			foreach (ILibraryCategory category in cachedLibraryCategories.Values)
			{
				CachedLibraryCategory.Save(xmlwriter, category);
			}

			xmlwriter.WriteEndElement();
			xmlwriter.Close();
		}

		/// <summary>
		/// For rooted paths it drops the first stBaseDir.Length characters and trims slashes from
		/// both ends, so the path must start with the base folder. For example, base C:\Repo and
		/// path C:\Repo\Co\Lib\1.0\x.library give Co\Lib\1.0\x.library. Relative paths are returned
		/// unchanged.
		/// </summary>
		private static String MakeRelative(String stBaseDir, String stPath)
		{
			if (stBaseDir == null)
				throw new ArgumentNullException("stBaseDir");
			if (stPath == null)
				throw new ArgumentNullException("stPath");
			if (Path.IsPathRooted(stPath))
				return stPath.Substring(stBaseDir.Length).Trim(new Char[] {'\\', '/'});
			else
				return stPath;
		}

		/// <summary>
		/// Inverse of MakeRelative for ReadCache: a relative path is joined to the base folder,
		/// while a rooted one passes through unchanged.
		/// </summary>
		private static String MakeAbsolute(String stBaseDir, String stPath)
		{
			if (stBaseDir == null)
				throw new ArgumentNullException("stBaseDir");
			if (stPath == null)
				throw new ArgumentNullException("stPath");
			if (Path.IsPathRooted(stPath))
				return stPath;
			else
				return Path.Combine(stBaseDir, stPath);
		}

		/// <summary>
		/// Throws when RootFolder is missing. Reading the count can trigger a cache reload or a
		/// full scan through CachedLibraries.
		/// </summary>
		public override Int32 GetLibraryCount()
		{
			CheckAvailability(true);
			return CachedLibraries.Count;
		}

		/// <summary>
		/// Resolves the version part of the display name to a concrete Version, rebuilds the name
		/// and looks it up in the cache. A NewestVersion constraint is first answered from
		/// _cachedNewestVersions; if that gives null, it is recomputed from the current libraries.
		/// Returns null when no version resolves or no entry matches.
		/// </summary>
		public override IManagedLibrary GetLibrary(String stDisplayName)
		{
			if (stDisplayName == null)
                throw new ArgumentNullException("stDisplayName");
			CheckAvailability(true);
			String stTitle;
			AbstractVersion version5;
			String stCompany;
			// An unparsable name raises FormatException with the parameter name as its message.
			if (!Common.ParseDisplayName(stDisplayName, out stTitle, out version5, out stCompany))
                throw new FormatException("stDisplayName");
			Version version = EvaluateVersion(stTitle, version5, stCompany, true);
            if (version == null)
            {
                version = EvaluateVersion(stTitle, version5, stCompany, false);
                if (version == null)
                    return null;
            }

            // Without a company the name is rebuilt without the bracketed part, e.g. "Lib, 1.2";
            // with one it becomes "Lib, 1.2 (Co)". The lookup then uses the dictionary's comparer.
            if (stCompany == null)
                stDisplayName = String.Format("{0}, {1}", stTitle, version);
            else
            {
                stDisplayName = String.Format("{0}, {1} ({2})", stTitle, version, stCompany);
            }
            IManagedLibrary result;
            CachedLibraries.TryGetValue(stDisplayName, out result);
            return result;
		}

		private static String GetDisplayName(String stTitle, Version version, String stCompany)
		{
			return String.Format("{0}, {1} ({2})", stTitle, version.ToString(), stCompany);
		}

		/// <summary>
		/// An exact version is returned as it is. A NewestVersion is evaluated over the versions of
		/// all cached libraries with the same title and company, ignoring case, and memoized unless
		/// bAllowCacheLookup is false, in which case it is recomputed and the memo overwritten. The
		/// '=' constraint and any unknown kind throw.
		/// </summary>
		private Version EvaluateVersion(String stTitle, AbstractVersion version, String stCompany, Boolean bAllowCacheLookup)
		{
			Debug.Assert(stTitle   != null);
			Debug.Assert(version   != null);
			Debug.Assert(stCompany != null);

			// ExactVersion
			if (version is ExactVersion)
				return ((ExactVersion) version).ToVersion();
			// SameAsContainerVersion
			else if (version is SameAsContainerVersion)
				throw new NotImplementedException("The '=' version constraint for libraries has not been implemented yet.");
			// NewestVersion
			else if (version is NewestVersion)
			{
				String key = String.Format("{0}, {1}", stTitle, stCompany);
				Version newestVersion;
                if (bAllowCacheLookup && _cachedNewestVersions.TryGetValue(key, out newestVersion))
                {
                    return newestVersion;
                }

				LList<Version> versions = new LList<Version>();
				{
					IList<IManagedLibrary> allLibraries = GetAllLibraries(stTitle, stCompany);
					Debug.Assert(allLibraries != null);
					foreach (IManagedLibrary library in allLibraries)
					{
						if (String.Compare(stTitle, library.Title, StringComparison.OrdinalIgnoreCase) == 0 && 
							String.Compare(stCompany, library.Company, StringComparison.OrdinalIgnoreCase) == 0)
						{
							versions.Add(library.Version);
						}
					}
				}

				newestVersion = ((NewestVersion) version).Evaluate(versions);
				_cachedNewestVersions[key] = newestVersion;
				return newestVersion;
			}
			else
				throw new InvalidOperationException("Unknown version contraint.");
		}

		/// <summary>
		/// Returns a snapshot array, so later installs or uninstalls don't change it.
		/// </summary>
		public override IManagedLibrary[] GetAllLibraries()
		{
			CheckAvailability(true);
			IManagedLibrary[] allLibraries = new IManagedLibrary[CachedLibraries.Count];
			CachedLibraries.Values.CopyTo(allLibraries, 0);
			return allLibraries;
		}

		/// <summary>
		/// Title and company are trimmed and matched ignoring case. A null or blank company is
		/// matched as "(General)", the same default that GetLibFolder uses for folder names.
		/// </summary>
		private IList<IManagedLibrary> GetAllLibraries(String stTitle, String stCompany)
		{
			Debug.Assert(stTitle != null);
			if (stCompany == null || stCompany.Trim().Length == 0)
				stCompany = "(General)";
			stCompany = stCompany.Trim();
			stTitle   = stTitle.Trim();
			LList<IManagedLibrary> libraries = new LList<IManagedLibrary>();
            foreach (IManagedLibrary library in CachedLibraries.Values)
            {
                if (String.Equals(stTitle, library.Title, StringComparison.OrdinalIgnoreCase) &&
                    String.Equals(stCompany, library.Company, StringComparison.OrdinalIgnoreCase))
                {
                    libraries.Add(library);
                }
            }

			return libraries;
		}

		/// <summary>
		/// Same matching as the title-and-company GetAllLibraries, but it stops at the first hit.
		/// UninstallLibrary uses it to decide whether the title folder can be removed.
		/// </summary>
		private Boolean ContainsLibraries(String stTitle, String stCompany)
		{
			Debug.Assert(stTitle != null);
			if (stCompany == null || stCompany.Trim().Length == 0)
				stCompany = "(General)";
			
			stCompany = stCompany.Trim();
			stTitle   = stTitle.Trim();

			foreach (IManagedLibrary library in CachedLibraries.Values)
			{
				if (String.Equals(stTitle, library.Title, StringComparison.OrdinalIgnoreCase) &&
					String.Equals(stCompany, library.Company, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Company-only filter with the same "(General)" default and case-insensitive match.
		/// </summary>
		private IList<IManagedLibrary> GetAllLibraries(String stCompany)
		{
			if (stCompany == null || stCompany.Trim().Length == 0)
				stCompany = "(General)";
			stCompany = stCompany.Trim();
			LList<IManagedLibrary> libraries = new LList<IManagedLibrary>();
			foreach (IManagedLibrary library in CachedLibraries.Values)
			{
				if (String.Equals(stCompany, library.Company, StringComparison.OrdinalIgnoreCase))
				{
					libraries.Add(library);
				}
			}
			return libraries;
		}

		/// <summary>
		/// UninstallLibrary uses this to decide whether the company folder can be removed after the
		/// last library of that company is gone.
		/// </summary>
		private Boolean ContainsLibraries(String stCompany)
		{
			if (stCompany == null || stCompany.Trim().Length == 0)
				stCompany = "(General)";

			stCompany = stCompany.Trim();

			foreach (IManagedLibrary library in CachedLibraries.Values)
			{
				if (String.Equals(stCompany, library.Company, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Opens the library file read-only as a project to read its title, version, company and
		/// IsInterfaceLibrary flag, and closes the project in the finally block. A load failure
		/// becomes ManagedLibraryLoadException and a missing info object
		/// ManagedLibraryNoProjectInfoException. A blank title or company, or a missing version,
		/// gets its own exception, so InstallLibrary rejects such a file before anything is copied.
		/// </summary>
		private void GetInterfaceLibraryInfo(String path, out String title, out Version version, out String company, out Boolean isInterfaceLibrary)
		{
			Debug.Assert(path != null);

			IProject project = null;
			try
			{
				try
				{
					project = SystemInstances.Engine.Projects.OpenProject(path, ProjectAttributes.ReadOnly);
					Debug.Assert(project != null);
				}
				catch (Exception ex)
				{
					throw new ManagedLibraryLoadException(ex);
				}
				IMetaObject metaObject = null;
				IProjectInfoObject projectInfo = null;
				try
				{
					metaObject = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, Common.GUID_PROJECTINFOOBJECT);
					Debug.Assert(metaObject != null);
					projectInfo = (IProjectInfoObject) metaObject.Object;
					Debug.Assert(projectInfo != null);
				}
				catch
				{
					throw new ManagedLibraryNoProjectInfoException();
				}
				title = projectInfo.GetValue("Title") as String;
				version = projectInfo.GetValue("Version") is IVersion ? ((IVersion)projectInfo.GetValue("Version")).ToVersion() : null;
				company = projectInfo.GetValue("Company") as String;

				if (String.IsNullOrWhiteSpace(title))
				{
					throw new ManagedLibraryNoTitleException();
				}
				if (version == null)
				{
					throw new ManagedLibraryNoVersionException();
				}
				if (String.IsNullOrWhiteSpace(company))
				{
					throw new ManagedLibraryNoCompanyException();
				}
				// The flag is true only when the stored value is a boxed Boolean true; a missing
				// value or another type counts as false.
				isInterfaceLibrary = projectInfo != null && projectInfo.GetValue("IsInterfaceLibrary") is Boolean && (Boolean)projectInfo.GetValue("IsInterfaceLibrary");
			}
			finally
			{
				if (project != null)
					project.Close();
			}
		}

		/// <summary>
		/// Validates the library, copies it into RootFolder\company\title\version, writes the
		/// project info and dependency list beside it, then updates the caches, the browser and the
		/// events. With sandbox, the title and company get a SANDBOX_ prefix in both the project
		/// info and the folder path, so a trial install never writes into the real library folder.
		/// overwrite controls File.Copy and the removal of other files in the target folder.
		/// </summary>
		private IManagedLibrary DoInstallLibrary(String path, Boolean overwrite, Boolean sandbox)
		{
			Debug.Assert(path != null);
			CheckAvailability(true);

			IProject project = null;
			try
			{
				try
				{
					project = SystemInstances.Engine.Projects.OpenProject(path, ProjectAttributes.ReadOnly);
					Debug.Assert(project != null);
				}
				catch (Exception ex)
				{
					throw new ManagedLibraryLoadException(ex);
				}
				IMetaObject metaObject = null;
				IProjectInfoObject projectInfo = null;
				try
				{
					metaObject = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, Common.GUID_PROJECTINFOOBJECT);
					Debug.Assert(metaObject != null);
					projectInfo = (IProjectInfoObject) metaObject.Object;
					Debug.Assert(projectInfo != null);
				}
				catch
				{
					throw new ManagedLibraryNoProjectInfoException();
				}
				String title   = projectInfo.GetValue("Title")   as String;
				IVersion version = projectInfo.GetValue("Version") as IVersion;
				String company = projectInfo.GetValue("Company") as String;

				if (title == null || title.Trim().Length == 0)
				{
					throw new ManagedLibraryNoTitleException();
				}
				if (version == null)
				{
					throw new ManagedLibraryNoVersionException();
				}
				if (company == null || company.Trim().Length == 0)
				{
					throw new ManagedLibraryNoCompanyException();
				}

				// The blacklist is checked against the unprefixed name in the form "title, version
				// (company)", and only when the library manager exposes the extended profile
				// manager.
				String newDisplayName = String.Format("{0}, {1} ({2})", title, version, company);
				ILibraryProfileManager2 profileManager2 = Common.ManagedLibraryMgr is IManagedLibraryManager5 && ((IManagedLibraryManager5) Common.ManagedLibraryMgr).LibraryProfileMgr is ILibraryProfileManager2
															? (ILibraryProfileManager2) ((IManagedLibraryManager5) Common.ManagedLibraryMgr).LibraryProfileMgr
															: null;
				if (profileManager2 != null && profileManager2.Blacklist.Contains(newDisplayName))
				{
					throw new ManagedLibraryIsInBlacklistException(newDisplayName);
				}

				// PutValue changes the in-memory project info, which is saved below, so the
				// sandbox copy carries the prefixed names in its stored project info too.
				if (sandbox)
				{
					title = "SANDBOX_" + title;
					company = "SANDBOX_" + company;
					projectInfo.PutValue("Title", title);
					projectInfo.PutValue("Company", company);
				}

				// For example, title "Lib", version 1.2 and company "Co" give
				// RootFolder\Co\Lib\1.2, created if missing.
				String stLibFolder = GetLibFolder(title, version.ToVersion(), company);
				FileSystemHelper.CreateDirectoryIfNotExisting(stLibFolder);

				// Copy the library
				String stLibFile = Path.Combine(stLibFolder, Path.GetFileName(path));

				Boolean mustWriteCompiledLibraryGe33 = SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(project.Handle, "__shared_data_storage_schema_table__");

				Boolean hasExternalDependency = SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(project.Handle, "__languagemodel");
				// With the __languagemodel entry, .compiled-library is always accepted and
				// .compiled-library-ge33 is accepted only when the schema-table entry exists too.
				// Without that entry, anything but .library is refused.
				if (hasExternalDependency)
				{
					if (!String.Equals(Path.GetExtension(path), ".compiled-library", StringComparison.OrdinalIgnoreCase))
					{
						if (mustWriteCompiledLibraryGe33 && !String.Equals(Path.GetExtension(path), ".compiled-library-ge33", StringComparison.OrdinalIgnoreCase))
						{
							throw new ManagedLibraryWrongExtensionException(".compiled-library");
						}
						else if(!mustWriteCompiledLibraryGe33 && String.Equals(Path.GetExtension(path), ".compiled-library-ge33", StringComparison.OrdinalIgnoreCase))
						{
							throw new ManagedLibraryWrongExtensionException(".compiled-library");
						}
					}
				}
				else if (!String.Equals(Path.GetExtension(path), ".library", StringComparison.OrdinalIgnoreCase))
				{
					throw new ManagedLibraryWrongExtensionException(".library");
				}

				// Overwrite first clears the folder of the other kind. A compiled install deletes
				// every .library file and compiled files with a different base name; a source
				// install deletes all compiled files and .library files with a different base
				// name. The file with the same name is then replaced by File.Copy.
				if (overwrite)
				{
					if (hasExternalDependency)
					{
						DeleteLibrary(stLibFolder);
						DeleteDifferentlyNamedCompiledLibrary(stLibFolder, Path.GetFileNameWithoutExtension(path));
					}
					else
					{
						DeleteCompiledLibrary(stLibFolder);
						DeleteDifferentlyNamedLibrary(stLibFolder, Path.GetFileNameWithoutExtension(path));
					}
				}

				// A compiled library with the schema-table entry is stored with the ge33 extension
				// whatever its source name, e.g. x.compiled-library becomes
				// x.compiled-library-ge33.
				if (mustWriteCompiledLibraryGe33)
				{
					if (hasExternalDependency)
					{
						stLibFile = Path.ChangeExtension(stLibFile, ".compiled-library-ge33");
					}
				}

				// Read-only is cleared before copying so an overwrite can replace the file, and
				// again afterwards so the installed copy stays writable.
				if (File.Exists(stLibFile))
				{
					File.SetAttributes(stLibFile, File.GetAttributes(stLibFile) & ~FileAttributes.ReadOnly);
				}

				File.Copy(path, stLibFile, overwrite);

				if (File.Exists(stLibFile))
				{
					File.SetAttributes(stLibFile, File.GetAttributes(stLibFile) & ~FileAttributes.ReadOnly);
				}

				// Save project info
				String stProjectInfoFile = Path.Combine(stLibFolder, ManagedLibrary.PROJECTINFO_FILENAME);
				// The archive writer stores the project info with any values changed above, such
				// as the SANDBOX_ prefixes.
				IArchiveWriter writer = (IArchiveWriter) ComponentManager.Singleton.CreateInstance(GUID_BINARYARCHIVEWRITER);
				Debug.Assert(writer != null);
				writer.Initialize(stProjectInfoFile, Encoding.Unicode);
				writer.Save(projectInfo);

				// Save list of dependent libraries
				String stDependenciesFile = Path.Combine(stLibFolder, ManagedLibrary.DEPENDENCIES_FILENAME);
				StreamWriter dependenciesWriter = null;
				LList<String> libraries = new LList<String>();
				{
					// Collects the names of libraries referenced by every top-level
					// library-manager object in the project. A reference that is neither managed
					// nor a placeholder throws, and by then the library file and project info are
					// already in the target folder.
					Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(project.Handle);
					Debug.Assert(objectGuids != null);
					foreach (Guid objectGuid in objectGuids)
					{
						IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, objectGuid);
						Debug.Assert(metaObjectStub != null);
						if (typeof(ILibManObject).IsAssignableFrom(metaObjectStub.ObjectType) && metaObjectStub.ParentObjectGuid == Guid.Empty)
						{
							IMetaObject libManMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, objectGuid);
							Debug.Assert(libManMetaObject != null);
							ILibManObject libManObject = libManMetaObject.Object as ILibManObject;
							Debug.Assert(libManObject != null);
							ILibManItem[] items = libManObject.GetAllLibraries(false);
							Debug.Assert(items != null);
							foreach (ILibManItem item in items)
							{
								if (!(item is IManagedLibManItem)
									&& !(item is IPlaceholderLibManItem))
								{
									throw new ManagedLibraryReferencesUnmanagedLibraryException();
								}
								else
								{
									String name = item.Name;
									// Placeholders with a non-default resolver are stored as
									// name#resolverGuid, so the dependency file keeps the resolver
									// alongside the name.
									if (item is IPlaceholderLibManItem2
										&& ((IPlaceholderLibManItem2)item).ResolverGuid != PlaceholderResolution.TypeGuid)
									{
										name = name + "#" + ((IPlaceholderLibManItem2)item).ResolverGuid.ToString();
									}
									libraries.Add(name);
								}
							}
						}
					}
				}
				try
				{
					dependenciesWriter = new StreamWriter(stDependenciesFile);
					foreach (String library in libraries)
					{
						dependenciesWriter.WriteLine(library);
					}
				}
				finally
				{
					if (dependenciesWriter != null)
					{
						dependenciesWriter.Close();
					}
				}

                // Update cache
                IManagedLibrary managedLibrary = new ManagedLibrary(stLibFile);
                // Removing before adding replaces an entry with the same display name;
                // AddLibraryToCache then also merges the new library's categories.
                RemoveLibraryFromCache(managedLibrary);
                AddLibraryToCache(managedLibrary);

				// During a compound operation, call the installed event after the compound operation is completed.
				// In the meantime, add the object to a queue to identify it when the compound operation is completed
				// (necessary because the repository object that the item may have been created in the context of - for example
				// a LibraryBrowseItem - is a different (virtual) repository; see RemoveLibraryFromCache(ILibrarySourceInfo info)).
				// In non-compound operations, make the events being called immediately.
				if (IsInCompoundOperation)
				{
					// Inside a compound operation the browser is updated without persisting, and
					// the cache file write and the Installed event wait until
					// EndCompoundOperation.
					if (!OmitUpdateLibraryBrowserCache)
						GetLibraryBrowserInternal(null, false, false).AddLibrary(managedLibrary, stLibFile, false);
					_compoundOperationItems.Add(new CompoundOperationItem(true, managedLibrary));
				}
				else
				{
                    // Outside a compound operation the cache file is rewritten at once and
                    // stamped, so the next CachedLibraries access doesn't treat it as an external
                    // change.
                    WriteCache(Path.Combine(RootFolder, CACHE_FILE), _cachedLibraries, _cachedLibraryCategories);
                    _cacheFileTimestamp = DateTime.Now;
					if (!OmitUpdateLibraryBrowserCache)
						GetLibraryBrowserInternal(null, false, false).AddLibrary(managedLibrary, stLibFile, true);
					OnInstalled(new ManagedLibraryEventArgs(managedLibrary, this));
				}
                return managedLibrary;
			}
			finally
			{
				if (project != null)
					project.Close();
			}
		}

		/// <summary>
		/// Reads the library's metadata first. An interface library is installed once as a sandbox
		/// copy and checked against the nearest older and newer installed versions of the same
		/// title and company; once that copy exists, it is uninstalled again even when a check
		/// throws. A non-interface library is refused when its nearest older version is an
		/// interface library. Only then does the real install run.
		/// </summary>
		public override IManagedLibrary InstallLibrary(String stPath, Boolean bOverwrite)
		{
			if (stPath == null)
				throw new ArgumentNullException("stPath");

			String name;
			Version version;
			String company;
			Boolean isInterfaceLibrary;
			GetInterfaceLibraryInfo(stPath, out name, out version, out company, out isInterfaceLibrary);

			if (isInterfaceLibrary)
			{
				IManagedLibrary addedInterfaceLibrary = null;
				try
				{
					addedInterfaceLibrary = DoInstallLibrary(stPath, bOverwrite, true);

					IManagedLibrary olderLibrary, newerLibrary;
					// Neighbours are searched under the real title and company, not the SANDBOX_
					// names, so the sandbox copy itself is never chosen as a neighbour.
					GetNeighborVersions(name, company, version, out olderLibrary, out newerLibrary);

					if (olderLibrary != null)
					{
						CheckInterfaceCompatibility(stPath, olderLibrary, addedInterfaceLibrary, true);
					}
					if (newerLibrary != null)
					{
						CheckInterfaceCompatibility(stPath, addedInterfaceLibrary, newerLibrary, false);
					}
				}
				finally
				{
					if (addedInterfaceLibrary != null)
						UninstallLibrary(addedInterfaceLibrary);
				}
			}
			else
			{
				IManagedLibrary olderLibrary, newerLibrary;
				GetNeighborVersions(name, company, version, out olderLibrary, out newerLibrary);
				// The older version counts as an interface library only when its project info has
				// the flag and the flag is true.
				Boolean olderIsInterfaceLibrary = olderLibrary != null && olderLibrary.ProjectInfo != null && olderLibrary.ProjectInfo.ContainsValue("IsInterfaceLibrary")
													&& (Boolean)olderLibrary.ProjectInfo.GetValue("IsInterfaceLibrary");
				// could have more neighbors due to library category
				if (olderIsInterfaceLibrary)
					throw new ManagedLibraryIncompatibleException(stPath, olderLibrary.DisplayName, Strings.LibraryIsNotAnInterfaceLibraryAnyMore);
			}

			return DoInstallLibrary(stPath, bOverwrite, false);
		}

		/// <summary>
		/// Picks, among libraries with the same title and company, the highest version below and
		/// the lowest version above the given one; an equal version is ignored. For example,
		/// installed 1.0, 1.5 and 2.0 with given 1.6 give older 1.5 and newer 2.0. Either result is
		/// null when no such version exists.
		/// </summary>
		private void GetNeighborVersions(String title, String company, Version version, out IManagedLibrary olderLibrary, out IManagedLibrary newerLibrary)
		{
			olderLibrary = null;
			newerLibrary = null;
			foreach (IManagedLibrary library in GetAllLibraries(title, company))
			{
				if (library.Version < version && (olderLibrary == null || library.Version > olderLibrary.Version))
					olderLibrary = library;
				if (library.Version > version && (newerLibrary == null || library.Version < newerLibrary.Version))
					newerLibrary = library;
			}
		}

		/// <summary>
		/// Loads both libraries temporarily, finishes loading their projects, lets the language
		/// model process queued pre-compile contexts, and asks it to compare the two contexts. The
		/// first Error or FatalError message throws ManagedLibraryIncompatibleException naming the
		/// installed neighbour: the older one when checkAgainstOlderVersion is set, otherwise the
		/// newer one. Without the needed language model interface, or with a null load result or a
		/// missing context, the check is skipped.
		/// </summary>
		private void CheckInterfaceCompatibility(String checkeeLibraryPath, IManagedLibrary olderLibrary, IManagedLibrary newerLibrary, Boolean checkAgainstOlderVersion)
		{
			Debug.Assert(olderLibrary != null);
			Debug.Assert(newerLibrary != null);

			// Check for appropriate environment
			ILanguageModelManager17 languageModelMgr = SystemInstances.LanguageModelMgr as ILanguageModelManager17;
			if (languageModelMgr == null)
				return;

			// Load both libraries temporarily and check the compatibility
			IFileReference libtempfile;
			String olderTemporaryLoad = null;
			String newerTemporaryLoad = null;
			try
			{
				olderTemporaryLoad = Common.LibraryLoader.LoadTemporaryLibrary(olderLibrary, GetFilePath(olderLibrary), out libtempfile);
				newerTemporaryLoad = Common.LibraryLoader.LoadTemporaryLibrary(newerLibrary, GetFilePath(newerLibrary), out libtempfile);

				IProject olderProject = olderTemporaryLoad != null ? FindProjectById(olderTemporaryLoad) : null;
				IProject newerProject = newerTemporaryLoad != null ? FindProjectById(newerTemporaryLoad) : null;

				if (olderProject != null)
				{
					SystemInstances.ObjectMgr.FinishLoadProject(olderProject.Handle);
				}
				if (newerProject != null)
				{
					SystemInstances.ObjectMgr.FinishLoadProject(newerProject.Handle);
				}
				if (languageModelMgr.PendingLibrariesInLoadQueue > 0)
				{
					languageModelMgr.ProcessQueuedLibraryPreCompileContexts(true);
				}

				IPreCompileContext olderInfo = olderTemporaryLoad != null ? GetPreCompileContext(olderTemporaryLoad) : null;
				IPreCompileContext newerInfo = newerTemporaryLoad != null ? GetPreCompileContext(newerTemporaryLoad) : null;

				IMessage[] messages = olderInfo != null && newerInfo != null ? languageModelMgr.CheckInterfaceLibraryCompatibility(olderInfo, newerInfo) : null;

				if (messages != null)
				{
					foreach (IMessage message in messages)
					{
						if (message.Severity == Severity.Error || message.Severity == Severity.FatalError)
						{
							if (checkAgainstOlderVersion)
							{
								throw new ManagedLibraryIncompatibleException(checkeeLibraryPath, olderLibrary.DisplayName, message.Text);
							}
							else
							{
								throw new ManagedLibraryIncompatibleException(checkeeLibraryPath, newerLibrary.DisplayName, message.Text);
							}
						}
					}
				}
			}
			finally
			{
				// Temporary loads are undone in the finally block, so they are also released when
				// an incompatibility throws.
				if (olderTemporaryLoad != null)
				{
					Common.LibraryLoader.UnloadTemporaryLibrary(olderTemporaryLoad);
				}
				if (newerTemporaryLoad != null)
				{
					Common.LibraryLoader.UnloadTemporaryLibrary(newerTemporaryLoad);
				}
			}
		}

		/// <summary>
		/// Ids compare ignoring case; returns null when no open project matches.
		/// </summary>
		private static IProject FindProjectById(String id)
		{
			foreach (IProject project in SystemInstances.Engine.Projects.Projects)
			{
				if (String.Equals(project.Id, id, StringComparison.OrdinalIgnoreCase))
				{
					return project;
				}
			}
			return null;
		}
	
		/// <summary>
		/// The id returned by LoadTemporaryLibrary is matched, ignoring case, against each
		/// context's LibraryPath.
		/// </summary>
		private static IPreCompileContext GetPreCompileContext(String libraryId)
		{
			foreach (IPreCompileContext context in SystemInstances.LanguageModelMgr.LibraryContexts)
			{
				if (String.Equals(context.LibraryPath, libraryId, StringComparison.OrdinalIgnoreCase))
				{
					return context;
				}
			}
			return null;
		}

		/// <summary>
		/// Each .library file is deleted on its own, and every error, including a missing folder,
		/// is swallowed.
		/// </summary>
		private static void DeleteLibrary(String stDirectory)
		{
			try
			{
				Debug.Assert(stDirectory != null);
				foreach (String stFile in Directory.GetFiles(stDirectory, "*.library"))
				{
					try
					{
						File.Delete(stFile);
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Removes both compiled variants with the same per-file error swallowing as DeleteLibrary.
		/// </summary>
		private static void DeleteCompiledLibrary(String stDirectory)
		{
			try
			{
				Debug.Assert(stDirectory != null);
				foreach (String stFile in Directory.GetFiles(stDirectory, "*.compiled-library"))
				{
					try
					{
						File.Delete(stFile);
					}
					catch
					{
					}
				}
				foreach (String stFile in Directory.GetFiles(stDirectory, "*.compiled-library-ge33"))
				{
					try
					{
						File.Delete(stFile);
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Keeps the .library file whose base name equals stName, ignoring case, and deletes the
		/// other .library files, swallowing errors.
		/// </summary>
		private static void DeleteDifferentlyNamedLibrary(String stDirectory, String stName)
		{
			try
			{
				Debug.Assert(stDirectory != null);
				foreach (String stFile in Directory.GetFiles(stDirectory, "*.library"))
				{
					if (!String.Equals(Path.GetFileNameWithoutExtension(stFile), stName, StringComparison.OrdinalIgnoreCase))
					{
						try
						{
							File.Delete(stFile);
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Keeps compiled files of either variant whose base name equals stName and deletes the
		/// others, swallowing errors.
		/// </summary>
		private static void DeleteDifferentlyNamedCompiledLibrary(String stDirectory, String stName)
		{
			try
			{
				Debug.Assert(stDirectory != null);
				foreach (String stFile in Directory.GetFiles(stDirectory, "*.compiled-library"))
				{
					if (!String.Equals(Path.GetFileNameWithoutExtension(stFile), stName, StringComparison.OrdinalIgnoreCase))
					{
						try
						{
							File.Delete(stFile);
						}
						catch
						{
						}
					}
				}
				foreach (String stFile in Directory.GetFiles(stDirectory, "*.compiled-library-ge33"))
				{
					if (!String.Equals(Path.GetFileNameWithoutExtension(stFile), stName, StringComparison.OrdinalIgnoreCase))
					{
						try
						{
							File.Delete(stFile);
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Deletes the library's version folder, then updates the cache, the browser, the cache
		/// file and the events, deferring the last two inside a compound operation as
		/// DoInstallLibrary does. Finally it prunes the title and company folders once no cached
		/// library uses them.
		/// </summary>
		public override void UninstallLibrary(IManagedLibrary library)
		{
			if (library == null)
				throw new ArgumentNullException("library");
			CheckAvailability(true);

			String stLibDir = GetLibFolder(library.Title, library.Version, library.Company);

			// Explicitly omit read-only files
			String[] stFiles = Directory.GetFiles(stLibDir);
			Debug.Assert(stFiles != null);
			// Read-only flags are cleared one by one because a recursive Directory.Delete fails on
			// read-only files; a missing folder has already thrown at GetFiles, before any cache
			// change.
			foreach (String stFile in stFiles)
			{
				try
				{
					File.SetAttributes(stFile, File.GetAttributes(stFile) & ~FileAttributes.ReadOnly);
				}
				catch
				{
				}
			}

			// If this throws, the library stays in the in-memory cache and no event is raised.
			Directory.Delete(stLibDir, true);

			RemoveLibraryFromCache(library);     
			// During a compound operation, call the removed event after the compound operation is completed.
			// In the meantime, add the object to a queue to identify it when the compound operation is completed
			// (necessary because the repository object that the item may have been removed in the context of - for
			// example a LibraryBrowseItem - is a different (virtual) repository; see 
			// RemoveLibraryFromCache(ILibrarySourceInfo info)).
			// In non-compound operations, make the events being called immediately.
			if (IsInCompoundOperation)
			{
				GetLibraryBrowserInternal(null, false, false).RemoveLibrary(library, false);
				_compoundOperationItems.Add(new CompoundOperationItem(false, library));
			}
			else
			{
                WriteCache(Path.Combine(RootFolder, CACHE_FILE), _cachedLibraries, _cachedLibraryCategories);
                _cacheFileTimestamp = DateTime.Now;
				GetLibraryBrowserInternal(null, false, false).RemoveLibrary(library, true);
				OnUninstalled(new ManagedLibraryEventArgs(library, this));
			}

			//Delete the directory if all libraries within the directory are deleted.
			if (!ContainsLibraries(library.Title, library.Company))
			{
				try
				{
					String libTitleFolder = GetLibTitleFolder(library.Title, library.Company);
					DeleteDirectory(libTitleFolder);
				}
				catch
				{
				}
			}
			// Pruning relies on the cache, which RemoveLibraryFromCache has already updated; the
			// title folder is tried first, and failures to delete either folder are ignored.
			if (!ContainsLibraries(library.Company))
			{
				try
				{
					String libCompanyFolder = GetLibCompanyFolder(library.Company);
					DeleteDirectory(libCompanyFolder);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Deletes the whole repository folder with the retrying DeleteDirectory; the in-memory
		/// dictionaries are left as they are.
		/// </summary>
		public override void Destroy()
		{
			CheckAvailability(true);
			DeleteDirectory(RootFolder);
		}

		/// <summary>
		/// Works depth-first: subfolders and files go before the folder itself. Each folder is
		/// tried up to 25 times, clearing read-only first and pausing 200 ms after each failure, so
		/// about five seconds in all, and the last error is rethrown. A missing path returns at
		/// once.
		/// </summary>
		private static void DeleteDirectory(String targetDir)
		{
			if (!Directory.Exists(targetDir))
				return;
			String[] stDirectories = Directory.GetDirectories(targetDir);
			foreach (String stDirectory in stDirectories)
			{
				DeleteDirectory(stDirectory);
			}
			String[] stFiles = Directory.GetFiles(targetDir);
			foreach (String stFile in stFiles)
			{
				DeleteFile(stFile);
			}
			Exception ex = null;
			for (Int32 attempt = 0; attempt < 25; attempt++)
			{
				try
				{
					File.SetAttributes(targetDir, File.GetAttributes(targetDir) & ~FileAttributes.ReadOnly);
					Directory.Delete(targetDir);
					return;
				}
				catch (Exception e)
				{
					Thread.Sleep(200);
					ex = e;
				}
			}
			if (ex != null)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Same scheme for one file: up to 25 attempts 200 ms apart, clearing read-only each time,
		/// then the last error is rethrown.
		/// </summary>
		private static void DeleteFile(String file)
		{
			if (!File.Exists(file))
				return;
			Exception ex = null;
			for (Int32 attempt = 0; attempt < 25; attempt++)
			{
				try
				{
					File.SetAttributes(file, File.GetAttributes(file) & ~FileAttributes.ReadOnly);
					File.Delete(file);
					return;
				}
				catch (Exception e)
				{
					Thread.Sleep(200);
					ex = e;
				}
			}
			if (ex != null)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns the library file in its version folder using the same extension priority as
		/// ReadCache. Returns null when the folder or a matching file is missing or listing fails;
		/// with several matches it takes the first that GetFiles returns.
		/// </summary>
		public override String GetFilePath(IManagedLibrary library)
		{
			if (library == null)
				throw new ArgumentNullException("library");

			CheckAvailability(true);

			String stLibDir = GetLibFolder(library.Title, library.Version, library.Company);
			if (!Directory.Exists(stLibDir))
				return null;

			try
			{
				DirectoryInfo dirInfo = new DirectoryInfo(stLibDir);
				FileInfo[] libFiles = dirInfo.GetFiles("*.compiled-library-ge33");
				if (libFiles == null || libFiles.Length == 0)
				{
					libFiles = dirInfo.GetFiles("*.compiled-library");
				}
				if (libFiles == null || libFiles.Length == 0)
				{
					libFiles = dirInfo.GetFiles("*.library");
				}
				if (libFiles == null || libFiles.Length == 0)
				{
					return null;
				}

				return libFiles[0].FullName;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Rebuilds both dictionaries by walking the company\title\version folders under stRoot,
		/// taking company, title and version from the folder names. In each version folder the
		/// first file of the highest-priority extension is used, checked with
		/// AssertValidInstallation, and its categories are merged by the same equal-or-higher rule
		/// as AddLibraryToCache. An error at any level skips only that folder.
		/// </summary>
		private static void CollectCache(String stRoot, out LDictionary<String, IManagedLibrary> cachedLibraries, out LDictionary<Guid, ILibraryCategory> cachedLibraryCategories)
		{
			cachedLibraries = new LDictionary<String, IManagedLibrary>(DisplayNameComparer.Singleton);
			cachedLibraryCategories = new LDictionary<Guid, ILibraryCategory>();

			try
			{
				String[] companies = Directory.GetDirectories(stRoot);
				foreach (String company in companies)
				{
					try
					{
						String stCompany = Path.GetFileName(company);
						String[] titles = Directory.GetDirectories(company);
						foreach (String title in titles)
						{
							try
							{
								String stTitle = Path.GetFileName(title);
								String[] versions = Directory.GetDirectories(title);
								foreach (String version in versions)
								{
									try
									{
										String stVersion = Path.GetFileName(version);

										// Some sort of format check
										Version version8;
										// Version folders whose name isn't a System.Version are
										// skipped, e.g. "1.2.0" is used while "backup" is ignored.
										if (!Version.TryParse(stVersion, out version8))
											continue;

										String[] potentialFiles = Directory.GetFiles(version, "*.compiled-library-ge33");
										if (potentialFiles.Length > 0)
										{
											// Only path, title, version and company come from the
											// folder layout; all other constructor arguments are
											// null.
											ManagedLibrary library = new ManagedLibrary(potentialFiles[0], stTitle, version8, stCompany, null, null, null, null, null, null);

											// Make sure the file really exists
											library.AssertValidInstallation();

											cachedLibraries[library.DisplayName] = library;
											ILibraryCategory[] categories = library.ProjectInfo.GetValue("LibraryCategories") as ILibraryCategory[];
											if (categories != null)
												foreach (ILibraryCategory category in categories)
												{
													if (cachedLibraryCategories.ContainsKey(category.Id))
													{
														ILibraryCategory currentCategory = cachedLibraryCategories[category.Id];
														Version currentVersion = currentCategory.Version.ToVersion();
														Version categoryVersion = category.Version.ToVersion();
														if (categoryVersion >= currentVersion)
														{
															cachedLibraryCategories[category.Id] = category;
														}
													}
													else
														cachedLibraryCategories[category.Id] = category;
												}
										}
										else
										{
											potentialFiles = Directory.GetFiles(version, "*.compiled-library");
											if (potentialFiles.Length > 0)
											{
												ManagedLibrary library = new ManagedLibrary(potentialFiles[0], stTitle, version8, stCompany, null, null, null, null, null, null);

												// Make sure the file really exists
												library.AssertValidInstallation();

												cachedLibraries[library.DisplayName] = library;
												ILibraryCategory[] categories = library.ProjectInfo.GetValue("LibraryCategories") as ILibraryCategory[];
												if (categories != null)
													foreach (ILibraryCategory category in categories)
													{
														if (cachedLibraryCategories.ContainsKey(category.Id))
														{
															ILibraryCategory currentCategory = cachedLibraryCategories[category.Id];
															Version currentVersion = currentCategory.Version.ToVersion();
															Version categoryVersion = category.Version.ToVersion();
															if (categoryVersion >= currentVersion)
															{
																cachedLibraryCategories[category.Id] = category;
															}
														}
														else
															cachedLibraryCategories[category.Id] = category;
													}
											}
											else
											{
												potentialFiles = Directory.GetFiles(version, "*.library");
												if (potentialFiles.Length > 0)
												{
													ManagedLibrary library = new ManagedLibrary(potentialFiles[0], stTitle, version8, stCompany, null, null, null, null, null, null);

													// Make sure the file really exists
													library.AssertValidInstallation();

													cachedLibraries[library.DisplayName] = library;
													ILibraryCategory[] categories = library.ProjectInfo.GetValue("LibraryCategories") as ILibraryCategory[];
													if (categories != null)
														foreach (ILibraryCategory category in categories)
														{
															if (cachedLibraryCategories.ContainsKey(category.Id))
															{
																ILibraryCategory currentCategory = cachedLibraryCategories[category.Id];
																Version currentVersion = currentCategory.Version.ToVersion();
																Version categoryVersion = category.Version.ToVersion();
																if (categoryVersion >= currentVersion)
																{
																	cachedLibraryCategories[category.Id] = category;
																}
															}
															else
																cachedLibraryCategories[category.Id] = category;
														}
												}
											}
										}
									}
									catch
									{
									}
								}
							}
							catch
							{
							}
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Builds RootFolder\company\title\version: a blank company becomes "(General)", names are
		/// trimmed, and characters from Path.GetInvalidPathChars become '_'. Dots are not among
		/// them, so a title such as "..\.." survives until CheckInsideRootFolder rejects the
		/// resolved path.
		/// </summary>
		private String GetLibFolder(String stTitle, Version version, String stCompany)
		{
			Debug.Assert(stTitle != null);
			if (stCompany == null || stCompany.Trim().Length == 0)
				stCompany = "(General)";
			
			stCompany = stCompany.Trim();
			stTitle   = stTitle.Trim();

			foreach (Char invalidChar in Path.GetInvalidPathChars())
			{
				stTitle   = stTitle  .Replace(invalidChar, '_');
				stCompany = stCompany.Replace(invalidChar, '_');
			}
			String stPath = Path.Combine(RootFolder, stCompany);
			stPath        = Path.Combine(stPath,     stTitle  );
			stPath        = Path.Combine(stPath,     version.ToString());
			try
			{
				// Uri.LocalPath resolves "." and ".." segments of an absolute path; a relative
				// path makes the Uri constructor throw and is kept as it is.
				Uri uri = new Uri(stPath);
				stPath  = uri.LocalPath;
			}
			catch
			{
			}
			return CheckInsideRootFolder(stPath);
		}

		/// <summary>
		/// The root is made absolute and given exactly one trailing separator before the prefix
		/// test, so C:\Repo2 doesn't pass as lying inside C:\Repo. The comparison ignores case, and
		/// an empty RootFolder means the current directory.
		/// </summary>
		private String CheckInsideRootFolder(String stPath)
		{
			String stRoot = Path.GetFullPath(String.IsNullOrEmpty(RootFolder) ? "." : RootFolder)
								.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!Path.GetFullPath(stPath).StartsWith(stRoot, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException(String.Format("The folder '{0}' is not located inside the repository folder.", stPath));
			return stPath;
		}

		/// <summary>
		/// Same normalization and root check as GetLibFolder, one level up, without the version
		/// folder.
		/// </summary>
		private String GetLibTitleFolder(String stTitle, String stCompany)
		{
			Debug.Assert(stTitle != null);
			if (stCompany == null || stCompany.Trim().Length == 0)
				stCompany = "(General)";

			stCompany = stCompany.Trim();
			stTitle = stTitle.Trim();

			foreach (Char invalidChar in Path.GetInvalidPathChars())
			{
				stTitle = stTitle.Replace(invalidChar, '_');
				stCompany = stCompany.Replace(invalidChar, '_');
			}
			String stPath = Path.Combine(RootFolder, stCompany);
			stPath = Path.Combine(stPath, stTitle);
			try
			{
				Uri uri = new Uri(stPath);
				stPath = uri.LocalPath;
			}
			catch
			{
			}
			return CheckInsideRootFolder(stPath);
		}

		/// <summary>
		/// Same normalization and root check for the company level only.
		/// </summary>
		private String GetLibCompanyFolder(String stCompany)
		{
			if (stCompany == null || stCompany.Trim().Length == 0)
				stCompany = "(General)";

			stCompany = stCompany.Trim();

			foreach (Char invalidChar in Path.GetInvalidPathChars())
			{
				stCompany = stCompany.Replace(invalidChar, '_');
			}
			String stPath = Path.Combine(RootFolder, stCompany);

			try
			{
				Uri uri = new Uri(stPath);
				stPath = uri.LocalPath;
			}
			catch
			{
			}
			return CheckInsideRootFolder(stPath);
		}

		/// <summary>
		/// Any reported install or uninstall may change which version is newest, so the memoized
		/// NewestVersion results are dropped.
		/// </summary>
		public override void HandleInstalled(ReliableRepositoryEventArgs e)
		{
			_cachedNewestVersions.Clear();
		}

		public override void HandleUninstalled(ReliableRepositoryEventArgs e)
		{
			_cachedNewestVersions.Clear();
		}

		/// <summary>
		/// Returns a snapshot array of the cached categories; reading them can trigger a reload or
		/// scan.
		/// </summary>
		internal ILibraryCategory[] GetLibraryCategories()
		{
			ILibraryCategory[] categories = new ILibraryCategory[CachedLibraryCategories.Count];
			CachedLibraryCategories.Values.CopyTo(categories, 0);
			return categories;
		}

		internal String LibraryProfilePath
		{
			get { return Path.Combine(RootFolder, PROFILE_FILE); }
		}

		/// <summary>
		/// File.Create truncates an existing profile file or creates a new one; the caller owns and
		/// closes the stream.
		/// </summary>
		public override Stream CreateLibraryProfileStream()
		{
			return File.Create(Path.Combine(RootFolder, PROFILE_FILE));
		}

		public override Stream OpenLibraryProfileStream()
		{
			return File.OpenRead(Path.Combine(RootFolder, PROFILE_FILE));
		}

		internal ILibraryBrowser GetLibraryBrowser(IProgressCallback callback, Boolean newestVersionsOnly, Boolean completeIfNecessary)
		{
			return GetLibraryBrowserInternal(callback, newestVersionsOnly, completeIfNecessary);
		}

		/// <summary>
		/// Created once and reused, so the callback and newestVersionsOnly given on later calls are
		/// ignored. It is rebuilt, as a complete browser, only when completeIfNecessary is set and
		/// the current one has no library list.
		/// </summary>
		private LocalLibraryBrowser GetLibraryBrowserInternal(IProgressCallback callback, Boolean newestVersionsOnly, Boolean completeIfNecessary)
		{
			if (_libraryBrowser == null)
			{
				_libraryBrowser = new LocalLibraryBrowser(this, callback, newestVersionsOnly, completeIfNecessary);
			}
			if (completeIfNecessary && _libraryBrowser.Libraries == null)
			{
				_libraryBrowser = new LocalLibraryBrowser(this, callback, newestVersionsOnly, true);
			}
			return _libraryBrowser;
		}

		/// <summary>
		/// Copies the library file to RootFolder\__QUARANTINE__\&lt;display name&gt; and then
		/// uninstalls it. Any failure ends the method without an error, so when the copy fails the
		/// library stays installed.
		/// </summary>
		public override void MoveLibraryIntoQuarantine(IManagedLibrary library)
		{
			if (library == null)
				throw new ArgumentNullException("library");

			try
			{
				if (!CheckAvailability(false))
					return;

				if (!Directory.Exists(GetLibFolder(library.Title, library.Version, library.Company)))
					return;

				String stSrcFile = GetFilePath(library);
				// The display name becomes a folder name, so it goes through the same root check
				// as other derived paths.
				String stTgtDir  = CheckInsideRootFolder(Path.Combine(RootFolder, "__QUARANTINE__", library.DisplayName));
				String stTgtFile = Path.Combine(stTgtDir, Path.GetFileName(stSrcFile));

				Directory.CreateDirectory(stTgtDir);

				File.Copy(stSrcFile, stTgtFile, true);

				UninstallLibrary(library);
			}
			catch
			{
			}
		}

		#region ISupportsCompoundOperation Members

		/// <summary>
		/// Calls nest; only the matching outermost EndCompoundOperation flushes the queue.
		/// </summary>
		public override void BeginCompoundOperation()
		{
			_compoundOperationDepth++;
		}

		/// <summary>
		/// Extra End calls keep the depth at zero and flush again. At depth zero the queue is
		/// copied and cleared before the cache writes and events, so a handler that installs more
		/// libraries starts with an empty queue. Events fire in the order the operations happened.
		/// </summary>
		public override void EndCompoundOperation()
		{
			_compoundOperationDepth = Math.Max(_compoundOperationDepth - 1, 0);
			if (_compoundOperationDepth == 0)
			{
				CompoundOperationItem[] compoundOperationItems = _compoundOperationItems.ToArray();
				_compoundOperationItems.Clear();
				WriteCache(Path.Combine(RootFolder, CACHE_FILE), _cachedLibraries, _cachedLibraryCategories);
				_cacheFileTimestamp = DateTime.Now;
				GetLibraryBrowserInternal(null, false, false).WriteCache();
				foreach (CompoundOperationItem cmpOpl in compoundOperationItems)
				{
					if (cmpOpl.Installation)
						OnInstalled(new ManagedLibraryEventArgs(cmpOpl.ManagedLibrary, this));
					else
						OnUninstalled(new ManagedLibraryEventArgs(cmpOpl.ManagedLibrary, this));
				}
			}
		}

		public override Boolean IsInCompoundOperation
		{
			get
			{
				return _compoundOperationDepth > 0;
			}
		}

		/// <summary>
		/// When set, installs skip updating the library browser; the uninstall path doesn't read
		/// it.
		/// </summary>
		public override Boolean OmitUpdateLibraryBrowserCache
		{
			get;
			set;
		}

		#endregion

		/// <summary>
		/// One queued operation: Installation is true for an install and false for an uninstall.
		/// EndCompoundOperation replays it as the matching event.
		/// </summary>
		class CompoundOperationItem
		{
			internal Boolean Installation
			{
				get;
				private set;
			}

			internal IManagedLibrary ManagedLibrary
			{
				get;
				private set;
			}

			internal CompoundOperationItem(Boolean installation, IManagedLibrary managedLibrary)
			{
				Installation = installation;
				ManagedLibrary = managedLibrary;
			}
		}
	}
}
