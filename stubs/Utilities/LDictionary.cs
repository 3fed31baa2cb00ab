// Part of the stand-in for the platform: the platform's generic dictionary (a Dictionary<TKey, TValue>
// under its own name).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Utilities
{
    public class LDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public LDictionary()
        {
        }

        public LDictionary(int capacity)
            : base(capacity)
        {
        }

        public LDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer)
        {
        }

        public LDictionary(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }

        public LDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }
    }
}
