/*
 * A Hashtable whose keys compare with StringComparer.OrdinalIgnoreCase, so string keys that differ
 * only in letter case address one entry.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    [TypeGuid("{286637D0-98F9-428A-8745-99121BA2766B}")]
    internal class CaseInsensitiveHashtable : Hashtable
    {
        public CaseInsensitiveHashtable()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
