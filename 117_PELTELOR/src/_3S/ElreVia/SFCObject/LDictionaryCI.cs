/*
 * String-keyed dictionary whose keys compare ordinally, ignoring case.
 */
using System;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCObject
{
	class LDictionaryCI<TValue> : LDictionary<string, TValue>
	{
        public LDictionaryCI()
            : base(StringComparer.OrdinalIgnoreCase)
		{
		}
	}


}
