// Part of the stand-in for the platform: its sequence helpers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PELTELOR.ElreVia.Utilities
{
    public static class Enumerable
    {
        /// <summary>A read-only list of the items (mutators throw NotSupportedException).</summary>
        public static IList<T> ToReadonlyList<T>(IEnumerable<T> items)
        {
            return new ReadOnlyCollection<T>(items.ToList());
        }
    }
}
