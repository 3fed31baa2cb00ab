using System;
using _3S.ElreVia.Utilities;

namespace _3S.ElreVia.SFCObject
{
	/// <summary>
	/// Keys are compared ordinally and without regard to case, so "Step1" and "STEP1" are the same
	/// key.
	/// </summary>
	class LDictionaryCI<TValue> : LDictionary<string, TValue>
	{
        public LDictionaryCI()
            : base(StringComparer.OrdinalIgnoreCase)
		{
		}
	}


}
