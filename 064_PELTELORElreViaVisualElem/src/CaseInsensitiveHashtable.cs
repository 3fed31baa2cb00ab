using System;
using System.Collections;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Same as Hashtable, but keys are not case sensitive
	/// </summary>
	[PELTELOR.ElreVia.Core.Objects.StorageVersionAttribute("3.3.0.0")]
	[PELTELOR.ElreVia.Core.Components.TypeGuid("{02A85E84-EF2D-46FC-93F2-ACB0BBFF3EDA}")]
	public class CaseInsensitiveHashtable : Hashtable
	{
		/// <summary>
		/// Keys compare by ordinal rules ignoring case, so "Foo" and "FOO" address the same entry.
		/// </summary>
		public CaseInsensitiveHashtable()
			 : base(StringComparer.OrdinalIgnoreCase)
		{
		}
	}
}
