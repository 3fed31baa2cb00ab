// Part of the stand-in for the platform: the platform's sorted list (a SortedList<TKey, TValue> under
// its own name).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Utilities
{
    public class LSortedList<TKey, TValue> : SortedList<TKey, TValue>
    {
        public LSortedList()
        {
        }

        public LSortedList(IComparer<TKey> comparer)
            : base(comparer)
        {
        }
    }
}
