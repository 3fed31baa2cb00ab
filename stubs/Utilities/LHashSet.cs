// Part of the stand-in for the platform: the platform's generic hash set (a HashSet<T> under its own name).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Utilities
{
    public class LHashSet<T> : HashSet<T>
    {
        public LHashSet()
        {
        }

        public LHashSet(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public LHashSet(IEqualityComparer<T> comparer)
            : base(comparer)
        {
        }

        public LHashSet(IEnumerable<T> collection, IEqualityComparer<T> comparer)
            : base(collection, comparer)
        {
        }
    }
}
