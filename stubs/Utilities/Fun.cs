// Part of the stand-in for the platform: small functional helpers over sequences.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.Utilities
{
    /// <summary>A function of one argument.</summary>
    public delegate R Fun1<A, R>(A a);

    public static class Fun
    {
        /// <summary>The items as a new array.</summary>
        public static T[] ToArr<T>(IEnumerable<T> items)
        {
            return items.ToArray();
        }

        /// <summary>The function's results of the items, as a new list (an empty one for null).</summary>
        public static IList<R> Map<A, R>(Fun1<A, R> f, IEnumerable<A> items)
        {
            return items == null ? new List<R>() : items.Select(a => f(a)).ToList();
        }

        /// <summary>The first item that the predicate accepts, or the default.</summary>
        public static T Find<T>(Predicate<T> pred, IEnumerable<T> items)
        {
            if (items != null)
                foreach (T item in items)
                    if (pred(item))
                        return item;
            return default(T);
        }

        /// <summary>The items of the first sequence, then those of the second.</summary>
        public static IEnumerable<T> Join<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            return first.Concat(second);
        }

        public static bool IsEmpty<T>(IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static bool Exists<T>(IEnumerable<T> items, Fun1<T, bool> pred)
        {
            return items != null && items.Any(i => pred(i));
        }

        public static IEnumerable<T> Cast<T>(IEnumerable items)
        {
            return items == null ? System.Linq.Enumerable.Empty<T>() : items.Cast<T>();
        }

        /// <summary>The given items as a list.</summary>
        public static IList<T> Tuple<T>(params T[] items)
        {
            return new List<T>(items);
        }
    }
}
