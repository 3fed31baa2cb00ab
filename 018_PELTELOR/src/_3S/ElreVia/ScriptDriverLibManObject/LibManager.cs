/*
 * Exposes the library manager to scripts by translating between script-side wrappers and manager
 * objects. Methods that take repositories or libraries unwrap them with the Unwrap helpers, which
 * throw for null or foreign implementations before the manager is called. They then call
 * Common.LibraryManager or LibraryManager2 and wrap the results in LibRepository, LibCategory or
 * ManagedLib. Collections come back as Python tuples built by the executor's script engine. The
 * executor also receives the warnings raised when libraries fail to reinstall during
 * update_repository.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using System.IO;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
	sealed class LibManager : ILibManager
	{
		readonly IScriptExecutor _executor;

		internal LibManager(IScriptExecutor executor)
		{
			_executor = executor;
		}

		public IList<object> repositories
		{
			get
			{
				IManagedLibraryRepository[] res;

				res = Common.LibraryManager.GetAllRepositories();

				// Each read asks the manager again and wraps every repository in a new
				// LibRepository, keeping the order the manager returns.
				var wrapped = Array.ConvertAll(res, LibRepository.Wrap);
				return _executor.Engine.CreatePythonTuple(wrapped);
			}
		}

		public ILibRepository insert_repository(string rootfolder, string name, int index)
		{
			// Checks run in this order: non-blank name, absolute path, existing directory, then no
			// existing repository with the same folder or name, compared ignoring case. Any
			// failure throws before anything is inserted.
			if (name == null || name.Trim().Length == 0)
				throw new ArgumentNullException("name");
			
			if (!Path.IsPathRooted(rootfolder))
				throw new ArgumentException(string.Format(Resources.PathIsNotAbsolute, rootfolder));

			if (!Directory.Exists(rootfolder))
				throw new ArgumentException(string.Format(Resources.PathIsNoDirectory, rootfolder));

			foreach (var repo in Common.LibraryManager.GetAllRepositories()) {
				if (rootfolder.Equals(repo.RootFolder, StringComparison.InvariantCultureIgnoreCase))
					throw new ArgumentException(string.Format(Resources.RepositoryLocationAlreadyExists, repo.RootFolder));

				if (name.Equals(repo.Name, StringComparison.InvariantCultureIgnoreCase))
					throw new ArgumentException(string.Format(Resources.RepositoryNameAlreadyExists, repo.Name));
			}

			// Index -1 means append: with three repositories, index becomes 3. Any other value
			// passes unchanged to InsertRepository.
			if (index == -1)
				index = Common.LibraryManager.RepositoryCount;

			var res = Common.LibraryManager.InsertRepository(index, rootfolder, name);
			return new LibRepository(res);
		}

		public void move_repository(ILibRepository repository, int iNewIndex)
		{
			// Unwrap throws for null or a foreign ILibRepository implementation before the manager
			// is touched.
			var repo = LibRepository.Unwrap(repository);			
			Common.LibraryManager.MoveRepository(repo, iNewIndex);
		}

		public void remove_repository(ILibRepository repository, bool bDeleteOnDisk)
		{
			var repo = LibRepository.Unwrap(repository);
			Common.LibraryManager.RemoveRepository(repo, bDeleteOnDisk);
		}

		public void update_repository(ILibRepository repository, string newName, string newLocation, bool copyLibraries)
		{
			if (repository == null)
				throw new ArgumentNullException("repository");

			var repo = LibRepository.Unwrap(repository);

			if (String.IsNullOrEmpty(newName) && String.IsNullOrEmpty(newLocation))
				throw new ArgumentException(Resources.NameOrLocationMustBeGiven);

			string[] installedLibPaths = null;
			// File paths of the libraries now in the repository are captured before the name or
			// location changes, so they can be reinstalled afterwards. This happens only when
			// copyLibraries is set and the repository holds at least one library.
			if (copyLibraries) {
				var installedLibs = Common.LibraryManager.GetAllLibraries(repo);
				if (installedLibs != null && installedLibs.Length > 0) {
					installedLibPaths = new string[installedLibs.Length];
					for (int i = 0; i < installedLibs.Length; i++)
						installedLibPaths[i] = Common.LibraryManager.GetFilePath(installedLibs[i]);
				}
			}

			// The name is set before the location check, so a failed consistency check throws with
			// the new name already applied.
			if (!String.IsNullOrEmpty(newName))
				repo.Name = newName;
			if (!string.IsNullOrEmpty(newLocation)) {
				string[] errors;
				// On failure the message lists the reported errors one per line, or uses a generic
				// message when no errors come back.
				if (!Common.LibraryManager.CheckConsistency(newLocation, out errors)) {
					if (errors != null)
						throw new InvalidOperationException(String.Format(Resources.NewLocationConsistencyCheckFailedWithDetails, String.Join(Environment.NewLine, errors)));
					else
						throw new InvalidOperationException(Resources.NewLocationConsistencyCheckFailed);
				}
				// The root folder changes only after the new location passes the consistency
				// check.
				repo.RootFolder = newLocation;
			}

			if (installedLibPaths != null) {
				foreach (var installedLibPath in installedLibPaths) {
					// Each reinstall is tried on its own with overwrite false. A failure only adds
					// a warning to the script messages, and the loop goes on with the next path.
					try {
						Common.LibraryManager.InstallLibrary(repo, installedLibPath, false);
					} catch (Exception e) {
						_executor.AddScriptMessage(Core.Messages.Severity.Warning, String.Format(Resources.ExceptionInstallingLibrary, e.Message));
					}
				}
			}
		}

		public string get_file_path(IManagedLib library)
		{
			var lib = ManagedLib.Unwrap(library);

			return Common.LibraryManager.GetFilePath(lib);
		}

		public IList<object> categories
		{
			get
			{
				// categories passes false and top_level_categories passes true to the same call. A
				// null or empty result becomes an empty tuple.
				var res = Common.LibraryManager2.GetAllLibraryCategories(false);

				if (res == null || res.Length == 0)
					return _executor.Engine.CreatePythonTuple();

				var wrapped = Array.ConvertAll(res, LibCategory.Wrap);
				var tuple = _executor.Engine.CreatePythonTuple(wrapped);

				return tuple;
			}
		}

		public IList<object> top_level_categories
		{
			get
			{
				var res = Common.LibraryManager2.GetAllLibraryCategories(true);

				if (res == null || res.Length == 0)
					return _executor.Engine.CreatePythonTuple();

				var wrapped = Array.ConvertAll(res, LibCategory.Wrap);
				var tuple = _executor.Engine.CreatePythonTuple(wrapped);

				return tuple;
			}
		}

		public ILibCategory get_category(Guid guid)
		{
			var res = Common.LibraryManager2.GetLibraryCategory(guid);

			return new LibCategory(res);
		}

		public IManagedLib install_library(string filepath, ILibRepository repository, bool overwrite)
		{
			var repo = LibRepository.Unwrap(repository);
			// The overwrite flag is passed unchanged to the manager, and the installed library is
			// wrapped for the script.
			var installedLib = Common.LibraryManager.InstallLibrary(repo, filepath, overwrite);

			return new ManagedLib(installedLib);
		}

		public void uninstall_library(ILibRepository repository, IManagedLib library)
		{
			var repo = LibRepository.Unwrap(repository);
			var lib = ManagedLib.Unwrap(library);

			Common.LibraryManager.UninstallLibrary(repo, lib);
		}

		public IManagedLib get_library(string name, ILibRepository repository)
		{
			var repo = LibRepository.Unwrap(repository);
			var lib = Common.LibraryManager.GetLibrary(repo, name);

			return new ManagedLib(lib);
		}

		public IList<object> get_all_libraries(ILibRepository repository)
		{
			var repo = LibRepository.Unwrap(repository);
			// No empty check is made here: an empty array yields an empty tuple.
			var libs = Common.LibraryManager.GetAllLibraries(repo);

			var wrapped = Array.ConvertAll(libs, ManagedLib.Wrap);
			var tuple = _executor.Engine.CreatePythonTuple(wrapped);

			return tuple;
		}

		public IList<object> get_all_libraries(bool excludeShadowedLibs)
		{
			// excludeShadowedLibs is passed unchanged to the manager's overload that covers all
			// repositories.
			var libs = Common.LibraryManager.GetAllLibraries(excludeShadowedLibs);

			var wrapped = Array.ConvertAll(libs, ManagedLib.Wrap);
			var tuple = _executor.Engine.CreatePythonTuple(wrapped);

			return tuple;
		}

		public IList<object> find_library(string displayName)
		{
			IManagedLibraryRepository repo;
			// FindLibrary returns the library and, through the out parameter, its repository. Both
			// are wrapped into a two-item tuple ordered library, repository.
			var lib = Common.LibraryManager.FindLibrary(displayName, out repo);

			return _executor.Engine.CreatePythonTuple(new ManagedLib(lib), new LibRepository(repo));
		}
	}
}
