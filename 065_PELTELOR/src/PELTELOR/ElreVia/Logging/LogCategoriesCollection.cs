/*
 * Assigns integer ids to log categories and resolves them in both directions with two
 * dictionaries: one keyed by LogCategoryKey, one keyed by id. A category's key is the string form
 * of the Guid from Utilities.GetCategoryGuid, followed by the sub-category's ComparisonKey when
 * there is one, so categories with equal keys share one id. GetIdForLogCategory looks a key up
 * and, if it is absent, takes a new id from the IdManager, stores both mappings and raises
 * CategoryAdded. RemoveProjectOnlyCategories removes categories whose Validity is ProjectOnly from
 * both dictionaries, resetting each backend that implements ILogBackendProjectOnly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Logging
{
    public class LogCategoriesCollection
    {
        private IdManager _idMan;
        /// <summary>
        /// The two dictionaries hold the same pairs in opposite directions.
        /// RemoveProjectOnlyCategories asserts that their counts still match afterwards.
        /// </summary>
        private Dictionary<LogCategoryKey, int> _dictCategory2Id = new Dictionary<LogCategoryKey, int>();
        private Dictionary<int, ILogCategory> _dictId2Category = new Dictionary<int, ILogCategory>();

        /// <summary>
        /// A value-equal key for a category. Equality and hash code depend only on the combined
        /// string, so two category objects with the same Guid and sub-category key map to the same
        /// id.
        /// </summary>
        private class LogCategoryKey
        {
            private string _stKey;

            public LogCategoryKey(ILogCategory category)
            {
                _stKey = GetCategoryOnlySearchString(category);
                if (category.SubCategory != null)
                    _stKey += category.SubCategory.ComparisonKey;
            }

            public bool IsEqualWithoutSubCategory(ILogCategory category)
            {
                Debug.Assert(category != null);
                string stInputKey = GetCategoryOnlySearchString(category);
                // This is true when this key starts with the given category's Guid string and is
                // longer, meaning the same Guid with a non-empty sub-category key appended. A
                // sub-category whose ComparisonKey is empty yields a key equal to the bare Guid
                // string and is not matched.
                return _stKey.StartsWith(stInputKey) && _stKey != stInputKey;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // Requiring the exact same runtime type means only another LogCategoryKey can
                // compare equal.
                if (obj.GetType() != this.GetType())
                {
                    return false;
                }

                return _stKey == ((LogCategoryKey)obj)._stKey;
            }

            /// <summary>
            /// Returns a hash code for this instance.
            /// </summary>
            /// <returns>
            /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
            /// </returns>
            public override int GetHashCode()
            {
                return _stKey.GetHashCode();
            }

            private string GetCategoryOnlySearchString(ILogCategory category)
            {
                Guid gCategory = Utilities.GetCategoryGuid(category);
                return gCategory.ToString();
            }
        }

        public LogCategoriesCollection(IdManager idMan)
        {
            if (idMan == null)
            {
                throw new ArgumentNullException("idMan");
            }
            _idMan = idMan;
        }

        public ILogCategory[] AllCategories
        {
            get
            {
                // Returns a new array copied from the id map, so adding or removing items in the
                // array doesn't affect the collection. Its order follows the dictionary's
                // enumeration.
                ILogCategory[] arAll = new ILogCategory[_dictId2Category.Count];
                _dictId2Category.Values.CopyTo(arAll, 0);

                return arAll;
            }
        }

        public event LogCategoryEventHandler CategoryAdded;

        public ILogCategory GetCategoryForId(int iId)
        {
            // Throws KeyNotFoundException for an id that was never assigned or has been removed.
            return _dictId2Category[iId];
        }

        public int GetIdForLogCategory(ILogCategory category)
        {
            Debug.Assert(category != null);

            // FindIdOfLogCategory returns -1 when no key matches, and only then is a new id
            // allocated.
            int iId = FindIdOfLogCategory(category);
            if (iId != -1)
                return iId;
            return AddLogCategory(category);
        }

        /// <summary>
        /// returns the IDs of it and the other categories with the same name, but
        /// other subcategories than the ones of the given category
        /// </summary>
        public int[] GetIdsForLogEntries(ILogCategory category)
        {
            List<int> listIds = new List<int>();
            // The category's own id always comes first, and asking for it registers the category
            // if it is new.
            listIds.Add(GetIdForLogCategory(category));
            // Only a category without a sub-category collects the ids of its sub-category
            // variants, while one with a sub-category gets just its own id. Example: with keys G,
            // G+A and G+B registered, asking for G returns three ids and asking for G+A returns
            // one.
            if (category.SubCategory == null)
            {
                foreach (KeyValuePair<LogCategoryKey, int> v in _dictCategory2Id)
                {
                    if (v.Key.IsEqualWithoutSubCategory(category))
                        listIds.Add(v.Value);
                }
            }


            return listIds.ToArray();
        }
                
        private void RaiseCategoryAdded(ILogCategory category)
        {
            if(CategoryAdded!=null)
                CategoryAdded(category);
        }

        private int FindIdOfLogCategory(ILogCategory category)
        {
            int iId;
            if (_dictCategory2Id.TryGetValue(new LogCategoryKey(category), out iId))
            {
                return iId;
            }
            return -1;
        }

        private int AddLogCategory(ILogCategory category)
        {
            LogCategoryKey key = new LogCategoryKey(category);
            // Both dictionaries are filled before CategoryAdded is raised, so handlers can already
            // resolve the new category. Dictionary.Add throws ArgumentException for a key already
            // present, which GetIdForLogCategory avoids by looking the key up first.
            int iNextId = _idMan.NextId;
            _dictCategory2Id.Add(key, iNextId);
            _dictId2Category.Add(iNextId, category);
            RaiseCategoryAdded(category);

            return iNextId;
        }

        internal int[] GetProjectOnlyCategories()
        {
            List<int> lidsProjectOnly = new List<int>();
            foreach (KeyValuePair<int, ILogCategory> kvp in _dictId2Category)
            {
                if (kvp.Value.Validity == LogCategoryValidity.ProjectOnly)
                {
                    lidsProjectOnly.Add(kvp.Key);
                }
            }

            return lidsProjectOnly.ToArray();
        }

        internal void RemoveProjectOnlyCategories(out int[] removedIds)
        {
            // The ids are collected into an array first, so removing from _dictId2Category inside
            // the loop doesn't modify a dictionary that is being enumerated.
            int[] idsProjectOnly = GetProjectOnlyCategories();
            ILogBackend backend;
            LogCategoryKey keyRemove;
            foreach (int id in idsProjectOnly)
            {
                backend = _dictId2Category[id].Backend;
                if (backend is ILogBackendProjectOnly)
                {
                    ((ILogBackendProjectOnly)backend).Reset();
                }

                _dictId2Category.Remove(id);
                keyRemove = null;
                // There is no index from id to key, so the key is found by a linear scan. It is
                // removed only after the inner foreach has ended, because changing
                // _dictCategory2Id during that enumeration would throw InvalidOperationException.
                foreach (KeyValuePair<LogCategoryKey, int> kvp in _dictCategory2Id)
                {
                    if (kvp.Value == id)
                    {
                        keyRemove = kvp.Key;
                        break;
                    }
                }
                Debug.Assert(keyRemove != null);

                _dictCategory2Id.Remove(keyRemove);
            }
            Debug.Assert(_dictCategory2Id.Count == _dictId2Category.Count);

            // removedIds is the same array that was iterated, holding every removed id. It is
            // empty when no category is ProjectOnly.
            removedIds = idsProjectOnly;
        }
    }
}
