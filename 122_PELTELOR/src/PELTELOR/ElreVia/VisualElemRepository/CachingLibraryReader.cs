using System;
using System.Collections;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Helper class for reading the libraries. This class will take care of the
	/// long-running box display if needed.
	/// </summary>
	internal class CachingLibraryReader
	{
		/// <summary>
		/// _alData holds one LibraryElementsData per library that yielded at least one valid visual
		/// element; libraries without elements are never added.
		/// </summary>
		bool _bDisplayLongRunningBox, _bOnlyRecentLibs;
		IProgressCallback _longRunningCallback;
		ArrayList _alData = new ArrayList();
		RepositoryDialog _reposDialog;

		/// <summary>
		/// Constructs an instance.
		/// </summary>
		/// <param name="bDisplayLongRunningBox">true to activate the long-running dialog while reading the libraries.</param>
		/// <param name="bOnlyRecentLibs">true to read only the most recent libraries of a library family, false to read all versions of a library</param>
		/// <param name="dlg">The repository dialog for awareness of other long running operations.</param>
		/// <param name="libsToRead">The libraries that should be read.</param>
		/// <exception cref="ArgumentNullException"><paramref name="libsToRead"/> is null</exception>
		public CachingLibraryReader(bool bDisplayLongRunningBox, bool bOnlyRecentLibs, RepositoryDialog dlg, IManagedLibrary[] libsToRead)
		{
			// Both arguments are checked before any field is set, so a rejected call reads nothing
			// and opens no progress box.
			if (libsToRead == null)
				throw new ArgumentNullException("libsToRead");
			if (dlg == null)
				throw new ArgumentNullException("dlg");

			_bDisplayLongRunningBox = bDisplayLongRunningBox;
			_reposDialog = dlg;
			_bOnlyRecentLibs = bOnlyRecentLibs;
			// Reading runs inside the constructor. Either CurrentData is complete once
			// construction returns, or the constructor throws (for example
			// CancelledByUserException) and no instance exists.
			ReadLibraries(libsToRead);
		}

		/// <summary>
		/// Constructs an instance. Reads all libraries.
		/// </summary>
		/// <param name="bDislayLongRunningBox">true to activate the long-running dialog while reading the libraries.</param>
		/// <param name="bOnlyRecentLibs">true to read only the most recent libraries of a library family, false to read all versions of a library</param>
		/// <param name="dlg">The repository dialog for awareness of other long running operations.</param>
		public CachingLibraryReader(bool bDislayLongRunningBox, bool bOnlyRecentLibs, RepositoryDialog dlg)
			:this(bDislayLongRunningBox, bOnlyRecentLibs, dlg, Common.ManagedLibraryManager.GetAllLibraries(true))
		{
		}

		/// <summary>
		/// Gets the data currently read.
		/// </summary>
		/// <value>An array of LibraryElementsData.</value>
		public LibraryElementsData[] CurrentData
		{
			get
			{
				// Returns a copy, so callers cannot change the cached list.
				LibraryElementsData[] result = new LibraryElementsData[_alData.Count];
				_alData.CopyTo(result);
				return result;
			}
		}

		/// <summary>
		/// Does the actual job.
		/// </summary>
		/// <param name="libsToRead">The libraries that should be read.</param>
		void ReadLibraries(IManagedLibrary[] libsToRead)
		{
			// the following loading and closing of libraries is needed to avoid ordering
			// problems with the resulted library names. If we looked only at loaded libraries
			// it would depend on other objects in the project whether certain libraries were loaded
			// and whether certain libraries were opened before certain other libraries.
			// We define here that libraries are not closed again.
			LoadingStuffHelper helper = new LoadingStuffHelper();
			try
			{
				// This flag is only switched on while reading, and the finally block switches it
				// off again. Later resolution is therefore unaffected even after a cancel or a
				// failed read.
				VisuLibraryResolver.UseDefaultLibraryResolution = true;

				// later on, the data should only be read for these libraries.
				IManagedLibrary[] baseLibs = 
					LibraryCollector.CollectVisualElementLibraries(libsToRead, _bOnlyRecentLibs);

				// these are dependant libraries that do not have the visu elements attributes
				// themself, but are loaded normally as the recent versions of dependant libraries.
				// We do not want to read the visual element libraries from them.
				IManagedLibrary[] dependantLibs = 
					LibraryCollector.CollectDependantLibraries(baseLibs);

				// The callback is only created when the box is requested. Every later use checks
				// it for null, so without the box there is no progress report and no abort check.
				if (_bDisplayLongRunningBox)
				{
					_longRunningCallback =
						_reposDialog.StartLengthyOperation();
					// There are two tasks in a fixed order: first loading the dependant libraries,
					// then reading the base libraries. Each TaskProgress call advances one unit.
					_longRunningCallback.NextTask(Strings.LoadingLibs_Title, dependantLibs.Length, Strings.LoadingLibs_Unit);
				}
			
				// All dependant libraries are loaded before any base library is read. This keeps
				// the resulting library names independent of what the project had loaded before.
				foreach (IManagedLibrary lib in dependantLibs)
				{
					if (_longRunningCallback != null)
						_longRunningCallback.TaskProgress(lib.DisplayName);
					// Abort is checked after progress is reported and before the next library is
					// touched. A cancel therefore stops between libraries, and the finally block
					// still restores state.
					if (_longRunningCallback != null && _longRunningCallback.Aborting)
						throw new CancelledByUserException();
					helper.AssureLibraryLoaded(lib, true);
				}

				if (_longRunningCallback != null)
					_longRunningCallback.NextTask(Strings.ReadingLibs_Title, baseLibs.Length, Strings.LoadingLibs_Unit);

				foreach (IManagedLibrary lib in baseLibs)
				{
					if (_longRunningCallback != null)
						_longRunningCallback.TaskProgress(lib.DisplayName);
				
					if (_longRunningCallback != null && _longRunningCallback.Aborting)
						throw new CancelledByUserException();

					ReadLibrary(lib);
				}
			}
			finally
			{
				// Runs on success, cancel and error alike: it resets the resolver flag, undoes the
				// helper's work and closes the box.
				VisuLibraryResolver.UseDefaultLibraryResolution = false;
				helper.UndoAll();
				// Only finishes a box that this reader started.
				if (_bDisplayLongRunningBox && _longRunningCallback != null)
					_longRunningCallback.Finish();
			}
		}

		/// <summary>
		/// Reads the data for one library.
		/// </summary>
		/// <param name="lib">The library for which the data shall be read.</param>
		/// <exception cref="ArgumentNullException"><paramref name="lib"/> is null.</exception>
		/// <remarks>This method assumes that the library has been loaded by the caller.</remarks>
		void ReadLibrary(IManagedLibrary lib)
		{
			int handle;
			if (lib == null)
				throw new ArgumentNullException("lib");
			// the library should be loaded
			Debug.Assert(Utilities.ProjectHandleIfOpened(lib.DisplayName, out handle));

			LibraryElementsData data = new LibraryElementsData(lib);
			// Libraries without valid elements are dropped, so CurrentData may be empty but never
			// holds an entry with no elements.
			if (data.FoundElements.Length > 0)
				_alData.Add(data);
		}
	}
}
