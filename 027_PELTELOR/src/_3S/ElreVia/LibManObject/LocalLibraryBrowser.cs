/*
 * Builds and maintains the library browser view of a file-based repository. Each library's nodes
 * are cached in a browsercache file in the library file's folder. The constructor reads these and,
 * when asked to complete, generates missing or unreadable ones while reporting progress. If any
 * library cannot be obtained, or the user aborts, the library array stays null. AddLibrary and
 * RemoveLibrary edit the array by display name, and an aggregate cache at the repository root is
 * rewritten only if that file already exists.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.External;

namespace PELTELOR.ElreVia.LibManObject
{
	class LocalLibraryBrowser: ILibraryBrowser
	{
		AbstractFileBasedManagedLibraryRepository _repository;
		/// <summary>
		/// Null when construction stopped early.
		/// </summary>
		LibraryBrowserLibrary[] _libraries;

		internal LocalLibraryBrowser(AbstractFileBasedManagedLibraryRepository repository, IProgressCallback callback, bool newestVersionsOnly, bool completeIfNecessary)
		{
			if (repository == null)
				throw new ArgumentNullException("repository");

			_repository = repository;

			// Holds the browser libraries. Can be null if a library could not be loaded.
			LList<LibraryBrowserLibrary> libList = new LList<LibraryBrowserLibrary>();

			// Indicates whether at least one browser cache file could not be found.
			bool bMustUpdate = false;

			// True if newestVersionsOnly is true and at least two libraries exist with identical name, company
			// but different version numbers.
			bool bNameCompanyVersionConflict = false;

			// Get all logical libraries in this repository
			IManagedLibrary[] manlibs = repository.GetAllLibraries();

			// Keeps one library per title and company, the one with the highest version. For
			// example, two libraries keyed "Util (X)" with versions 1.0 and 2.0 leave only 2.0;
			// the count drops from two to one, which sets the conflict flag.
			if (newestVersionsOnly)
			{
				// Find newest versions
				LDictionary<string,IManagedLibrary> newestVersions = new LDictionary<string,IManagedLibrary>();
				foreach (IManagedLibrary manlib in manlibs)
				{
					string stKey = string.Format("{0} ({1})", manlib.Title, manlib.Company);
					IManagedLibrary manlibTmp;
					newestVersions.TryGetValue(stKey, out manlibTmp);
					if (manlibTmp == null || (Version)manlibTmp.Version < (Version)manlib.Version)
						newestVersions[stKey] = manlib;
				}
				if (manlibs.Length != newestVersions.Count)
					bNameCompanyVersionConflict = true;
				manlibs = new IManagedLibrary[newestVersions.Count];
				newestVersions.Values.CopyTo(manlibs, 0);
			}

			// Progress is reported only when missing caches may be generated, one step per
			// library.
			if (completeIfNecessary && callback != null)
				callback.NextTask(Strings.GeneratingSearchIndex_Text, manlibs.Length, Strings.GeneratingSearchIndex_Unit);
			foreach (IManagedLibrary manlib in manlibs)
			{
				if (completeIfNecessary && callback != null)
				{
					callback.TaskProgress(manlib.DisplayName);
					if (callback.Aborting)
					{
						// Must invalidate partially constructed array
						libList = null;
						break;
					}
				}

				LibraryBrowserLibrary library = GetLibrary(manlib);
				if (library == null)
				{
					// Without completeIfNecessary a missing or unreadable cache ends the loop and
					// leaves _libraries null.
					if (completeIfNecessary)
					{
						library = CreateLibrary(manlib);
						bMustUpdate = true;
					}
				}
				if (library == null)
				{
					// Must invalidate partially constructed array
					libList = null;
					break;
				}
				libList.Add(library);
			}

			if (libList != null)
				_libraries = libList.ToArray();

			// The root cache is written only when at least one per-library cache was generated and
			// no libraries were dropped as older versions; WriteLegacyCache further requires the
			// file to exist.
			if (bMustUpdate && !bNameCompanyVersionConflict)
			{
				string stFile = Path.Combine(_repository.RootFolder, CACHE_FILE);
				LocalLibraryBrowser.WriteLegacyCache(stFile, _libraries);
			}
		}

		LibraryBrowserLibrary GetLibrary(IManagedLibrary manlib)
		{
			// A library with no file path cannot have a cache, so it counts as missing.
			string _stFile = _repository.GetFilePath(manlib);
			if (_stFile == null)
				return null;
			string _stFileCache = Path.Combine(Path.GetDirectoryName(_stFile), CACHE_FILE);

			LibraryBrowserLibrary library;
			if (File.Exists(_stFileCache))
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load(_stFileCache);
					XmlElement element = doc.DocumentElement;
					// Any read or parse failure yields null, so the caller regenerates the cache
					// when allowed.
					library = new LibraryBrowserLibrary(element);
				}
				catch
				{
					// plugin const changed, native type representation etc.
					library = null;
				}
			}
			else
			{
				// Cache file missing
				return null;
			}
			return library;
		}

		LibraryBrowserLibrary CreateLibrary(IManagedLibrary manlib)
		{
			string _stFile = _repository.GetFilePath(manlib);
			if (_stFile == null)
				return null;
			string _stFileCache = Path.Combine(Path.GetDirectoryName(_stFile), CACHE_FILE);

			// Create cache file on demand
			LibraryBrowserLibrary library = new LibraryBrowserLibrary(manlib, _stFile);
			// Creates or overwrites the per-library cache file.
			XmlTextWriter writer = new XmlTextWriter(_stFileCache, Encoding.UTF8);
			try
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				library.Save(writer);
				writer.WriteEndDocument();
			}
			catch
			{
				// Close ends the open elements, so a half-written cache would be read as a whole one.
				writer.Close();
				File.Delete(_stFileCache);
				throw;
			}
			finally
			{
				writer.Close();
			}

			return library;
		}

		private const string CACHE_FILE = "browsercache";
		public ILibraryBrowserLibrary[] Libraries
		{
			get
			{
				return _libraries;
			}
		}

		/// <summary>
		/// With no array, only the per-library cache is written, and the method returns without
		/// touching the root cache. Otherwise the first entry whose Name equals the display name
		/// (case-sensitive) is replaced, or a new entry is appended.
		/// </summary>
		internal void AddLibrary(IManagedLibrary library, string stPath, bool writeImmediately)
		{
			if (library == null)
				throw new ArgumentNullException("library");

			if (_libraries == null)
			{
				CreateLibrary(library);
				return;
			}

			bool bExists = false;
			for (int i = 0; i < _libraries.Length; i++)
			{
				if (_libraries[i].Name == library.DisplayName)
				{
					_libraries[i] = CreateLibrary(library);
					bExists = true;
					break;
				}
			}

			if (!bExists)
			{
				Array.Resize<LibraryBrowserLibrary>(ref _libraries, _libraries.Length + 1);
				_libraries[_libraries.Length - 1] = CreateLibrary(library);
			}

			if (writeImmediately)
			{
				string stFile = Path.Combine(_repository.RootFolder, CACHE_FILE);
				LocalLibraryBrowser.WriteLegacyCache(stFile, _libraries);
			}
		}

		internal void RemoveLibrary(IManagedLibrary library, bool writeImmediately)
		{
			if (library == null)
				throw new ArgumentNullException("library");
			if (_libraries == null)
				return;

			// Removes the first entry with a matching name by shifting later entries down one slot
			// and shrinking the array. With no match the array is unchanged, but the root cache is
			// still rewritten if requested.
			int i = -1;
			for (int n = 0; n < _libraries.Length; n++)
			{
				if (_libraries[n].Name == library.DisplayName)
				{
					i = n;
					break;
				}
			}
			if (i >= 0)
			{
				for (int n = i + 1; n < _libraries.Length; n++)
				{
					_libraries[n - 1] = _libraries[n];
				}
				Array.Resize<LibraryBrowserLibrary>(ref _libraries, _libraries.Length - 1);
			}

			if (writeImmediately)
			{
				string stFile = Path.Combine(_repository.RootFolder, CACHE_FILE);
				LocalLibraryBrowser.WriteLegacyCache(stFile, _libraries);
			}
		}

		internal void WriteCache()
		{
			string stFile = Path.Combine(_repository.RootFolder, CACHE_FILE);
			LocalLibraryBrowser.WriteLegacyCache(stFile, _libraries);
		}

		/// <summary>
		/// Rewrites an existing aggregate cache as a LibraryBrowser element holding each library's
		/// Library element; it never creates the file, and a null array skips the write.
		/// </summary>
		static void WriteLegacyCache(string stFile, ILibraryBrowserLibrary[] libraries)
		{
			if (libraries == null)
				return;
			// only if browsercache file exists
			if (!System.IO.File.Exists(stFile))
				return;
	
			System.Diagnostics.Debug.Assert(stFile != null);
			System.Diagnostics.Debug.Assert(libraries != null);

			XmlTextWriter writer = new XmlTextWriter(stFile, System.Text.Encoding.UTF8);
			try
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartElement("LibraryBrowser");
				foreach (ILibraryBrowserLibrary library in libraries)
				{
					// Every entry must be a LibraryBrowserLibrary, since Save is defined only
					// there.
					LibraryBrowserLibrary lib = (LibraryBrowserLibrary)library;
					lib.Save(writer);
				}
				writer.WriteEndElement();
			}
			finally
			{
				writer.Close();
			}
		}


	}
}
