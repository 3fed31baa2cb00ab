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
        public static T[] ToArr<T>(this IEnumerable<T> items)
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

        /// <summary>The items of the sequences one after the other.</summary>
        public static IEnumerable<T> Join<T>(IEnumerable<T> first, IEnumerable<T> second, IEnumerable<T> third, IEnumerable<T> fourth, IEnumerable<T> fifth)
        {
            return first.Concat(second).Concat(third).Concat(fourth).Concat(fifth);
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

        /// <summary>The items as a new list.</summary>
        public static IList<T> ToList<T>(IEnumerable<T> items)
        {
            return new List<T>(items);
        }

        /// <summary>The given items as a list.</summary>
        public static IList<T> Tuple<T>(params T[] items)
        {
            return new List<T>(items);
        }

        /// <summary>The number of items (0 for null).</summary>
        public static int Count<T>(IEnumerable<T> items)
        {
            return items == null ? 0 : items.Count();
        }

        /// <summary>The items that the predicate accepts.</summary>
        public static IEnumerable<T> Filter<T>(Fun1<T, bool> pred, IEnumerable<T> items)
        {
            return items == null ? System.Linq.Enumerable.Empty<T>() : items.Where(i => pred(i)).ToList();
        }

        /// <summary>The index of the first item equal to the value, -1 where none is.</summary>
        public static int FindFirstEqIdx<T>(T value, IEnumerable<T> items)
        {
            return FindFirstIdx(i => EqualityComparer<T>.Default.Equals(i, value), items);
        }

        /// <summary>The index of the first item that the predicate accepts, -1 where none does.</summary>
        public static int FindFirstIdx<T>(Fun1<T, bool> pred, IEnumerable<T> items)
        {
            int n = 0;
            if (items != null)
                foreach (T item in items)
                {
                    if (pred(item))
                        return n;
                    n++;
                }
            return -1;
        }

        /// <summary>The items folded from the left, starting with the initial value.</summary>
        public static R Foldl<T, R>(IEnumerable<T> items, Func<R, T, R> f, R initial)
        {
            R r = initial;
            if (items != null)
                foreach (T item in items)
                    r = f(r, item);
            return r;
        }

        /// <summary>The items folded from the left, starting with the first; InvalidOperationException for no items.</summary>
        public static T Foldl1<T>(IEnumerable<T> items, Func<T, T, T> f)
        {
            return items.Aggregate((a, b) => f(a, b));
        }

        /// <summary>True where the predicate accepts every item.</summary>
        public static bool ForAll<T>(IEnumerable<T> items, Fun1<T, bool> pred)
        {
            return items == null || items.All(i => pred(i));
        }

        /// <summary>The items without the first n.</summary>
        /// <summary>The first n items (fewer if there are fewer).</summary>
        public static IEnumerable<T> TakeN<T>(int n, IEnumerable<T> items)
        {
            return System.Linq.Enumerable.Take(items, n);
        }

        /// <summary>The item at the index (counted from 0).</summary>
        public static T Nth<T>(int n, IEnumerable<T> items)
        {
            return System.Linq.Enumerable.ElementAt(items, n);
        }

        public static IEnumerable<T> DropN<T>(int n, IEnumerable<T> items)
        {
            return items.Skip(n).ToList();
        }

        /// <summary>The function's results of the items; a null item gives the default result.</summary>
        public static IList<R> Map<A, R>(Fun1<A, R> f, R rForNull, IEnumerable<A> items)
        {
            return items == null ? new List<R>() : items.Select(a => a == null ? rForNull : f(a)).ToList();
        }

        public static Pair<A, B> Pair<A, B>(A first, B second)
        {
            return new Pair<A, B>(first, second);
        }

        /// <summary>Sorts the list in place; equal items keep their order.</summary>
        public static void StableSort<T>(Comparison<T> cmp, IList<T> items)
        {
            List<KeyValuePair<int, T>> sorted = new List<KeyValuePair<int, T>>();
            for (int i = 0; i < items.Count; i++)
                sorted.Add(new KeyValuePair<int, T>(i, items[i]));
            sorted.Sort((a, b) => { int n = cmp(a.Value, b.Value); return n != 0 ? n : a.Key.CompareTo(b.Key); });
            for (int i = 0; i < sorted.Count; i++)
                items[i] = sorted[i].Value;
        }

        /// <summary>A sorted copy; equal items keep their order.</summary>
        public static IList<T> Sorted<T>(Comparison<T> cmp, IEnumerable<T> items)
        {
            List<T> list = new List<T>(items);
            StableSort(cmp, list);
            return list;
        }

        public static IList<T> Reversed<T>(this IEnumerable<T> items)
        {
            List<T> list = new List<T>(items);
            list.Reverse();
            return list;
        }

        /// <summary>The first item; InvalidOperationException where there is none.</summary>
        public static T First<T>(IEnumerable<T> items)
        {
            foreach (T item in items)
                return item;
            throw new InvalidOperationException("Sequence contains no elements");
        }

        public static IEnumerable<T> Join<T>(IEnumerable<T> first, IEnumerable<T> second, IEnumerable<T> third, IEnumerable<T> fourth)
        {
            return Join(new[] { first, second, third, fourth });
        }

        /// <summary>The items of all sequences, one after the other.</summary>
        public static IEnumerable<T> Join<T>(IEnumerable<IEnumerable<T>> seqs)
        {
            List<T> list = new List<T>();
            foreach (IEnumerable<T> seq in seqs)
                list.AddRange(seq);
            return list;
        }
    }
}
