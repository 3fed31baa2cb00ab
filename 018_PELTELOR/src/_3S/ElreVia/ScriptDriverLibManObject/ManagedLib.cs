/*
 * Wraps a managed library so scripts can read its metadata, with each property reading straight
 * through to the wrapped object. Unwrap hands the original back to LibManager and throws for null
 * or other implementations. Equality and hashing use the wrapped library's own methods, and
 * ToString returns the display name.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
	sealed class ManagedLib : IManagedLib, IEquatable<IManagedLib>
	{
		readonly IManagedLibrary _library;

		internal ManagedLib(IManagedLibrary library)
		{
			_library = library;
		}

		internal static ManagedLib Wrap(IManagedLibrary library)
		{
			return new ManagedLib(library);
		}

		internal static IManagedLibrary Unwrap(IManagedLib library)
		{
			if (library == null)
				throw new ArgumentNullException("library");

			var managedLib = library as ManagedLib;
			if (managedLib == null)
				throw new ArgumentException(string.Format(Resources.Invalid_Implementation, library.GetType(), typeof(IManagedLibrary)));

			return managedLib._library;
		}

		public string displayname
		{
			get { return _library.DisplayName; }
		}

		public string company
		{
			get { return _library.Company; }
		}

		public string title
		{
			get { return _library.Title; }
		}

		public Version version
		{
			get { return _library.Version; }
		}

		public string default_namespace
		{
			get { return _library.DefaultNamespace; }
		}

		public IList<object> dependencies
		{
			get { return _library.Dependencies; }
		}


		public IList<object> categories
		{
			get {
				// Category ids exist only on IManagedLibrary2. A library without that interface
				// makes this property throw InvalidOperationException instead of returning an
				// empty tuple.
				var lib = _library as IManagedLibrary2;
				if (lib == null)
					throw new InvalidOperationException(Resources.IManagedLibrary2_needed);

				var cats = lib.CategoryIds;
				// A null id array gives an empty tuple. Otherwise each id goes through
				// LibCategory.Wrap(Guid), which looks the category up once per id on every read.
				// The tuple is built with Common.ScriptEngine rather than an executor.
				if (cats == null)
					return Common.ScriptEngine.CreatePythonTuple();

				var wrapped = Array.ConvertAll(cats, LibCategory.Wrap);
				return Common.ScriptEngine.CreatePythonTuple(wrapped);
			}
		}


		public bool Equals(IManagedLib other)
		{
			// Null or a foreign IManagedLib implementation compares unequal instead of throwing.
			var lib = other as ManagedLib;

			if (lib == null)
				return false;

			return _library.Equals(lib._library);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as IManagedLib);
		}

		public override int GetHashCode()
		{
			return _library.GetHashCode();
		}

		public override string ToString()
		{
			return displayname;
		}
	}
}
