/*
 * Copies entries between a non-generic Hashtable and a typed Dictionary in either direction
 * through three indexers, reached through the shared Singleton for each type pair. A null source
 * yields null rather than an empty collection.
 */
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    class DictionaryHashtableConverter<T, U>
    {
        #region public interface
        internal Dictionary<T, U> this[Hashtable ht, IEqualityComparer<T> comparer]
        {
            get
            {
                if (ht == null)
                {
                    return null;
                }
                Dictionary<T, U> dict;
                if (comparer != null)
                {
                    dict = new Dictionary<T, U>(comparer);
                }
                else
                {
                    dict = new Dictionary<T, U>();
                }
                foreach (DictionaryEntry entry in ht)
                {
                    // Keys and values are cast to T and U, so an entry of another type throws
                    // InvalidCastException. The dictionary's comparer decides duplicates: "A" and
                    // "a" from an ordinal Hashtable make Add throw under a case-insensitive
                    // comparer.
                    dict.Add((T)entry.Key, (U)entry.Value);
                }
                return dict;
            }
        }

        internal Dictionary<T, U> this[Hashtable ht]
        {
            get { return this[ht, null]; }
        }

        internal Hashtable this[Dictionary<T, U> dict]
        {
            get
            {
                if (dict == null)
                {
                    return null;
                }
                // The new Hashtable uses default key equality, so a custom comparer on the source
                // dictionary is not carried over.
                Hashtable ht = new Hashtable();
                foreach (KeyValuePair<T, U> pair in dict)
                {
                    ht.Add(pair.Key, pair.Value);
                }
                return ht;
            }
        }
        #endregion

        internal static readonly DictionaryHashtableConverter<T, U> Singleton = new DictionaryHashtableConverter<T, U>();
    }
}
