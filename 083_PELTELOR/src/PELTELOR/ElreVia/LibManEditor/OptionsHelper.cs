/*
 * Reads and writes the editor's persisted settings in the option storage, all beneath one fixed
 * sub key. The company filter, grouping and expert mode settings each sit in a further sub key
 * named after a caller-supplied Guid. The browser and find settings sit directly under the fixed
 * key in the home-directory root, and the update check sits under it in the project-user root.
 * Each getter first checks HasValue with the expected type and returns a default when the value is
 * missing or has another type, so nothing has to be written first.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
  internal static class OptionsHelper
  {
    /// <summary>
    /// These value names are the stored names; renaming one makes settings saved under the old name
    /// unreachable.
    /// </summary>
    private static readonly string COMPANY_FILTER = "CompanyFilter";
    private static readonly string GROUP_BY_CATEGORY = "GroupByCategory";
    private static readonly string EXPERT_MODE = "ExpertMode";
    private static readonly string CHECK_FOR_UPDATES_ON_LOAD = "CheckForUpdatesOnLoad";
    private static readonly string FIND_LIBRARY_MATCH_CASE = "FindLibraryMatchCase";
    private static readonly string FIND_LIBRARY_INCLUDE_COMMENTS = "FindLibraryIncludeComments";
    private static readonly string FIND_LIBRARY_PICK_LIST = "FindLibraryPickList";
    private static readonly string LIBRARY_BROWSER_2_LIST_VIEW = "LibraryBrowser2ListView";
    private static readonly string LIBRARY_BROWSER_2_ADVANCED_LIBRARIES = "LibraryBrowser2AdvancedLibraries";
    /// <summary>
    /// Fixed sub key under which this helper stores every option, in both the home-directory root
    /// and the project-user root.
    /// </summary>
    private static readonly string SUB_KEY = "{816F0281-00D5-4d94-AF82-41F3F6A77C51}";

    public static string GetCompanyFilter(Guid persistencyKey)
    {
      IOptionKey optionKey = GetOptionKey(persistencyKey);
      // Returns null when nothing was stored or when the stored value is not a string.
      if (optionKey.HasValue(COMPANY_FILTER, typeof(string)))
        return (string)optionKey[COMPANY_FILTER];
      return null;
    }

    public static void SetCompanyFilter(Guid persistencyKey, string stCompanyFilter)
    {
      IOptionKey optionKey = GetOptionKey(persistencyKey);
      optionKey[COMPANY_FILTER] = stCompanyFilter;
    }

    public static bool GetGroupByCategory(Guid persistencyKey)
    {
      IOptionKey optionKey = GetOptionKey(persistencyKey);
      if (!optionKey.HasValue(GROUP_BY_CATEGORY, typeof(bool)))
        return true; // default to group by category for the first time the user opens the editor

      return (bool)optionKey[GROUP_BY_CATEGORY];
    }

    public static void SetGroupByCategory(Guid persistencyKey, bool bGroupByCategory)
    {
      IOptionKey optionKey = GetOptionKey(persistencyKey);
      optionKey[GROUP_BY_CATEGORY] = bGroupByCategory;
    }

    public static bool GetExpertMode(Guid persistencyKey)
    {
      IOptionKey optionKey = GetOptionKey(persistencyKey);
      if (!optionKey.HasValue(EXPERT_MODE, typeof(bool)))
        return false; // default to non-expert mode

      return (bool)optionKey[EXPERT_MODE];
    }

    public static void SetExpertMode(Guid persistencyKey, bool bExpertMode)
    {
      IOptionKey optionKey = GetOptionKey(persistencyKey);
      optionKey[EXPERT_MODE] = bExpertMode;
    }

    /// <summary>
    /// Returns false when the value is absent or is not a bool; the &amp;&amp; keeps the cast from
    /// running in that case.
    /// </summary>
    public static bool LibraryBrowser2ListView
    {
      get
      {
        return OptionKey.HasValue(LIBRARY_BROWSER_2_LIST_VIEW, typeof(bool)) && 
          (bool)OptionKey[LIBRARY_BROWSER_2_LIST_VIEW];
      }
      set
      {
        OptionKey[LIBRARY_BROWSER_2_LIST_VIEW] = value;
      }
    }

    public static bool LibraryBrowser2AdvancedLibraries
    {
      get
      {
        return OptionKey.HasValue(LIBRARY_BROWSER_2_ADVANCED_LIBRARIES, typeof(bool)) && 
          (bool)OptionKey[LIBRARY_BROWSER_2_ADVANCED_LIBRARIES];
      }
      set
      {
        OptionKey[LIBRARY_BROWSER_2_ADVANCED_LIBRARIES] = value;
      }
    }

    /// <summary>
    /// Stored per project user rather than in the home directory. Without a stored value, the
    /// getter follows Common.EnableSimplifiedLibraryHandling.
    /// </summary>
    public static bool CheckForUpdatesOnLoad
    {
      get
      {
        IOptionKey projectUserOptionKey = ProjectUserOptionKey;
        if (!projectUserOptionKey.HasValue(CHECK_FOR_UPDATES_ON_LOAD, typeof(bool)))
          return Common.EnableSimplifiedLibraryHandling;
        return (bool)projectUserOptionKey[CHECK_FOR_UPDATES_ON_LOAD];
      }
      set
      {
        IOptionKey projectUserOptionKey = ProjectUserOptionKey;
        projectUserOptionKey[CHECK_FOR_UPDATES_ON_LOAD] = value;
      }
    }

    public static bool FindLibraryMatchCase
    {
      get
      {
        return OptionKey.HasValue(FIND_LIBRARY_MATCH_CASE, typeof(bool)) &&
          (bool)OptionKey[FIND_LIBRARY_MATCH_CASE];
      }
      set
      {
        OptionKey[FIND_LIBRARY_MATCH_CASE] = value;
      }
    }

    public static bool FindLibraryIncludeComments
    {
      get
      {
        return OptionKey.HasValue(FIND_LIBRARY_INCLUDE_COMMENTS, typeof(bool)) &&
          (bool)OptionKey[FIND_LIBRARY_INCLUDE_COMMENTS];
      }
      set
      {
        OptionKey[FIND_LIBRARY_INCLUDE_COMMENTS] = value;
      }
    }

    /// <summary>
    /// Returns a new empty array when no list is stored, so callers can enumerate the result
    /// without a null check.
    /// </summary>
    public static string[] FindLibraryPickList
    {
      get
      {
        if (OptionKey.HasValue(FIND_LIBRARY_PICK_LIST, typeof(string[])))
          return (string[]) OptionKey[FIND_LIBRARY_PICK_LIST];
        return new string[0];
      }
    }

    /// <summary>
    /// Moves st to the front and removes an earlier copy, so each entry appears once; the list is
    /// then trimmed to 16 entries. Adding "b" to ["a","b"] yields ["b","a"], and adding a new entry
    /// to a full list of 16 drops the last entry.
    /// </summary>
    public static void AddToFindLibraryPickList(string st)
    {
      LList<String> list = new LList<string>(FindLibraryPickList);
      list.Remove(st);
      list.Insert(0, st);
      while (list.Count > 16) 
        list.RemoveAt(list.Count-1);
      OptionKey[FIND_LIBRARY_PICK_LIST] = list.ToArray();
    }

    /// <summary>
    /// Each access calls CreateSubKey on the storage root, so the getters above resolve the key
    /// twice per read.
    /// </summary>
    private static IOptionKey OptionKey
    {
      get
      {
        return SystemInstances.OptionStorage.GetRootKey(OptionRoot.HomeDirectory).CreateSubKey(SUB_KEY);
      }
    }

    /// <summary>
    /// The "B" format wraps the Guid in braces, and each persistency key gets its own sub key below
    /// SUB_KEY.
    /// </summary>
    private static IOptionKey GetOptionKey(Guid persistencyKey)
    {
      return SystemInstances.OptionStorage.
        GetRootKey(OptionRoot.HomeDirectory).CreateSubKey(SUB_KEY).CreateSubKey(persistencyKey.ToString("B"));
    }

    private static IOptionKey ProjectUserOptionKey
    {
      get
      {
        return SystemInstances.OptionStorage.GetRootKey(OptionRoot.ProjectUserDirectory).CreateSubKey(SUB_KEY);
      }
    }
  }
}
