using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// Hashtable whose keys are compared ordinal and case insensitive.
	/// </summary>
	[TypeGuid("{7DF88604-7AC5-4E36-91C4-55E4FDAD3E68}")]
	[StorageVersion("3.3.0.0")]
	public class CaseInsensitiveHashtable : Hashtable
	{
		/// <summary>
		/// With the ordinal ignore-case comparer, "Var" and "VAR" are one key whatever the current
		/// culture.
		/// </summary>
		public CaseInsensitiveHashtable()
			: base(StringComparer.OrdinalIgnoreCase)
		{
		}
	}
}
