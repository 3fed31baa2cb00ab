using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.LibManEditor
{
	///<summary>
	///Used in <see cref="LibraryBrowserControl._filterWords"/> for determining
	///whether the entry is shown or hidden.
	///</summary>
	internal enum FilterEntryMatch 
	{
		/// <summary>
		/// First member, so it is the default value of this type.
		/// </summary>
		NotApplicable,
		Hide,
		Show
	}
}
