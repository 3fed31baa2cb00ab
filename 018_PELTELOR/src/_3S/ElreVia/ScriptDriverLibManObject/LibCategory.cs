/*
 * Wraps a library category from the library manager so scripts see it as an ILibCategory, and
 * Unwrap turns a script-supplied wrapper back into the underlying category. Properties read
 * straight through to the wrapped object, turn null names into empty strings and build a new
 * parent wrapper on each read. Equality and hash code depend only on the category id, while
 * ordering compares default name, then version, then id.
 */
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using System;
using System.Globalization;

namespace PELTELOR.ElreVia.ScriptDriverLibManObject
{
	class LibCategory : ILibCategory,
		IEquatable<ILibCategory>, IComparable<ILibCategory>
	{
		readonly ILibraryCategory _category;

		internal LibCategory(ILibraryCategory category)
		{
			_category = category;
		}
		/// <summary>
		/// Looks the category up by id in the library manager and wraps whatever that lookup
		/// returns.
		/// </summary>
		internal LibCategory(Guid guid)
			: this(Common.LibraryManager2.GetLibraryCategory(guid))
		{
				
		}

		internal static LibCategory Wrap(ILibraryCategory category)
		{
			return new LibCategory(category);
		}
		internal static LibCategory Wrap(Guid guid)
		{
			return new LibCategory(guid);
		}

		internal static ILibraryCategory Unwrap(ILibCategory category)
		{
			if (category == null)
				throw new ArgumentNullException("category");

			// Only this class holds a category, so any other ILibCategory implementation is
			// rejected with ArgumentException.
			var wrap = category as LibCategory;
			if (wrap == null)
				throw new ArgumentException(string.Format(Resources.Invalid_Implementation, category.GetType(), typeof(ILibraryCategory)));

			return wrap._category;
		}

		public Guid guid
		{
			get {return _category.Id; }
		}
		public ILibCategory parent
		{
			get
			{
				// An empty parent id marks a top-level category, so null is returned without a
				// lookup.
				if (_category.ParentCategoryId == Guid.Empty)
					return null;

				return new LibCategory(_category.ParentCategoryId);
			}
		}
		public string default_name
		{
			get { return _category.DefaultName ?? string.Empty; }
		}

		public string name
		{
			// name and localized_name differ only in the flag passed to GetLocalizedName for the
			// current UI culture: name passes true.
			get { return _category.GetLocalizedName(CultureInfo.CurrentUICulture, true) ?? string.Empty; }
		}

		public string localized_name
		{
			get { return _category.GetLocalizedName(CultureInfo.CurrentUICulture, false) ?? string.Empty; }
		}

		public Version version
		{
			get { return _category.Version.ToVersion(); }
		}


		public int CompareTo(ILibCategory other)
		{
			if (other == null)
				return 1;

			// Example: two categories both named "A" with versions 1.0 and 2.0 are ordered by
			// version, so 1.0 sorts first; only equal names and versions fall back to the guid.
			var res = default_name.CompareTo(other.default_name);
			if (res == 0) {
				res = version.CompareTo(other.version);
				if (res == 0)
					res = guid.CompareTo(other.guid);
			}
			return res;
		}

		public bool Equals(ILibCategory other)
		{
			if (other == null)
				return false;

			if (object.ReferenceEquals(this, other))
				return true;

			// Two separate wrappers with the same id are equal, which matches GetHashCode using
			// that id.
			return guid.Equals(other.guid);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ILibCategory);
		}

		public override int GetHashCode()
		{
			return _category.Id.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("LibCategory({0},{1})", default_name, version);
		}

	}
}
