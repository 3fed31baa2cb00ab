using System.Collections;
using System.Collections.Generic;
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    /// <summary>
    /// ToKnown: List of Convert object
    /// An Associative Array. The data structure creates a collection of id-value pair.ids are mapped into array position.
    /// non-case-sitive
    /// </summary>
	[StorageVersion("3.5.4.0")]
	[TypeGuid("{BFDABC0D-D153-4D05-9CCB-802B7D1C112B}")]
	public class CaseInsensitiveHashtable : Hashtable
    {
		/// <summary>
		/// Keys are compared with ordinal, culture-independent case folding, so "Motor" and "MOTOR"
		/// address the same entry.
		/// </summary>
		public CaseInsensitiveHashtable()
			: base(StringComparer.OrdinalIgnoreCase)
		{
			
		}
     }
}
