/*
 * Wraps a managed library repository so scripts can read its name, root folder and editable flag,
 * and Unwrap hands the original back to LibManager. Equality and hashing use the wrapped
 * repository's own Equals and GetHashCode, so two wrappers are equal exactly when their
 * repositories are.
 */
using System;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
	class LibRepository : ILibRepository, IEquatable<ILibRepository>
	{
		readonly IManagedLibraryRepository _repo;

		internal LibRepository(IManagedLibraryRepository repo)
		{
			_repo = repo;
		}

		internal static LibRepository Wrap(IManagedLibraryRepository repo)
		{
			return new LibRepository(repo);
		}

		internal static IManagedLibraryRepository Unwrap(ILibRepository repo)
		{
			if (repo == null)
				throw new ArgumentNullException("repo");

			// Only this class holds a repository, so any other ILibRepository implementation
			// throws ArgumentException.
			var managedRepo = repo as LibRepository;
			if (managedRepo == null)
				throw new ArgumentException(string.Format(Resources.Invalid_Implementation, repo.GetType(), typeof(ILibRepository)));

			return managedRepo._repo;
		}


		public bool editable
		{
			get { return _repo.Editable; }
		}

		public string name
		{
			get { return _repo.Name; }
		}

		public string root_folder
		{
			get { return _repo.RootFolder; }
		}

		public bool Equals(ILibRepository other)
		{
			// Null or any other implementation compares unequal instead of throwing.
			var repo = other as LibRepository;
			if (repo == null)
				return false;

			return _repo.Equals(repo._repo);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ILibRepository);
		}

		public override int GetHashCode()
		{
			return _repo.GetHashCode();
		}

		public override string ToString()
		{
			return String.Format("LibRepository({0}, {1})", name, root_folder);
		}
	}
}
