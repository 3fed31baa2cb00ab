// Part of the stand-in for the platform: the platform's generic set (a HashSet<T> under its own name).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Utilities
{
    public class Set<T> : HashSet<T>
    {
        public Set()
        {
        }

        public Set(IEnumerable<T> collection)
            : base(collection)
        {
        }
    }
}
