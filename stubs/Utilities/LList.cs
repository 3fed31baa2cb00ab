// Part of the stand-in for the platform: the platform's generic list (a List<T> under its own name).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Utilities
{
    public class LList<T> : List<T>
    {
        public LList()
        {
        }

        public LList(int capacity)
            : base(capacity)
        {
        }

        public LList(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>The items as a new array.</summary>
        public T[] ToArr()
        {
            return ToArray();
        }
    }
}
