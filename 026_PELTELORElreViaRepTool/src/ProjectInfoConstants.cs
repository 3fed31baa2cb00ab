using System;

namespace PELTELOR.ElreVia.RepTool
{
	/// <summary>
	/// Contains names of well known project info properties.
	/// </summary>
	public static class ProjectInfoConstants
	{
		#region Localized project information properties

		/// <summary>
		/// The title of the library.
		/// </summary>
		public const string TITLE = "Title";

		/// <summary>
		/// The version of the library.
		/// </summary>
		public const string VERSION = "Version";

		/// <summary>
		/// The author of the library.
		/// </summary>
		public const string AUTHOR = "Author";

		/// <summary>
		/// The vendor of the library.
		/// </summary>
		public const string COMPANY = "Company";

		/// <summary>
		/// The description of the library.
		/// </summary>
		public const string DESCRIPTION = "Description";

		/// <summary>
		/// The default namespace to use for all symbols inside the library.
		/// </summary>
		public const string DEFAULTNAMESPACE = "DefaultNamespace";

		/// <summary>
		/// (Deprecated) The library category, the library is associated withs. Deprecated, please use <see cref="LIBRARYCATEGORYIDS"/>.
		/// </summary>
		/// <seealso cref="LIBRARYCATEGORYIDS"/>
		public const string LIBRARYCATEGORIES = "LibraryCategories";

		/// <summary>
		/// The library categories, the library is associated withs (should be a multi-line property containing category guids).
		/// </summary>
		public const string LIBRARYCATEGORYIDS = "LibraryCategoryIds";

		/// <summary>
		/// Whether the library has been "released" to productive use.
		/// </summary>
		public const string RELEASED = "Released";

		#endregion		// Localized project information properties
	}
}
