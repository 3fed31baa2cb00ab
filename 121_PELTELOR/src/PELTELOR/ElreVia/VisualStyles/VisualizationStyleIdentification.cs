using System;
using System.Diagnostics;
using PELTELOR.ElreVia.VisualStyles.Resources;

namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>
	/// Represents the identification of a visualization style;
	/// See <example>
	///		<code>
	///			IVisualizationStyleIdentification ident = 
	///				new VisualizationStyleIdentification("MyStyle", "Company", new Version("3.5.0.0"), "My Style", "My Company");
	///		</code>
	/// </example>
	/// </summary>
	[DebuggerDisplay("{DisplayName}")]
	public class VisualizationStyleIdentification : IVisualizationStyleIdentification
	{
		/// <summary>
		/// Initializes a new instance of the VisualizationStyleIdentification class;
		/// </summary>
		/// <param name="stName">The name of the style; the name cannot be null, empty and may not contain invalid
		/// file name characters or reserved file names.</param>
		/// <param name="stCompany">The company name; the name cannot be null, empty and may not contain invalid
		/// file name characters or reserved file names.</param>
		/// <param name="version">The version of the style; can be null</param>
		/// <param name="stLocalizedName">Localized name of the style for the current culture; may be null.</param>
		/// <param name="stLocalizedCompany">Localized company name of the styel for the current culture; may be null.
		/// </param>
		/// <exception cref="ArgumentNullException">If stName or stCompany is null</exception>
		/// <exception cref="ArgumentException">If stName or stCompany is empty</exception>
		/// <exception cref="VisualStylesRepositoryException">If stName or stCompany contains invalid chars
		/// </exception>
		/// <exception cref="VisualStylesRepositoryException">
		///		If stName or stCompany denotes a reserved file name.
		///	</exception>
		public VisualizationStyleIdentification(string stName, string stCompany, Version version,
			string stLocalizedName, string stLocalizedCompany)
		{
			// Name and company are checked before any field is set, so a failed construction
			// leaves nothing half built. Both must be non-null, non-empty and free of invalid path
			// characters.
			if (stName == null)
				throw new ArgumentNullException("stName");
			if (stName == string.Empty)
				throw new ArgumentException("Must be a non empty string", "stName");
			if (stCompany == null)
				throw new ArgumentNullException("stCompany");
			if (stCompany == string.Empty)
				throw new ArgumentException("Must be a non empty string", "stCompany");
			CheckForInvalidChars(stName);
			CheckForInvalidChars(stCompany);
			_stName = stName;
			_stCompany = stCompany;
			_Version = version;
			// Only null falls back to the unlocalized value. An empty localized name is kept as
			// given, unlike VisualizationStyleEntry, which also replaces an empty key.
			if (stLocalizedName == null)
				_stLocalizedName = _stName;
			else
				_stLocalizedName = stLocalizedName;
			if (stLocalizedCompany == null)
				_stLocalizedCompany = _stCompany;
			else
				_stLocalizedCompany = stLocalizedCompany;
		}

		/// <summary>
		/// The message names the character reported by Utilities.ContainsInvalidPathChar.
		/// </summary>
		private void CheckForInvalidChars(string st)
		{
			char ch;
			if (Utilities.ContainsInvalidPathChar(st, out ch))
				throw new VisualStylesRepositoryException(
					string.Format(Strings.CharNotAllowedInNameOrCompany, ch));
		}

		#region IVisualizationStyleIdentification Members

		/// <summary>
		/// Gets the name of the visualization style
		/// </summary>
		public string Name
		{
			get { return _stName; }
		}

		/// <summary>
		/// Gets the name of the company who produced the visualization style
		/// </summary>
		public string Company
		{
			get { return _stCompany; }
		}

		/// <summary>
		/// Gets the version of the visualization style
		/// </summary>
		public Version Version
		{
			get { return _Version; }
		}

		/// <summary>
		/// Gets the display name built from the name, the company and the version.
		/// </summary>
		public string DisplayName
		{
			// Built on every call from the unlocalized parts. A null version is passed on to
			// DisplayNameHelper as it is.
			get
			{
				return DisplayNameHelper.BuildDisplayName(_stName, _stCompany, _Version);
			}
		}

		/// <summary>
		/// Gets the localized name for the current culture; If
		/// no localized string is available, this returns the same value
		/// as Name.
		/// </summary>
		public string LocalizedName
		{
			get { return _stLocalizedName; }
		}

		/// <summary>
		/// Gets the localized company name for the current culture; If
		/// no localized string is available, this returns the same value
		/// as Company.
		/// </summary>
		public string LocalizedCompany
		{
			get { return _stLocalizedCompany; }
		}

		/// <summary>
		/// Returns a string representation for the current culture in the
		/// format "Localized Name - Localized Company (Major.Minor)".
		/// If the corresponding instances of IVisualizationStyle 
		/// Version is null, the parenthesis and the contents are
		/// omitted.
		/// </summary>
		public string LocalizedDisplayName
		{
			// Same format as DisplayName but built from the localized parts, which equal Name and
			// Company when no translation was given.
			get
			{
				return DisplayNameHelper.BuildDisplayName(_stLocalizedName, _stLocalizedCompany,
					_Version);
			}
		}

		#endregion

		private string _stName;
		private string _stCompany;
		/// <summary>
		/// May be null when an instance is built directly; StylesParser always supplies a version,
		/// since it fails without one.
		/// </summary>
		private Version _Version;
		private string _stLocalizedName;
		private string _stLocalizedCompany;
	}
}
