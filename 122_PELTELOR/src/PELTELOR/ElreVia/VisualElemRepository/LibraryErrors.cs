namespace PELTELOR.ElreVia.VisualElemRepository {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	/// <summary>
	///	Collects the errors that occurred while collecting dependent libraries.
	/// </summary>
	internal class LibraryErrors {

		//---------------------------------------------------------//
		// Public Functions

		/// <summary>
		///	Adds a library that is not installed.
		/// </summary>
		/// <param name="stLibName">
		///	Name of the missing library.
		/// </param>
		public void AddMissingLibrary(string stLibName)
		{
			Debug.Assert(stLibName != null, "stLibName != null");
			// Duplicates are dropped, since several libraries can depend on the same missing
			// library.
			if (!this._lstMissingLibs.Contains(stLibName))
			{
				this._lstMissingLibs.Add(stLibName);
			}
		}

		/// <summary>
		///	Adds a library placeholder that could not be resolved.
		/// </summary>
		/// <param name="stLibPlaceholder">
		///	Dependency string of the unresolved placeholder.
		/// </param>
		public void AddUnresolvedLibrary(string stLibPlaceholder)
		{
			Debug.Assert(stLibPlaceholder != null, "stLibPlaceholder != null");
			// Keeps the text before the first '#'. For example, "#Name#guid" and "#Name" both
			// record "Name". An empty string or one made only of '#' yields no parts, and [0]
			// throws.
			string stPlaceholderName = stLibPlaceholder.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries)[0];
			if (!this._lstUnresolvedPlaceholders.Contains(stPlaceholderName))
			{
				this._lstUnresolvedPlaceholders.Add(stPlaceholderName);
			}
		}

		/// <summary>
		///	Throws an exception if any error was collected.
		/// </summary>
		internal void ThrowIfError()
		{
			// Missing libraries take precedence over unresolved placeholders. Several names become
			// a bullet list, while a single name is passed on its own.
			if (this._lstMissingLibs.Count > 1)
			{
				string stBullet = "  • ";
				throw new LibrariesNotInstalledException(stBullet + string.Join(Environment.NewLine + stBullet, this._lstMissingLibs.ToArray()));
			}
			if (this._lstMissingLibs.Count > 0)
			{
				throw new LibraryNotInstalledException(this._lstMissingLibs[0]);
			}
			if (this._lstUnresolvedPlaceholders.Count > 1)
			{
				string stBullet = "  • ";
				throw new LibraryPlaceholdersNotResolvedException(stBullet + string.Join(Environment.NewLine + stBullet, this._lstUnresolvedPlaceholders.ToArray()));
			}
			if (this._lstUnresolvedPlaceholders.Count > 0)
			{
				throw new LibraryPlaceholdersNotResolvedException(this._lstUnresolvedPlaceholders[0]);
			}
		}

		//---------------------------------------------------------//
		// Private Variables

		private List<string> _lstMissingLibs = new List<string>();
		private List<string> _lstUnresolvedPlaceholders = new List<string>();
	}
}
