/*
 * Builds one flat array at construction by walking the manager's repositories in order and
 * concatenating the libraries of each file-based repository's browser. Libraries then returns that
 * same snapshot, so later changes to the repositories are not reflected.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManObject
{
	/// <summary>
	/// The library browser over all repositories: the libraries of each file-based repository's
	/// browser, in the order of the repositories.
	/// </summary>
	class GlobalLibraryBrowser : ILibraryBrowser
	{
		readonly ILibraryBrowserLibrary[] _libraries;

		internal GlobalLibraryBrowser(UnderlyingManagedLibraryManager manager, IProgressCallback callback, bool newestVersionsOnly)
		{
			List<ILibraryBrowserLibrary> libraries = new List<ILibraryBrowserLibrary>();
			foreach (IManagedLibraryRepository repository in manager.GetAllRepositories())
			{
				// Repositories that are not file based contribute nothing.
				AbstractFileBasedManagedLibraryRepository fileBased = repository as AbstractFileBasedManagedLibraryRepository;
				if (fileBased == null)
					continue;
				ILibraryBrowser browser = fileBased.GetLibraryBrowser(callback, newestVersionsOnly, true);
				// A null browser or a null library list is skipped, so the resulting array is
				// never null, only possibly empty.
				if (browser != null && browser.Libraries != null)
					libraries.AddRange(browser.Libraries);
			}
			_libraries = libraries.ToArray();
		}

		public ILibraryBrowserLibrary[] Libraries
		{
			get { return _libraries; }
		}
	}
}
