/*
 * Counts how many instances of each type name are added and numbers the types in first-seen order.
 * It also hands out a running per-type instance index. AddInstance must come first for a name,
 * because the other lookups throw ArgumentException for unknown types. Names match without regard
 * to case.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DataSourceObject
{
    class WriteCopyCollectionHelper
    {
        public void AddInstance(string stType)
        {
            if (stType == null) throw new ArgumentNullException("stType");
            // The lookup ignores case, so "Foo" and "FOO" share one tuple.
            CountTuple tuple = (CountTuple)_htData[stType];
            if (tuple == null)
            {
                tuple = new CountTuple();
                // The type number is the entry count before insertion. For example, adding "a",
                // "B", "A" gives A index 0 with count 2 and B index 1 with count 1.
                tuple.iInstanceIndex = _htData.Count;
                // The key is stored upper-cased, so AllTypesToDeclare returns names like "A".
                _htData[stType.ToUpperInvariant()] = tuple;
            }
            tuple.iTotalCount++;
        }

        public int GetTypeInstancesCount(string stType)
        {
            if (stType == null) throw new ArgumentNullException("stType");
            CountTuple tuple = (CountTuple)_htData[stType];
            if (tuple == null) throw new ArgumentException(stType);
            return tuple.iTotalCount;
        }

        public int GetNextTypeInstanceIndex(string stType)
        {
            if (stType == null) throw new ArgumentNullException("stType");
            CountTuple tuple = (CountTuple)_htData[stType];
            if (tuple == null) throw new ArgumentException(stType);
            // Returns 0, 1, 2… on successive calls for a type. There is no reset and no check
            // against iTotalCount.
            int result = tuple.iCurrentIndex;
            tuple.iCurrentIndex++;
            return result;
        }

        public int GetTypeInstanceIndex(string stType)
        {
            if (stType == null) throw new ArgumentNullException("stType");
            CountTuple tuple = (CountTuple)_htData[stType];
            if (tuple == null) throw new ArgumentException(stType);
            return tuple.iInstanceIndex;
        }

        private class CountTuple
        {
            public int iTotalCount;
            public int iCurrentIndex;
            public int iInstanceIndex;
        }
        private CaseInsensitiveHashtable _htData = new CaseInsensitiveHashtable();

        public string[] AllTypesToDeclare
        {
            get
            {
                string[] aryResult = new string[_htData.Count];
                // The keys come out in hashtable order, not in insertion order.
                // GetTypeInstanceIndex gives the first-seen number.
                _htData.Keys.CopyTo(aryResult, 0);
                return aryResult;
            }
        }

    }

    /// <summary>
    /// Implements a hashtable that is case insensitive
    /// </summary>
	[TypeGuid("{EB12D329-A542-4c0c-BFC5-354194BDB229}")]
    [StorageVersion("3.3.0.0")]
    public class CaseInsensitiveHashtable : System.Collections.Hashtable
    {
	    /// <summary>
        /// Default Ctor
        /// </summary>
        public CaseInsensitiveHashtable()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

}
