/*
 * Stores the find and replace settings under one subkey of the ElreVia option root. Two
 * most-recently-used pick lists, several boolean switches, the selected search filter and a set of
 * user-defined filters are read and written through OptionKey. OptionKey looks up the subkey again
 * on every access. Booleans read as false, and the selected filter reads as an entire-project
 * filter, when nothing of the right type is stored. User-defined filters are loaded once into a
 * static cache; the add and remove methods change that cache and then write its array back to the
 * options.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.FindReplace
{
	abstract class OptionsHelper
	{
        /// <summary>
        /// These are value names inside the subkey; renaming one makes previously stored values
        /// unreachable.
        /// </summary>
        private static readonly string FIND_WHAT_PICK_LIST = "FindWhatPickList";
        private static readonly string REPLACE_WITH_PICK_LIST = "ReplaceWithPickList";
        private static readonly string MATCH_CASE = "MatchCase";
		private static readonly string MATCH_WHOLE_WORD = "MatchWholeWord";
		private static readonly string SEARCH_UP = "SearchUp";
		private static readonly string USE_REGULAR_EXPRESSIONS = "UseRegularExpressions";
        private static readonly string KEEP_MODIFIED_OBJECTS_OPEN = "KeepModifiedObjectsOpen";
		private static readonly string USER_DEFINED_SEARCH_FILTERS = "UserDefinedSearchFilters";
		private static readonly string SELECTED_SEARCH_FILTER = "SelectedSearchFilter";
		private static readonly string SUB_KEY = "{4C2D5037-6CA0-4212-88B6-034AE31B842D}";
        private static UserDefinedSearchFilters s_userDefinedFilters = null;

        /// <summary>
        /// Returns a copy, so callers changing the array do not affect the stored list.
        /// </summary>
        public static string[] FindWhatPickList
        {
            get
            {
                ArrayList arrList = _FindWhatPickList;
                Debug.Assert(arrList != null);
                string[] st = new string[arrList.Count];
                arrList.CopyTo(st);
                return st;
            }
        }

        /// <summary>
        /// Keeps the list most recent first, without duplicates, and at no more than 20 entries.
        /// Example: with [b, a, c] and st = a, a is removed at index 1 and reinserted at the front
        /// to give [a, b, c]. A new 21st entry pushes the oldest one off the end.
        /// </summary>
        public static void AddToFindWhatPickList(string st)
        {
            ArrayList pl = _FindWhatPickList;
            Debug.Assert(pl != null);

            // Only the first match found is removed; when the list is built only through this
            // method, it holds no duplicates.
            for (int i = pl.Count - 1; i >= 0; i--)
            {
                if ((string)pl[i] == st)
                {
                    pl.RemoveAt(i);
                    break;
                }
            }
            
            pl.Insert(0, st);
            while(pl.Count > 20)
                pl.RemoveAt(pl.Count - 1);
        }

        private static ArrayList _FindWhatPickList
        {
            get
            {
                // A missing value, or one of another type, is replaced by a new empty list before
                // reading, so the cast below does not fail.
                if (!OptionKey.HasValue(FIND_WHAT_PICK_LIST, typeof(ArrayList)))
                    OptionKey[FIND_WHAT_PICK_LIST] = new ArrayList();
                return (ArrayList)OptionKey[FIND_WHAT_PICK_LIST];
            }
        }

        public static string[] ReplaceWithPickList
        {
            get
            {
                ArrayList arrList = _ReplaceWithPickList;
                Debug.Assert(arrList != null);
                string[] st = new string[arrList.Count];
                arrList.CopyTo(st);
                return st;
            }
        }

        /// <summary>
        /// Applies the same most-recent-first, no-duplicate, 20-entry rules as
        /// AddToFindWhatPickList, to the replace list.
        /// </summary>
        public static void AddToReplaceWithPickList(string st)
        {
            ArrayList pl = _ReplaceWithPickList;
            Debug.Assert(pl != null);

            for (int i = pl.Count - 1; i >= 0; i--)
            {
                if ((string)pl[i] == st)
                {
                    pl.RemoveAt(i);
                    break;
                }
            }

            pl.Insert(0, st);
            while(pl.Count > 20)
                pl.RemoveAt(pl.Count - 1);
        }

        private static ArrayList _ReplaceWithPickList
        {
            get
            {
                if (!OptionKey.HasValue(REPLACE_WITH_PICK_LIST, typeof(ArrayList)))
                    OptionKey[REPLACE_WITH_PICK_LIST] = new ArrayList();
                return (ArrayList)OptionKey[REPLACE_WITH_PICK_LIST];
            }
        }

        public static bool MatchCase
        {
            get
            {
                // Checking the type first makes a missing or non-bool value read as false instead
                // of throwing on the cast.
                return OptionKey.HasValue(MATCH_CASE, typeof(bool)) && (bool)OptionKey[MATCH_CASE];
            }
            set
            {
                OptionKey[MATCH_CASE] = value;
            }
        }

		public static bool MatchWholeWord
		{
			get
			{
				return OptionKey.HasValue(MATCH_WHOLE_WORD, typeof(bool)) && (bool)OptionKey[MATCH_WHOLE_WORD];
			}
			set
			{
				OptionKey[MATCH_WHOLE_WORD] = value;
			}
		}

        public static bool SearchUp
        {
            get
            {
                return OptionKey.HasValue(SEARCH_UP, typeof(bool)) && (bool)OptionKey[SEARCH_UP];
            }
            set
            {
                OptionKey[SEARCH_UP] = value;
            }
        }

        public static bool UseRegularExpressions
        {
            get
            {
                return OptionKey.HasValue(USE_REGULAR_EXPRESSIONS, typeof(bool)) && (bool)OptionKey[USE_REGULAR_EXPRESSIONS];
            }
            set
            {
                OptionKey[USE_REGULAR_EXPRESSIONS] = value;
            }
        }

        public static bool KeepModifiedObjectsOpen
        {
            get
            {
                return OptionKey.HasValue(KEEP_MODIFIED_OBJECTS_OPEN, typeof(bool)) && (bool)OptionKey[KEEP_MODIFIED_OBJECTS_OPEN];
            }
            set
            {
                OptionKey[KEEP_MODIFIED_OBJECTS_OPEN] = value;
            }
        }

		public static string[] UserDefinedSearchFilterNames
		{
			get
			{
				return UserDefinedSearchFilters.FilterNames;
			}
		}

		public static UserDefinedSearchFilter GetUserDefinedSearchFilter(string stFilter)
		{
			return UserDefinedSearchFilters.GetFilter(stFilter);
		}

		/// <summary>
		/// The filter is added to the cache first and the whole filter array is then written back.
		/// </summary>
		public static void AddUserDefinedSearchFilter(UserDefinedSearchFilter filter)
		{
			UserDefinedSearchFilters.AddFilter(filter);
			StoreUserDefinedSearchFilters();
		}

		public static void RemoveUserDefinedSearchFilter(string stFilter)
		{
			UserDefinedSearchFilters.RemoveFilter(stFilter);
			StoreUserDefinedSearchFilters();
		}

		public static ISearchFilter SelectedSearchFilter
		{
			get
			{
				// When nothing suitable is stored, a new EntireProjectSearchFilter is returned on
				// each read; it is not written back.
				if (OptionKey.HasValue(SELECTED_SEARCH_FILTER, typeof(ISearchFilter)))
				{
					return (ISearchFilter)OptionKey[SELECTED_SEARCH_FILTER];
				}
				return new EntireProjectSearchFilter();
			}
			set
			{
				OptionKey[SELECTED_SEARCH_FILTER] = value;
			}
		}

		/// <summary>
		/// Loaded from the options on first use only; later reads return the cached object.
		/// </summary>
		private static UserDefinedSearchFilters UserDefinedSearchFilters
		{
			get
			{
				if (s_userDefinedFilters == null)
				{
					UserDefinedSearchFilter[] filters = new UserDefinedSearchFilter[] { };
					if (OptionKey.HasValue(USER_DEFINED_SEARCH_FILTERS, typeof(UserDefinedSearchFilter[])))
					{
						filters = ((UserDefinedSearchFilter[])OptionKey[USER_DEFINED_SEARCH_FILTERS]);
					}
					s_userDefinedFilters = new UserDefinedSearchFilters();
					s_userDefinedFilters.Filters = filters;
				}
				return s_userDefinedFilters;
			}
		}

		/// <summary>
		/// Writes back only if the cache exists; AddUserDefinedSearchFilter and
		/// RemoveUserDefinedSearchFilter always create it before calling this.
		/// </summary>
		private static void StoreUserDefinedSearchFilters()
		{
			if (s_userDefinedFilters != null)
			{
				OptionKey[USER_DEFINED_SEARCH_FILTERS] = s_userDefinedFilters.Filters;
			}
		}

		private static IOptionKey OptionKey
		{
			get
			{
				// The subkey is obtained through CreateSubKey on each access instead of being
				// cached.
				return SystemInstances.OptionStorage
					.GetRootKey(OptionRoot.ElreVia).CreateSubKey(SUB_KEY);
			}
		}
	}
}
