/*
 * Keeps a user's selection of symbol items as a tree under a single root (`_sentinel`) and
 * serializes it with the project. A path-to-item `Hashtable` indexes that tree and is built lazily
 * whenever it is empty. Adding an item copies its provider-side ancestors into the tree. Removing
 * an item prunes parents left without children, and extension providers named in item attributes
 * can add or drop further items along the way. `UpdateItems` reconciles the tree with fresh
 * provider data. `UpdateDutsGuids` rebuilds the type list (`_alTypes`) and the generated DUTs from
 * the application's compile context; both feed the textual and structured language model
 * generation. Several paths dereference `_metaObject`, so `MetaObject` has to be set before items
 * are added, removed or turned into types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Xml;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DataSourceObject.Obsolete;
using PELTELOR.ElreVia.DataSourceObject.CodeGeneration;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// The DataSourceSelection object containes the selection of the symbol configuration of a project or library.
    /// </summary>
    [TypeGuid("{18A10AA5-A282-4656-8236-43BD90BD0E8D}")]
    [StorageVersion("3.3.0.0")]
    public class DataSourceSelection : GenericObject2, IDataSourceSelection3, IDataSourceSelection2, IDataSourceSelection,
        IDataSource, ICompileNameInfoProvider, IDataSourceItemFactory, IStructuredLanguageModelContentProvider
    {
        #region Names (private class)

        /// <summary>
        /// String constants for this selection. Some of them are keys into `_lmGuids`; `GvlGuidKey`
        /// is the one `GetGlobalVarEntries` reads the GVL guid with.
        /// </summary>
        internal static class Names
        {
            public const string InitFb = "InitSelection";
            public const string InitFbItems = "InitItems";
            public const string InitFbMyInit = "Initialize";
            public const string InitFbMyInitDataSource = "InitializeDataSource";
            public const string InitFbGuidKey = "{0C68CD88-B665-4BE6-B607-22A3774EABEA}";
            public const string GvlGuidKey = "{26ED2FFD-51E0-45BD-9E1D-E73194175B0C}";
        }

        /// <summary>
        /// Tells `LanguageModelGuidHelper` which names get a language model guid: exactly four of
        /// the `Names` constants, leaving out `InitFb` and `InitFbItems`.
        /// </summary>
        private class DataSourceSelectionLMMEntryProvider : ILanguageModelGuidEntryProvider
        {
            public string[] EntryNames
            {
                get
                {
                    return new string[]
                    {
                        Names.InitFbGuidKey,
                        Names.InitFbMyInit,
                        Names.InitFbMyInitDataSource,
                        Names.GvlGuidKey
                    };
                }
            }
        }

        #endregion

        /// <summary>
        /// Root of the selection tree, and the only part of the item structure that is serialized.
        /// Its first child is treated as the application namespace item and its second as the
        /// symbol type root. Duplicating this object shares the tree by reference.
        /// </summary>
        [DefaultSerialization("DataSourceSelection")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        IDataSourceItem _sentinel;

        /// <summary>
        /// Type list rebuilt by `UpdateDutsGuids` from the compile context. When no compile context
        /// is available, it is the stored fallback that DUT generation works from.
        /// </summary>
        [DefaultSerialization("DataTypes")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        ArrayList _alTypes;

        /// <summary>
        /// Serialized helper that maps the entry names from `DataSourceSelectionLMMEntryProvider`
        /// to guids, read through `GetLanguageModelGuid` and `GetGlobalVarEntries`.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Reference)]
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("LMGuids")]
        LanguageModelGuidHelper _lmGuids = new LanguageModelGuidHelper(new DataSourceSelectionLMMEntryProvider());
        /// <summary>
        /// Path-to-item index over the tree, never serialized. `Count == 0` is taken to mean "not
        /// built", so callers rebuild it from `_sentinel` on first use. Once a path is present,
        /// later items with the same path are ignored.
        /// </summary>
        Hashtable _pathToItem = new Hashtable();
        /// <summary>
        /// Numbering state for `Common.GetNextDUTName`, passed by ref from `GetNextNormalName`. It
        /// restarts at 0 on each `UpdateDutsGuids` run.
        /// </summary>
        int _iDutNameCounter;
        IMetaObject _metaObject;
        /// <summary>
        /// Walk info of the most recent `AddItem` or `UpdateDutsGuids` run. It is reset to null
        /// first and only recreated when a compile context exists, so `CreateInstance` for
        /// variables can receive null.
        /// </summary>
        WalkCompileContextInfo _walkInfo2;

        /// <summary>
        /// Shared category under which `ErrorProcessing` stores its messages, created once per
        /// type.
        /// </summary>
        private static IMessageCategory s_BuildCategory = (IMessageCategory)ComponentManager.Singleton.CreateInstance(Guids.BuildMessageCategory);

        /// <summary>
        /// Set when `AfterDeserialize` converts a `DeviceDataSourceItem` root. The next
        /// `UpdateDutsGuids` that walks signatures then also refreshes address info, and clears the
        /// flag afterwards.
        /// </summary>
        bool _bUpdateAddressInfo = false;

        ///<summary>
        /// Constructs a DataSourceSelection object.
        ///</summary>
        public DataSourceSelection()
        {
        }

        /// <summary>
        /// Gets or sets the used data types.
        /// </summary>
        public ArrayList DataTypes
        {
            get { return _alTypes; }
            // Only code in this assembly can replace the list; other callers get read access.
            internal set { _alTypes = value; }
        }

        /// <summary>
        /// Adds an item.
        /// </summary>
        /// <param name="item">Item to be added.</param>
        /// <param name="originallyInsertedItem">The item which was originally inserted. Either it is the same as <paramref name="item"/> or it is a child of <paramref name="item"/>.</param>
        public void AddItem(IDataSourceItem item, IDataSourceItem originallyInsertedItem)
        {
            // An item without a parent is ignored: nothing is copied, indexed or extended.
            if (item.Parent != null)
            {
                if (_pathToItem.Count == 0)
                {
                    CreatePathToItemTable();
                }
                // The selection never holds the passed item itself. `AddItemToParent` duplicates
                // any missing ancestors and then the item, so the lookup by path below returns the
                // copy (or an entry that was already present).
                AddItemToParent(item.Parent, item);
                IDataSourceItem itemToAddExstensions = (IDataSourceItem)_pathToItem[item.Path];

                _walkInfo2 = null;
                // The root's first child is cast to `NamespacePathItem`; the cast throws if it is
                // another type.
                NamespacePathItem app = (NamespacePathItem)_sentinel.GetChild(0);
                // Without a compile context for the application no extensions are requested, and
                // `_walkInfo2` stays null.
                ICompileContext ccAppl = SystemInstances.LanguageModelMgr.GetCompileContext(app.Guid);
                if (ccAppl != null)
                {
                    _walkInfo2 = this.CreateWalkInfo(ccAppl, app.Guid);
                    // Provider bundles are collected from the added copy and from every one of its
                    // descendants that carries a `DataSourceExtensionProvider` attribute.
                    ICollection<DataSourceItemGuidBundle> colGuids = GetDataSourceExtensionProviderGuids(
                        itemToAddExstensions, _metaObject.ProjectHandle);
                    foreach (DataSourceItemGuidBundle bundle in colGuids)
                    {
                        // A guid that does not create an `IDataSourceExtensionProvider` is
                        // reported as a build error and skipped; the other bundles are still
                        // processed.
                        IDataSourceExtensionProvider provider = ComponentManager.Singleton.CreateInstance(
                            bundle.Guid) as IDataSourceExtensionProvider;
                        if (provider != null)
                        {
                            ICollection<IDataSourceItem> extendedItems =
                                provider.GetExtensionToAdd(ccAppl, bundle.ApplicationDataSourceItem, this, this, originallyInsertedItem);
                            foreach (IDataSourceItem itemExtension in extendedItems)
                            {
                                // This loop only indexes each returned item on its own
                                // (non-recursively); it does not attach the item to any parent.
                                this.AddItemToTable(itemExtension, false);
                            }
                        }
                        else
                        {
                            ErrorProcessing(string.Format(Strings.NoDataSourceExtensionProvider, bundle.Guid));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds an item.
        /// </summary>
        /// <param name="item">Item to be added.</param>
        public void AddItem(IDataSourceItem item)
        {
            this.AddItem(item, null);
        }

        /// <summary>
        /// Removes an item and its parent items if all child items are removed.
        /// </summary>
        /// <param name="item">Item to be removed.</param>
        public void RemoveItem(IDataSourceItem item)
        {
            if (_pathToItem.Count == 0)
            {
                CreatePathToItemTable();
            }
            // The item is looked up by path, so the argument may come from another tree. Only the
            // indexed copy in this selection is removed.
            IDataSourceItem itemToRemove = (IDataSourceItem)_pathToItem[item.Path];

            if (itemToRemove != null)
            {
                // Extension items are dropped before the item itself. Each extension leaves the
                // index with its subtree, and its parent chain is pruned upward while parents
                // become empty.
                ICollection<DataSourceItemGuidBundle> colBundles
                    = GetDataSourceExtensionProviderGuids(itemToRemove, _metaObject.ProjectHandle);
                foreach (DataSourceItemGuidBundle bundle in colBundles)
                {
                    IDataSourceExtensionProvider provider = ComponentManager.Singleton.CreateInstance(
                        bundle.Guid) as IDataSourceExtensionProvider;
                    if (provider != null)
                    {
                        ICollection<IDataSourceItem> extendedItemsToRemove =
                            provider.GetExtensionToRemove(bundle.ApplicationDataSourceItem);
                        foreach (IDataSourceItem extendedItemToRemove in extendedItemsToRemove)
                        {
                            IDataSourceItem extendedItemParent = extendedItemToRemove.Parent;
                            if (extendedItemParent != null)
                            {
                                RemoveItemFromTable(extendedItemToRemove, true);
                                extendedItemParent.RemoveItem(extendedItemToRemove);
                                if (extendedItemParent.ChildCount == 0)
                                {
                                    RemoveItemFromParent(extendedItemParent.Parent, extendedItemParent);
                                }
                            }
                        }
                    }
                    else
                    {
                        ErrorProcessing(string.Format(Strings.NoDataSourceExtensionProvider, bundle.Guid));
                    }
                }

                IDataSourceItem itemToRemoveParent = itemToRemove.Parent;
                // A null parent means `itemToRemove` is the root. The root is not detached; each
                // child goes through this method instead and takes the branch with a parent.
                if (itemToRemoveParent != null) // DataSourceSelection
                {
                    RemoveItemFromTable(itemToRemove, true);
                    itemToRemoveParent.RemoveItem(itemToRemove);
                    // Pruning continues up the chain until a parent still has children or the root
                    // is reached, since `RemoveItemFromParent` stops at a null parent.
                    if (itemToRemoveParent.ChildCount == 0) // DUT
                    {
                        RemoveItemFromParent(itemToRemoveParent.Parent, itemToRemoveParent);
                    }
                }
                else
                {
                    foreach (IDataSourceItem child in itemToRemove.GetItems())
                    {
                        RemoveItem(child);
                    }
                }
            }
            // If nothing is indexed any more, the root is emptied and re-indexed on its own, so
            // lookups still find the root path afterwards.
            if (_pathToItem.Count == 0)
            {
                // Am Ende imer ein Symbol für das Programm anzeigen.
                _sentinel.RemoveAllItems();
                AddItemToTable(_sentinel, false);
            }
        }

        /// <summary>
        /// Updates the items with new data from a data source provider.
        /// </summary>
        /// <param name="items">The new itmes from the data source provider</param>
        /// <param name="lstErrors">A list of Errors.</param>
        public void UpdateItems(IDataSourceItem[] items, List<string> lstErrors)
        {
            // With no provider items or no root, only the DUT and type data are refreshed (the
            // final call below).
            if (items != null && items.Length > 0 && _sentinel != null)
            {
                IDataSourceItem firstItem = items[0];
                // Only `items[0]` is passed to the database; any further entries in the array are
                // not read here.
                DataSourceProviderDatabase database = new DataSourceProviderDatabase(firstItem, lstErrors);

                List<KeyValuePair<IDataSourceItem, IDataSourceItem>> itemsToChange
                    = new List<KeyValuePair<IDataSourceItem, IDataSourceItem>>();
                // `CheckSelection` applies replacements for children in place. Only a replacement
                // of the root comes back at this level, and it swaps `_sentinel` itself.
                CheckSelection(database, _sentinel, itemsToChange);
                foreach (KeyValuePair<IDataSourceItem, IDataSourceItem> pair in itemsToChange)
                {
                    if (pair.Key == _sentinel)
                    {
                        _sentinel = pair.Value;
                    }
                }
                // Replaced items are new objects at the same paths, so the index is cleared and
                // rebuilt from the current root.
                _pathToItem.Clear();
                this.CreatePathToItemTable();
                // Parent links and DUT guids are rebuilt after the replacements are applied.
                this.UpdateAfterChanges();
                return;
            }
            this.UpdateDutsGuids();
        }

        /// <summary>
        /// Updates the items with new data from a data source provider.
        /// </summary>
        /// <param name="items">The new itmes from the data source provider</param>
        public void UpdateItems(IDataSourceItem[] items)
        {
            // No error list is passed along.
            this.UpdateItems(items, null);
        }

        /// <summary>
        /// Returns an IDataSouceItem with the path stPath.
        /// </summary>
        /// <param name="stPath">Path of the IDataSouceItem.</param>
        /// <returns>IDataSouceItem</returns>
        public IDataSourceItem FindItemByPath(string stPath)
        {
            if (_pathToItem.Count == 0)
            {
                CreatePathToItemTable();
            }
            // Returns null for an unknown path, because the `Hashtable` indexer yields null for a
            // missing key.
            return (IDataSourceItem)_pathToItem[stPath];
        }

        /// <summary>
        /// Gets the global variable entries to use by symbolic access.
        /// </summary>
        /// <param name="stGvl">Out, contains the name of the global variable list or null.</param>
        /// <param name="gvlGuid">Out, contains the guid of the GVL definition.</param>
        /// <param name="stVariables">Out, contains the variable names or null.</param>
        /// <param name="stTypes">Out, contains the variable types or null.</param>
        /// <returns>True, entries available otherwise false.</returns>
        public bool GetGlobalVarEntries(out string stGvl, out Guid gvlGuid, out string[] stVariables, out string[] stTypes)
        {
            // The assert only runs in debug builds; the type lookup for non-variable items
            // dereferences `_metaObject` either way.
            Debug.Assert(_metaObject != null);

            stGvl = null;
            stVariables = null;
            stTypes = null;
            gvlGuid = Guid.Empty;

            // Entries exist only when the root has children; otherwise all out values stay null or
            // empty and the result is false.
            if (_sentinel != null && _sentinel.ChildCount > 0)
            {
                IDataSourceItem[] items = _sentinel.GetItems();
                ArrayList alVariables = new ArrayList();
                ArrayList alTypes = new ArrayList();
                foreach (IDataSourceItem item in items)
                {
                    // The symbol type root holds type definitions, not variables, so it gets no
                    // entry.
                    if (item is SymbolTypeRootDataSourceItem)
                    {
                        continue;
                    }
                    alVariables.Add(item.Name);
                    // Each remaining item adds one name and one type, which keeps both arrays the
                    // same length and index-aligned. Variable items give their own type. Any other
                    // item gets a second-level function block name built from the meta object name
                    // and the item name.
                    if (item is IVariableDataSourceItem)
                    {
                        alTypes.Add(item.Type);
                    }
                    else
                    {
                        alTypes.Add(Common.Get2ndLevelFunctionBlockName(_metaObject.Name, item.Name, false));
                    }
                }
                // The GVL is named after the root item, and its guid comes from the language model
                // guid table.
                stGvl = _sentinel.Name;
                gvlGuid = _lmGuids[Names.GvlGuidKey];
                stVariables = new string[alVariables.Count];
                stTypes = new string[alTypes.Count];
                alVariables.CopyTo(stVariables);
                alTypes.CopyTo(stTypes);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The IMetaObject of the DataSourceSelection.
        /// </summary>
        public IMetaObject MetaObject
        {
            get { return _metaObject; }
            set { _metaObject = value; }
        }

        #region IDataSouceSelection2 Members

        /// <summary>
        /// Gets the items of the DataSouceSelection object.
        /// </summary>
        /// <param name="bStructuredView"></param>
        /// <returns></returns>
        public IDataSourceItem[] GetItems(bool bStructuredView)
        {
            // Returns an empty array when there is no root or the root has no children.
            if (_sentinel != null && _sentinel.ChildCount > 0)
            {
                if (bStructuredView)
                {
                    // The structured view is the root itself, returned as a single element with
                    // its whole tree.
                    return new IDataSourceItem[] { _sentinel };
                }

                // The flat view gathers leaf items under a temporary namespace item with an empty
                // guid. Only that item's children are returned, not the temporary item.
                IDataSourceItem rootItem = new NamespacePathItem(_sentinel.Name, _sentinel.QualifiedName, Guid.Empty);
                IDataSourceItem[] items = _sentinel.GetItems();
                foreach (IDataSourceItem item in items)
                {
                    // For example, root → App → Prog → {a, b} and App → c yields [a, b, c]: only
                    // items without children are collected.
                    CollectVariableItems(rootItem, item);
                }
                return rootItem.GetItems();
            }
            return new IDataSourceItem[0];
        }

        /// <summary>
        /// Generates the language model textual class source definition into an XmlWriter stream.
        /// </summary>
        /// <param name="xmlwriter"></param>
        /// <returns></returns>
        public bool AddLanguageModelSnippet(XmlWriter xmlwriter)
        {
            // Parent links are refreshed before textual generation, because generation may follow
            // `Parent` upward from items that were replaced or deserialized.
            if (_sentinel != null && _sentinel.ChildCount > 0 && _sentinel is NamespacePathItem)
            {
                this.UpdateParentLinks(_sentinel);
            }

            DataSourceSelectionCodeGeneration_Textual codegeneration
                = new DataSourceSelectionCodeGeneration_Textual(this, xmlwriter);
            return codegeneration.Generate();
        }

        /// <summary>
        /// Adds language model entries to the compile unit.
        /// </summary>
        /// <param name="languageModel">Compile unit instance where language model entries are to be added.</param>
        /// <param name="lmBuilder">Compile unit builder instance.</param>
        public void AddLanguageModelContent(
            ILanguageModel languageModel,
            ILanguageModelBuilder3 lmBuilder)
        {
            // Both arguments are required; a null throws before anything is generated.
            if (languageModel == null)
            { throw new ArgumentNullException("languageModel"); }
            if (lmBuilder == null)
            { throw new ArgumentNullException("lmBuilder"); }

            LanguageModelHelper lmHelper = new LanguageModelHelper(lmBuilder);
            LanguageModelContainer container = new LanguageModelContainer(languageModel, lmHelper);

            SelectionLanguageModel selectionCodeGeneration = new SelectionLanguageModel(this, container);
            selectionCodeGeneration.Generate();
        }

        #endregion

        /// <summary>
        /// Read-only access to the root for code in this assembly.
        /// </summary>
        internal IDataSourceItem _Sentinel
        {
            get { return _sentinel; }
        }

        /// <summary>
        /// Refreshes an IDataSourceItem with relevant symbol information from a data source provider.
        /// </summary>
        /// <param name="selectionItem">The DataSourceItem from the user selection.</param>
        /// <param name="providerItem">The DataSourceItem from a data source provider.</param>
        /// <param name="lstToReplace">A list of items to be replaced which do match.</param>
        private void RefreshItem(IDataSourceItem selectionItem, IDataSourceItem providerItem,
            List<KeyValuePair<IDataSourceItem, IDataSourceItem>> lstToReplace)
        {
            // A selection item that matches provider data is no longer invalid, whatever happens
            // next.
            if (selectionItem.HasAttribute(DataSourceItemAttributes.Invalid))
            {
                selectionItem.RemoveAttribute(DataSourceItemAttributes.Invalid);
            }
            // Only items that implement `ICompilerelevantUpdateable` are refreshed. Same runtime
            // type means an in-place update. A different type queues a replacement with a copy of
            // the provider item, which the caller swaps in.
            ICompilerelevantUpdateable updateable = selectionItem as ICompilerelevantUpdateable;
            if (updateable != null)
            {
                if (updateable.GetType() == providerItem.GetType())
                {
                    updateable.Update(providerItem);
                }
                else
                {
                    Debug.Assert(lstToReplace != null, "lstToReplace != null");
                    lstToReplace.Add(new KeyValuePair<IDataSourceItem, IDataSourceItem>(
                        selectionItem, providerItem.Duplicate()));
                }
            }
        }

        /// <summary>
        /// Matches each selection item against the provider, first by path and type, then by path
        /// alone. The path-only match is accepted only when both items are variable path items; the
        /// selection then adopts the provider's types. For example, selection `App.Prog.x` of type
        /// INT against provider `App.Prog.x` of type DINT fails the first lookup, passes the
        /// second, and is retyped to DINT. Any other miss marks the item `Invalid` with an empty
        /// value. Children are then checked recursively, each with its own replacement list.
        /// </summary>
        private void CheckSelection(DataSourceProviderDatabase database, IDataSourceItem item,
            List<KeyValuePair<IDataSourceItem, IDataSourceItem>> lstToReplace)
        {
            IDataSourceItem itemInProvider;
            if (database.TryGetByPathType(item.Path, item.Type, out itemInProvider))
            {
                RefreshItem(item, itemInProvider, lstToReplace);
            }
            else
            {
                bool bItemNotFound = true;
                if (database.TryGetByPath(item.Path, out itemInProvider))
                {
                    VariablePathItemBase varItem = item as VariablePathItemBase;
                    VariablePathItemBase varProviderItem = itemInProvider as VariablePathItemBase;
                    if (varItem != null && varProviderItem != null)
                    {
                        // selection has not the same type as the provider
                        varItem.SetTypes(varProviderItem.Type, varProviderItem.BaseType);
                        RefreshItem(item, itemInProvider, lstToReplace);
                        
                        bItemNotFound = false;
                    }
                }
                if (bItemNotFound)
                {
                    // Unmatched items stay in the tree and are only flagged; `RemoveInvalidItems`
                    // is what detaches them.
                    item.AddAttribute(DataSourceItemAttributes.Invalid, string.Empty);
                }
            }
            foreach (IDataSourceItem child in item.GetItems())
            {
                List<KeyValuePair<IDataSourceItem, IDataSourceItem>> lstChildToReplace =
                    new List<KeyValuePair<IDataSourceItem, IDataSourceItem>>();
                CheckSelection(database, child, lstChildToReplace);
                foreach (KeyValuePair<IDataSourceItem, IDataSourceItem> pair in lstChildToReplace)
                {
                    // Replacements are applied only when the parent is a `DataSourceItemBase`;
                    // otherwise the queued pairs are dropped. The old child is removed and the new
                    // one added through the parent's own methods, without touching `_pathToItem`.
                    DataSourceItemBase itemBase = item as DataSourceItemBase;
                    if (itemBase != null)
                    {
                        itemBase.RemoveItem(pair.Key);
                        itemBase.AddItem(pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Removes an item of type DataSourceItem from the item tree regarding to the DataSourceItemAttributes.Invalid
        /// attribute.
        /// </summary>
        /// <param name="item"></param>
        public void RemoveInvalidItems(IDataSourceItem item)
        {
            // An invalid item is detached together with its whole subtree, and its children are
            // not visited. A parentless item is never detached, even when invalid; only its
            // children are checked. This method edits the tree only and leaves `_pathToItem` as it
            // is.
            if (item.HasAttribute(DataSourceItemAttributes.Invalid) && item.Parent != null)
            {
                item.Parent.RemoveItem(item);
            }
            else
            {
                foreach (IDataSourceItem child in item.GetItems())
                {
                    this.RemoveInvalidItems(child);
                }
            }
        }

        /// <summary>
        /// Collects recursively the variable path items in the whole item tree.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="item"></param>
        private void CollectVariableItems(IDataSourceItem parent, IDataSourceItem item)
        {
            // VariableDataSourceItem
            if (item.ChildCount == 0)
            {
                // Items without children are collected; any item with children is only traversed
                // and never added itself.
                parent.AddItem(item);
            }
            else
            {
                IDataSourceItem[] children = item.GetItems();
                foreach (IDataSourceItem child in children)
                {
                    CollectVariableItems(parent, child);
                }
            }
        }

        /// <summary>
        /// Parent links first, so that DUT generation sees a consistent tree.
        /// </summary>
        private void UpdateAfterChanges()
        {
            this.UpdateParentLinks(_sentinel);
            this.UpdateDutsGuids();
        }

        /// <summary>
        /// Updates the ParentItem recursively.
        /// </summary>
        private void UpdateParentLinks(IDataSourceItem item)
        {
            // Every child's `Parent` is reset to the item it is stored under, top-down. This
            // applies however the child was attached, for example after deserialization or a
            // replacement.
            if (item.ChildCount > 0)
            {
                foreach (IDataSourceItem child in item.GetItems())
                {
                    child.Parent = item;
                    UpdateParentLinks(child);
                }
            }
        }

        /// <summary>
        /// Rebuilds `_alTypes` and the generated DUTs and enums from the application's signatures.
        /// The symbol type root is taken out of the tree while signatures are processed and put
        /// back before the DUTs are created.
        /// </summary>
        private void UpdateDutsGuids()
        {
            if (_sentinel != null && _sentinel.ChildCount > 0)
            {
                UpdateParentLinks(_sentinel);
                // Without a namespace item as the first child there is no application to work
                // from, so only the parent links are refreshed.
                if (_sentinel.GetChild(0) is NamespacePathItem == false)
                    return;
                NamespacePathItem entryApp = (NamespacePathItem)_sentinel.GetChild(0);
                // The second child is cast directly to `SymbolTypeRootDataSourceItem`; the null
                // check below covers the case where no type root is present.
                SymbolTypeRootDataSourceItem stRoot = (SymbolTypeRootDataSourceItem)_sentinel.GetChild(1);
                if (stRoot != null)
                {
                    _sentinel.RemoveItem(stRoot);
                }
                ICompileContext ccAppl = SystemInstances.LanguageModelMgr.GetCompileContext(entryApp.Guid);

                // With neither a compile context nor a stored type list there is nothing to
                // rebuild from, so the tree is restored and left unchanged.
                if (ccAppl == null && _alTypes == null)
                {
                    if (stRoot != null)
                    {
                        _sentinel.AddItem(stRoot);
                    }
                    return;
                }

                GeneratedTypeList uniqueList = new GeneratedTypeList();
                ArrayList alAddedItems = new System.Collections.ArrayList();

                // The existing type items seed the unique list by variable name, with their
                // `Selection` and `MovedInArrayList` flags reset. This only happens when a compile
                // context is there to add to them.
                if (stRoot != null && ccAppl != null)
                {
                    foreach (IDataSourceItem itemChild in stRoot.GetItems())
                    {
                        SymbolTypeItem type = (SymbolTypeItem)itemChild;
                        type.Selection = true;
                        type.MovedInArrayList = false;
                        uniqueList.AddType(type.VariableName, type);
                    }
                }

                _walkInfo2 = null;

                if (ccAppl != null)
                {
                    _walkInfo2 = this.CreateWalkInfo(ccAppl, entryApp.Guid);
                    WalkCompileContextInfo walkInfo = _walkInfo2;
                    ISignature[] signs = ccAppl.AllSignatures;
                    if (signs != null)
                    {
                        foreach (ISignature sign in signs)
                        {
                            try
                            {
                                // Only programs and common function blocks contribute items and
                                // types.
                                if (sign.POUType == Operator.Prog || sign.POUType == Operator.CommonFB)
                                {
                                    // Signatures with a `DataSource` attribute get an application
                                    // child even if the user never selected them.
                                    DataSourceSelection.AddAlwaysTransferredSignatureIfNecessary(entryApp, alAddedItems, walkInfo, sign);
                                    // Each application child is cast to `SignaturePathItem`. Any
                                    // exception for a signature, including a failed cast, lands in
                                    // the empty catch below and skips just that signature.
                                    foreach (IDataSourceItem child in entryApp.GetItems())
                                    {
                                        SignaturePathItem signItem = (SignaturePathItem)child;
                                        // A child marked both `Invalid` and `DataSource` is
                                        // detached from the application during the scan.
                                        if (signItem.HasAttribute(DataSourceItemAttributes.Invalid) && signItem.HasAttribute("DataSource"))
                                        {
                                            entryApp.RemoveItem(signItem);
                                        }
                                        // Names match case-insensitively. Address info is
                                        // refreshed only while `_bUpdateAddressInfo` is set; types
                                        // are always merged into the unique list.
                                        if (System.String.Compare(signItem.Name, sign.Name, System.StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            if (_bUpdateAddressInfo)
                                            {
                                                Common.UpdateDataSourceItems(signItem, walkInfo, sign, true, alAddedItems, false);
                                            }
                                            Common.AddTypes(sign, signItem, walkInfo, uniqueList, true);
                                        }
                                    }

                                }
                            }
                            catch
                            {
                            }
                        }
                        // The stored list and the flag change only when the signature array is
                        // non-null. A null array leaves `_alTypes` and `_bUpdateAddressInfo`
                        // untouched.
                        this._alTypes = uniqueList.GetAsTypeArrayList();
                        _bUpdateAddressInfo = false;
                    }
                }
                else
                {
                    // Reached only when there is no compile context. The early return above
                    // guarantees `_alTypes` is non-null here, so the stored types seed the list.
                    uniqueList.AddRangeIfNew(_alTypes);
                }

                if (stRoot != null)
                {
                    _sentinel.AddItem(stRoot);
                }
                {
                    // The working list holds the collected types plus one `SymbolTypeItem` per
                    // application child, named after it. Each carries the child's
                    // `OriginalDataSourceType` attribute and its other copied attributes.
                    ArrayList childTypes = uniqueList.GetAsTypeArrayList();
                    foreach (IDataSourceItem application in entryApp.GetItems())
                    {
                        SymbolTypeItem type = new SymbolTypeItem();
                        type.Name = application.Name;
                        if (application.HasAttribute("OriginalDataSourceType"))
                        {
                            type.AddAttribute("OriginalDataSourceType", 
                                application.GetAttributeValue("OriginalDataSourceType"));
                        }
                        if (type != null && application is DataSourceItemBase)
                        {
                            AttributesTransferrer.CopyAttributes(type, (DataSourceItemBase)application);
                        }
                        childTypes.Add(type);
                    }

                    // The counter restarts here, so DUT name numbering is reproducible on each
                    // rebuild.
                    _iDutNameCounter = 0;
                    {
                        // Every non-variable root child, such as the application namespace and the
                        // type root, gets a DUT with its original type name.
                        ChildTypesDutCollection collection = new ChildTypesDutCollection();
                        foreach (IDataSourceItem item in _sentinel.GetItems())
                        {
                            if (item is IVariableDataSourceItem == false)
                            {
                                collection.CreateDut(item, this, true, item.Type, _metaObject, childTypes, _metaObject.Name, _sentinel);
                            }
                        }
                        // Struct types and enums are then generated without the original name.
                        // Types with an empty `Type` are skipped. Enums are created only with at
                        // least one member and only when the compiler version in use is at least
                        // 3.2.0.4.
                        foreach (SymbolTypeItem type in childTypes)
                        {
                            if (string.IsNullOrEmpty(type.Type) == false)
                            {
                                if (type.TypeClass == TypeClass.Struct)
                                {
                                    collection.CreateDut(type, this, false, type.Type, _metaObject, childTypes, _metaObject.Name, _sentinel);
                                }
                                else if (type.TypeClass == TypeClass.Enum &&
                                    Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 2, 0, 4) &&
                                    type.ChildCount > 0)
                                {
                                    collection.CreateEnum(type, this, type.Type, _metaObject, childTypes, _metaObject.Name);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the recursive collector in a new list, which is empty when no item in the subtree
        /// names a provider.
        /// </summary>
        private ICollection<DataSourceItemGuidBundle> GetDataSourceExtensionProviderGuids(
            IDataSourceItem dataSourceItem, int iProjectHandle)
        {
            List<DataSourceItemGuidBundle> colGuids = new List<DataSourceItemGuidBundle>();

            this.GetDataSourceExtensionProviderGuids(dataSourceItem, iProjectHandle, colGuids);
            return colGuids;
        }

        /// <summary>
        /// Visits the item and then all of its descendants. Each visited item whose
        /// `DataSourceExtensionProvider` attribute parses as a non-empty guid adds one bundle;
        /// children are visited even when the item itself adds nothing.
        /// </summary>
        private void GetDataSourceExtensionProviderGuids(
            IDataSourceItem dataSourceItem, int iProjectHandle, ICollection<DataSourceItemGuidBundle> result)
        {
            if (dataSourceItem.HasAttribute("DataSourceExtensionProvider"))
            {
                string stGuid = dataSourceItem.GetAttributeValue("DataSourceExtensionProvider");
                if (!string.IsNullOrEmpty(stGuid))
                {
                    // The attribute value is expected without braces; they are added before
                    // parsing.
                    string stGuid2 = string.Format("{{{0}}}", stGuid);
                    Guid extensionGuid = Guid.Empty;
                    try
                    {
                        extensionGuid = new Guid(stGuid2);
                    }
                    catch
                    {
                        // An unparsable value is reported as a build error. The guid stays empty,
                        // so no bundle is added for this item.
                        ErrorProcessing(string.Format(Strings.NoValidGuid, stGuid, "DataSourceExtensionProvider"));
                    }
                    if (!Guid.Empty.Equals(extensionGuid))
                    {
                        // The bundle pairs the provider guid with the nearest item, this one or an
                        // ancestor, whose guid names an application object.
                        IDataSourceItem applDataSourceItem = this.GetApplicationDataSourceItem(
                            dataSourceItem, iProjectHandle);
                        result.Add(new DataSourceItemGuidBundle(extensionGuid, applDataSourceItem));
                    }
                }
            }
            foreach (IDataSourceItem child in dataSourceItem.GetItems())
            {
                GetDataSourceExtensionProviderGuids(child, iProjectHandle, result);
            }
        }
        /// <summary>
        /// Writes the error message into the message store.
        /// </summary>
        private void ErrorProcessing(string stErrMsg)
        {
            // Errors are stored in the build category with `Error` severity and are not thrown.
            SystemInstances.MessageStorage.AddMessage(
                s_BuildCategory, new Message(stErrMsg, Severity.Error));
        }

        /// <summary>
        /// Find the next DataSourceItem which has as guid an application object.
        /// </summary>
        /// <param name="dataSourceItem"></param>
        /// <param name="iProjectHandle"></param>
        /// <returns></returns>
        private IDataSourceItem GetApplicationDataSourceItem(
            IDataSourceItem dataSourceItem, int iProjectHandle)
        {
            // Walks from the item up through `Parent` to the first item whose non-empty guid
            // resolves to an `IApplicationObject` in the project. Returns null when no such
            // ancestor exists.
            IDataSourceItem item = null;
            Guid emptyGuid = Guid.Empty;
            if (!emptyGuid.Equals(dataSourceItem.Guid))
            {
                IMetaObjectStub metaObject;
                try
                {
                    // Only `InvalidObjectGuidException` is caught here; other exceptions from the
                    // object manager propagate to the caller.
                    metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(
                        iProjectHandle, dataSourceItem.Guid);
                    if (typeof(IApplicationObject).IsAssignableFrom(metaObject.ObjectType))
                    {
                        item = dataSourceItem;
                    }
                }
                catch (InvalidObjectGuidException)
                {
                    // An unknown object guid is no error at this point
                }
            }
            if (item == null && dataSourceItem.Parent != null)
            {
                item = GetApplicationDataSourceItem(dataSourceItem.Parent, iProjectHandle);
            }
            return item;
        }

        internal static void AddAlwaysTransferredSignatureIfNecessary(NamespacePathItem entryApp, 
            ArrayList alAddedItems, WalkCompileContextInfo walkInfo, ISignature sign)
        {
            Debug.Assert(entryApp != null);
            Debug.Assert(alAddedItems != null);
            Debug.Assert(walkInfo != null);
            Debug.Assert(sign != null);

            // Signatures without a `DataSource` attribute are never added here.
            if (sign.HasAttribute("DataSource"))
            {
                bool bFound = false;
                // The name is compared against every application child, ignoring case. One match
                // is enough to skip adding, and each child must be a `SignaturePathItem` or the
                // cast throws.
                foreach (IDataSourceItem child in entryApp.GetItems())
                {
                    SignaturePathItem signItem = (SignaturePathItem)child;
                    if (System.String.Compare(signItem.Name, sign.Name, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        bFound = true;
                    }
                }
                if (!bFound)
                {
                    // The missing signature is added under the application, with the last flag set
                    // to true.
                    Common.UpdateDataSourceItems(entryApp, walkInfo, sign, true, alAddedItems, true);
                }
            }
        }

        internal WalkCompileContextInfo CreateWalkInfo(
            ICompileContext ccAppl, Guid gdUsingApplication)
        {
            // `_metaObject` must already be set, because its project handle and object guid give
            // the application guid.
            Debug.Assert(ccAppl != null);

            Guid appGuid = Common.GetApplicationGuid(this._metaObject.ProjectHandle, this._metaObject.ObjectGuid);
            return new WalkCompileContextInfo(ccAppl, appGuid, gdUsingApplication);
        }

        /// <summary>
        /// Converts a DeviceDataSourceItem to a NamespacePathItem like.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private IDataSourceItem MapToNewSymbolicItems(IDataSourceItem item)
        {
            // Converts a tree rooted at a `DeviceDataSourceItem` into path items. Device and
            // application items become namespace items. A signature directly under an application
            // becomes a signature item. Other signatures, arrays and variables become volatile
            // variable items; variables also keep their access right. Branch order matters: the
            // application-parent check has to come before the plain signature case.
            IDataSourceItem mappedItem = null;
            if (item is DeviceDataSourceItem || item is ApplicationDataSourceItem)
            {
                mappedItem = new NamespacePathItem(item.Name, item.QualifiedName, item.Guid);
            }
            else if (item is SignatureDataSourceItem && item.Parent is ApplicationDataSourceItem)
            {
                mappedItem = new SignaturePathItem(item.Name, item.QualifiedName, item.Guid, item.Type, (Icon)item.Icon);
            }
            else if (item is SignatureDataSourceItem)
            {
                mappedItem = new VolatileVariablePathItem(item.Name, item.QualifiedName, (Icon)item.Icon);
            }
            else if (item is ArrayDataSourceItem)
            {
                mappedItem = new VolatileVariablePathItem(item.Name, item.QualifiedName, (Icon)item.Icon);
            }
            else if (item is VariableDataSourceItem)
            {
                mappedItem = new VolatileVariablePathItem(item.Name, item.QualifiedName, (Icon)item.Icon);
                ((VolatileVariablePathItem)mappedItem).AccessRight = ((VariableDataSourceItem)item).AccessRight;
            }
            // Volatile variable items are always leaves, so children are mapped only below
            // namespace and signature items. An unmatched item type maps to null.
            if (mappedItem != null && (!(mappedItem is VolatileVariablePathItem)))
            {
                foreach (IDataSourceItem child in item.GetItems())
                {
                    mappedItem.AddItem(this.MapToNewSymbolicItems(child));
                }
            }
            return mappedItem;
        }

        /// <summary>
        /// Creates the PathToItem table and replots a DeviceDataSourceItem.
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();

            // A root of type `DeviceDataSourceItem` is converted, and the flag makes the next DUT
            // update refresh address info.
            if (this._sentinel != null && this._sentinel is DeviceDataSourceItem)
            {
                _bUpdateAddressInfo = true;
                _sentinel = this.MapToNewSymbolicItems(_sentinel);
            }
            // The index is built after any conversion, so it holds the converted items.
            this.CreatePathToItemTable();
        }

        internal bool UpdateAddressInfo
        {
            get { return _bUpdateAddressInfo; }
            set { _bUpdateAddressInfo = value; }
        }
 
        /// <summary>
        /// Creates a table with the path as key and the item as value.
        /// </summary>
        private void CreatePathToItemTable()
        {
            // Indexes the whole tree from the root. When paths repeat, the first item found keeps
            // the entry.
            if (_sentinel != null)
            {
                this.AddItemToTable(_sentinel, true);
            }
        }

        private void AddItemToTable(IDataSourceItem item, bool bRecursive)
        {
            if (!_pathToItem.ContainsKey(item.Path))
            {
                _pathToItem.Add(item.Path, item);
            }
            if (bRecursive)
            {
                foreach (IDataSourceItem child in item.GetItems())
                {
                    AddItemToTable(child, bRecursive);
                }
            }
        }

        /// <summary>
        /// Children leave the index before their parent; paths that are not indexed are ignored.
        /// </summary>
        private void RemoveItemFromTable(IDataSourceItem item, bool bRecursive)
        {
            if (bRecursive)
            {
                foreach (IDataSourceItem child in item.GetItems())
                {
                    RemoveItemFromTable(child, bRecursive);
                }
            }
            if (_pathToItem.ContainsKey(item.Path))
            {
                _pathToItem.Remove(item.Path);
            }
        }

        /// <summary>
        /// Copies `item` under the copy of its parent, creating the copied ancestor chain top-down
        /// if needed. The first top-level parent seen when there is no root becomes the root, as a
        /// duplicate.
        /// </summary>
        private void AddItemToParent(IDataSourceItem parent, IDataSourceItem item)
        {
            if (parent.Parent == null && _sentinel == null)
            {
                _sentinel = (IDataSourceItem)parent.Duplicate();
                this.AddItemToTable(_sentinel, false);
            }

            IDataSourceItem itemAdded = (IDataSourceItem)_pathToItem[parent.Path];
            // A parent missing from the selection is added under its own parent first,
            // recursively, then looked up again. If it still is not found, nothing is added.
            if (itemAdded == null)
            {
                AddItemToParent(parent.Parent, parent);
                itemAdded = (IDataSourceItem)_pathToItem[parent.Path];
            }

            if (itemAdded != null)
            {
                IDataSourceItem child = (IDataSourceItem)_pathToItem[item.Path];
                // An item whose path is already indexed is left as it is, so adding an item twice
                // adds no copy.
                if (child == null)
                {
                    IDataSourceItem itemToAdd = (IDataSourceItem)item.Duplicate();
                    // Under a type item, the copy is placed to follow the provider's child order.
                    // For example, provider children [a, b, c] and selection children [a, c]:
                    // adding b gives `myIndex` 1. At i = 0, a has index 0, which is not greater.
                    // At i = 1, c has index 2, so b is inserted at position 1, giving [a, b, c].
                    // If no later sibling is found, the copy is appended.
                    if (itemAdded is SymbolTypeItem)
                    {
                        SymbolTypeItem type = itemAdded as SymbolTypeItem;
                        IDataSourceItem[] parentsChilds = item.Parent.GetItems();
                        int myIndex = 0;
                        for (int childsIndex = 0; childsIndex < parentsChilds.Length; childsIndex++)
                        {
                            if (String.Compare(parentsChilds[childsIndex].Name, item.Name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                myIndex = childsIndex;
                                break;
                            }
                        }

                        IDataSourceItem[] childs = itemAdded.GetItems();
                        int childIndex = 0;
                        bool added = false;
                        for (int i = 0; i < childs.Length; i++)
                        {
                            for (int childsIndex = 0; childsIndex < parentsChilds.Length; childsIndex++)
                            {
                                if (String.Compare(childs[i].Name, parentsChilds[childsIndex].Name, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    childIndex = childsIndex;
                                    break;
                                }
                            }
                            if (childIndex > myIndex)
                            {
                                added = true;
                                type.InsertItem(i, itemToAdd);
                                break;
                            }
                        }
                        if (added == false)
                        {
                            itemAdded.AddItem(itemToAdd);
                        }
                    }
                    else
                        itemAdded.AddItem(itemToAdd);
                    
                    // Only the new copy is indexed, not children it may have been duplicated with.
                    this.AddItemToTable(itemToAdd, false);
                }
            }
        }

        /// <summary>
        /// Removes the item's subtree from the index and detaches it, then detaches ancestors that
        /// become empty. It stops at a null parent, so the root is never detached.
        /// </summary>
        private void RemoveItemFromParent(IDataSourceItem parent, IDataSourceItem item)
        {
            if (parent != null)
            {
                RemoveItemFromTable(item, true);
                parent.RemoveItem(item);
                if (parent.ChildCount == 0)
                {
                    RemoveItemFromParent(parent.Parent, parent);
                }
            }
        }

        #region ICreationUtilities Members

        /// <summary>
        /// Calculates the next DUT name for a child item.
        /// </summary>
        /// <param name="stBaseName">Name of the child item.</param>
        /// <param name="bOriginalType"></param>
        /// <returns></returns>
        public string GetNextNormalName(string stBaseName, bool bOriginalType)
        {
            // An original type name keeps its text with dots replaced, e.g. "App.Prog" becomes
            // "App_Prog". Any other name is numbered through `_iDutNameCounter`.
            if (bOriginalType)
            {
                return stBaseName.Replace('.', '_');
            }
            return Common.GetNextDUTName(_metaObject.Name, stBaseName, bOriginalType, ref this._iDutNameCounter);
        }

        public string Get2ndLevelName(string stObjectName, string stBaseName, bool bForceOld)
        {
            return Common.Get2ndLevelFunctionBlockName(stObjectName, stBaseName, bForceOld);
        }
        #endregion
        #region IDataSourceItemGuidProvider Members

        /// <summary>
        /// Looks up the guid stored under `stName` in `_lmGuids`.
        /// </summary>
        public Guid GetLanguageModelGuid(string stName)
        {
            return _lmGuids[stName];
        }

        #endregion
        
        #region IDataSourceItemFactory Members

        /// <summary>
        /// Builds the path as parent path plus "." plus the signature's `OrgName` (e.g. "App" and
        /// "Prog" give "App.Prog") and attaches the new item to the parent. It is not added to
        /// `_pathToItem`.
        /// </summary>
        public IDataSourceItem CreateInstance(IDataSourceItem parentItem, ISignature signature)
        {
            // It is assumed that the parent has the correct path
            string path = string.Format("{0}.{1}", parentItem.Path, signature.OrgName);
            SignaturePathItem item = new SignaturePathItem(signature, signature.OrgName, path, signature.ObjectGuid);

            parentItem.AddItem(item);
            return item;
        }

        public IDataSourceItem CreateInstance(IDataSourceItem parentItem, ISignature signature, IVariable variable)
        {
            // It is assumed that the parent has the correct path
            string path = string.Format("{0}.{1}", parentItem.Path, variable.OrgName);

            // Address info is optional: any failure looking up the variable reference leaves it
            // null, and the item is still created.
            IVarRef varRef = null;
            IAddressInfo addressInfo = null;
            try
            {
                varRef = SystemInstances.LanguageModelMgr.GetVarReference(path);
                addressInfo = varRef.AddressInfo;
            }
            catch
            { }
            // `_walkInfo2` comes from the last walk-info creation and is null when no compile
            // context was found.
            VolatileVariablePathItem item = new VolatileVariablePathItem(_walkInfo2, signature, variable, variable.OrgName, path, addressInfo);

            parentItem.AddItem(item);
            return item;
        }
        #endregion
    }
}
