/*
 * Indexes a tree of data source items, walked depth-first from a root item in the constructor, so
 * that items can later be found by path and type, or by path alone. Lookups only read the two
 * dictionaries, which are filled once during construction.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourceObject
{
  internal class DataSourceProviderDatabase
  {
    bool _bCompilerVersionGE341;
    LDictionary<string, IDataSourceItem> _dictPathType2Item;
    /// <summary>
    /// Filled only when the version flag is set. A later item with the same path replaces the
    /// earlier one.
    /// </summary>
    LDictionary<string, IDataSourceItem> _dictPath2Item;


    public DataSourceProviderDatabase(IDataSourceItem sentinel, List<string> lstError)
    {
      _bCompilerVersionGE341 = CompilerVersions.GE_V34_1;
      _dictPathType2Item = new LDictionary<string,IDataSourceItem>();
      _dictPath2Item = new LDictionary<string, IDataSourceItem>();
      FillProviderDatabase(sentinel, lstError);
    }

    public bool TryGetByPathType(string stPath, string stType, out IDataSourceItem item)
    {
      return _dictPathType2Item.TryGetValue(GetPathTypeKey(stPath, stType), out item);
    }

    public bool TryGetByPath(string stPath, out IDataSourceItem providerItemByPath)
    {
      return _dictPath2Item.TryGetValue(stPath, out providerItemByPath);
    }

    private void FillProviderDatabase(IDataSourceItem item, List<string> lstErrors)
    {
      string key = GetPathTypeKey(item.Path, item.Type);
      // A repeated path-type pair keeps the first item and only records an error, but the repeated
      // item's children are still visited below.
      if (_dictPathType2Item.ContainsKey(key))
      {
        if (lstErrors != null)
        {
          lstErrors.Add(string.Format(Strings.DuplicateItemsErrorPattern, item.Name));
        }
      }
      else
      {
        if (_bCompilerVersionGE341)
        {
          _dictPath2Item[item.Path] = item;
        }
        _dictPathType2Item.Add(key, item);
      }

      foreach (IDataSourceItem childItem in item.GetItems())
      {
        FillProviderDatabase(childItem, lstErrors);
      }
    }

    private string GetPathTypeKey(string stPath, string stType)
    {
      // For path "a/b" and type "X", the key is "a/b_X".
      return stPath + "_" + stType;
    }
  }
}
