// Part of the stand-in for the platform: small functional helpers over sequences.
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.Utilities
{
    public static class Fun
    {
        /// <summary>The items as a new array.</summary>
        public static T[] ToArr<T>(IEnumerable<T> items)
        {
            return items.ToArray();
        }
    }
}
