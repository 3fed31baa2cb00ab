/*
 * Rebuilds the selection of a PLC datasource object so that it holds the items an HMI
 * visualization references, then sets how the datasource reaches the PLC. CreateDatasource creates
 * and registers a new datasource object and then calls ConfigureDatasource. ConfigureDatasource
 * works on the datasource inside a modification delegate: it finds the application and data-type
 * root items, empties the selection, adds the signature and variable items gathered by the
 * expression collectors (plus the alarm configuration item when flagged), refreshes the selection,
 * and finally assigns address, scan and login settings. Name lookups go through two small indexes:
 * one over the application's children with ambiguous names dropped, and one over data types
 * grouped by library. Problems with single items become error messages and are skipped; missing
 * roots or missing interfaces abort with HMIBuildFatalException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DataSourceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    /// <summary>
    /// Keeps only its constructor arguments as state, and every method reads them.
    /// </summary>
    class HMIDataSourceBuilder
    {
        HMIProjectAnalyzer _analyzer;
        int _nProjectHandle;
        HMIExpressionsCollector _exprCollector;
        IHMIVisualizationObject _hmi;
        MessageHelper _msgHelper;
        /// <summary>
        /// When true, AddItemsToDataSource also searches the provider tree for the alarm GVL item.
        /// </summary>
        private bool _bAlarmElementInVisuFound;
        private bool _bUnitConversionFound;
        /// <summary>
        /// Read only when _bUnitConversionFound is true; its signatures are added the same way as
        /// those of _exprCollector.
        /// </summary>
        private HMIExpressionsCollector _UnitConversionExprCollector;

        /// <summary>
        /// Only hmi, analyzer, msgHelper and exprCollector are asserted non-null;
        /// UnitConversionExprCollector is dereferenced only when bUnitConversionFound is true.
        /// </summary>
        public HMIDataSourceBuilder(
            int nProjectHandle, IHMIVisualizationObject hmi, HMIProjectAnalyzer analyzer, 
            MessageHelper msgHelper, HMIExpressionsCollector exprCollector,
            bool bAlarmElementInVisuFound, bool bUnitConversionFound, HMIExpressionsCollector UnitConversionExprCollector)
        {
            Debug.Assert(hmi != null, "hmi != null");
            Debug.Assert(analyzer != null, "analyzer != null");
            Debug.Assert(msgHelper != null, "msgHelper != null");
            Debug.Assert(exprCollector != null, "exprCollector != null");
            _nProjectHandle = nProjectHandle;
            _analyzer = analyzer;
            _msgHelper = msgHelper;
            _exprCollector = exprCollector;
            _hmi = hmi;
            _bAlarmElementInVisuFound = bAlarmElementInVisuFound;
            _bUnitConversionFound = bUnitConversionFound;
            _UnitConversionExprCollector = UnitConversionExprCollector;
			}
			
        public void ConfigureDatasource()
        {
            // Every change below happens inside the delegate that HelpModification hands the
            // datasource to. That delegate is keyed by the analyzer's datasource guid, so the
            // clearing, the additions and the communication settings all act on that one object.
            HMIUtilities.HelpModification(_nProjectHandle, _analyzer.DatasourceInfo.ObjectGuid, delegate(IDataSourceObject dso)
            {
                IPlcDataSourceProvider provider = dso.Provider as IPlcDataSourceProvider;
                if (provider == null)
                    throw new HMIBuildFatalException("No or unexpected type of datasource provider");

                IDataSourceItem itemApp, itemDataTypes;
                FindRootItems(provider, _analyzer.SourceApplication,
                    out itemApp, out itemDataTypes);
                // The application item is matched by the source application's guid, and the
                // data-type item by the name "DataTypes"; either one missing stops the build.
                if (itemApp == null)
                    throw new HMIBuildFatalException("The application item of the datasource was not found!");
                if (itemDataTypes == null)
                    throw new HMIBuildFatalException("The datatypes item of the datasource was not found!");

                // Clearing first makes the result depend only on the current references; items
                // selected by an earlier build that are no longer used would otherwise stay in the
                // selection.
                ClearDataSourceSelection(dso.Selection);
                AddItemsToDataSource(dso.Selection, itemApp, itemDataTypes, provider);

                // The selection is refreshed once, after every item has been added, and
                // communication is assigned last, when the item set is final.
                dso.Selection.UpdateItems(null);
                AssignCommunication(dso);
            });
        }

        /// <summary>
        /// Adds one item per referenced POU or data type, followed by one item per referenced
        /// variable beneath it. Functions and function blocks are looked up by name among the
        /// application item's children. Every other POU type is looked up by library path and name
        /// among the data-type children. The same steps run again for the unit conversion
        /// collector.
        /// </summary>
        void AddItemsToDataSource(IDataSourceSelection dataSourceSelection, IDataSourceItem appItem, IDataSourceItem datatypesItem,
            IPlcDataSourceProvider provider)
        {
            // Both indexes are built once and reused for every signature of both collectors.
            DataSourceItems itemsSign = new DataSourceItems(appItem);
            DataSourceItemsLibraryAware itemsDatatype = new DataSourceItemsLibraryAware(datatypesItem);
            // One compile context resolves every signature reference in both loops.
            ICompileContext comcon = _analyzer.GetCompileInformation();
            Debug.Assert(comcon != null, "comcon != null");

            foreach (HMISignatureRef sref in _exprCollector.GetSignatures())
            {
                ISignature sign = sref.GetSignature(comcon);
                Debug.Assert(sign != null, "sign != null");

                // A signature carrying both attributes with OriginalDataSourceType "duplicate" is
                // skipped before any lookup, so it produces neither an item nor a message.
                if (sign.HasAttribute("DataSource")
                    && sign.HasAttribute("OriginalDataSourceType")
                    && sign.GetAttributeValue("OriginalDataSourceType") == "duplicate")
                {
                    // can only be the one object that was added by the DS object to avoid POU name clashes
                    // should NOT be added to the Webvisu DS
                    continue;
                }

                IDataSourceItem itemSign;
                if (sign.POUType == Operator.FUNCTION || sign.POUType == Operator.FUNCTION_BLOCK)
                {
                    // A name that occurs more than once among the application's children is
                    // dropped from the index, so it yields an error message rather than an
                    // arbitrary pick. For example, two children named FB_Motor and fb_motor make
                    // IsAmbigous true, because the comparison ignores case.
                    if (itemsSign.IsAmbigous(sign.Name))
                    {
                        // due to ambigous ordering we don't know which one to add
                        _msgHelper.AddMessage(_hmi, string.Format(HMIMessages.AmbigousDatasourceItems, sign.OrgName), Core.Messages.Severity.Error);
                        continue;
                    }
                    itemSign = itemsSign.GetItem(sign.Name);
                }
                else
                {
                    // LibraryPath selects the per-library group; if no group exists for that
                    // library, the lookup falls back to the group of items that have no library
                    // id.
                    itemSign = itemsDatatype.GetItem(sign.LibraryPath, sign.Name);
                }
                if (itemSign != null)
                {
                    // The signature item is added before its variables. The variables are looked
                    // up only among that item's own children, so same-named variables of different
                    // POUs do not clash.
                    dataSourceSelection.AddItem(itemSign);
                    // item for signature found, now add items for variables
                    DataSourceItems itemsVar = new DataSourceItems(itemSign);
                    foreach (HMIVariableRef vref in sref.GetVariables())
                    {
                        IVariable var = vref.GetVariable(sign);
                        Debug.Assert(var != null, "var != null");
                        // A duplicate variable name is caught only by this assertion; without it,
                        // GetItem returns null for the ambiguous name and the case is reported
                        // below as not found.
                        Debug.Assert(!itemsVar.IsAmbigous(var.Name), "!itemsSign.IsAmbigous(var.Name)");

                        var itemvar = itemsVar.GetItem(var.Name);
                        if (itemvar != null)
                        {
                            dataSourceSelection.AddItem(itemvar);
                        }
                        else
                        {
                            // A missing variable item is reported, but the remaining variables of
                            // the same signature are still processed.
                            _msgHelper.AddMessage(_hmi, string.Format("Internal Error: variable item '{0}' not found", var.Name), Core.Messages.Severity.Error);
                        }
                    }
                }
                else
                {
                    // An unresolved signature also skips all of its variables, since they are
                    // searched only under the signature item.
                    _msgHelper.AddMessage(_hmi, string.Format("Internal Error: signature item '{0}' not found", sign.OrgName), Core.Messages.Severity.Error);
                }
            }

            if (_bAlarmElementInVisuFound)
            {
                // The alarm item is searched from the provider's root items rather than from the
                // application item, so it is found anywhere in the tree.
                IDataSourceItem[] rootitems = provider.GetItems(true, true);
                IDataSourceItem itemGVLAlm = FindAlarmConfigurationItem(rootitems);
                if (itemGVLAlm != null)
                {
                    // When the selection supports IDataSourceSelection3, the item goes through its
                    // two-argument AddItem with the same item passed twice; otherwise the plain
                    // AddItem is used.
                    IDataSourceSelection3 selection2 = dataSourceSelection as IDataSourceSelection3;
                    if (selection2 == null)
                        dataSourceSelection.AddItem(itemGVLAlm);
                    else
                        selection2.AddItem(itemGVLAlm, itemGVLAlm);
                }
            }

            if (_bUnitConversionFound)
            {
                // Same lookup and reporting as the main loop, except that signatures marked as
                // duplicate are not filtered out here.
                foreach (var sref in _UnitConversionExprCollector.GetSignatures())
                {
                    ISignature sign = sref.GetSignature(comcon);
                    Debug.Assert(sign != null, "sign != null");
                    IDataSourceItem itemSign;

                    if (sign.POUType == Operator.FUNCTION || sign.POUType == Operator.FUNCTION_BLOCK)
                    {
                        if (itemsSign.IsAmbigous(sign.Name))
                        {
                            // due to ambigous ordering we don't know which one to add
                            _msgHelper.AddMessage(_hmi, string.Format(HMIMessages.AmbigousDatasourceItems, sign.OrgName), Core.Messages.Severity.Error);
                            continue;
                        }
                        itemSign = itemsSign.GetItem(sign.Name);
                    }
                    else
                    {
                        itemSign = itemsDatatype.GetItem(sign.LibraryPath, sign.Name);
                    }

                    if (itemSign != null)
                    {
						            dataSourceSelection.AddItem(itemSign);
                        DataSourceItems itemsVar = new DataSourceItems(itemSign);
                        foreach (HMIVariableRef vref in sref.GetVariables())
                        {
                            IVariable var = vref.GetVariable(sign);
                            Debug.Assert(var != null, "var != null");
                            Debug.Assert(!itemsVar.IsAmbigous(var.Name), "!itemsSign.IsAmbigous(var.Name)");

                            var itemvar = itemsVar.GetItem(var.Name);
                            if (itemvar != null)
                            {
                                dataSourceSelection.AddItem(itemvar);
                            }
                            else
                            {
                                _msgHelper.AddMessage(_hmi, string.Format("Internal Error: variable item '{0}' not found", var.Name), Core.Messages.Severity.Error);
                            }
                        }
                    }
                    else
                    {
                        _msgHelper.AddMessage(_hmi, string.Format("Internal Error: signature item '{0}' not found", sign.OrgName), Core.Messages.Severity.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Requires the provider to offer IDataSourceProvider2, and its communication object to
        /// offer both IPlcDataSourceCommunication2 and IDataSourceCommunicationWithCredentials; any
        /// missing interface aborts the build. Address or scan settings are applied first, then
        /// login settings.
        /// </summary>
        void AssignCommunication(IDataSourceObject dso)
        {
            Debug.Assert(dso != null, "dso != null");

            IDataSourceProvider2 prov2 = dso.Provider as IDataSourceProvider2;
            if (prov2 == null)
                throw new HMIBuildFatalException("Unexpected type of datasource provider");

            IPlcDataSourceCommunication2 comm2 = prov2.Communication as IPlcDataSourceCommunication2;
            if (comm2 == null)
                throw new HMIBuildFatalException("Required interface IPlcDataSourceCommunication2 not implemented");

            // ConnectPlc uses an explicit address; every other communication type is treated as a
            // network scan.
            if (_hmi.HMI2PlcCommunicationSettings.CommunicationType == HMISourceCommunicationType.ConnectPlc)
            {
                comm2.AddressDerivationType = PlcCommAddressDerivation.Explicit;
                // An existing address is kept. Only an empty one is filled from the source device,
                // and it stays empty if SafeGetDeviceCommAddress returns null.
                if (string.IsNullOrEmpty(prov2.Communication.Address))
                {
                    string stAddr = HMIUtilities.SafeGetDeviceCommAddress(_nProjectHandle, _analyzer.SourceDevice);
                    if (stAddr != null)
                        prov2.Communication.Address = stAddr;
                }
            }
            else
            {
                comm2.AddressDerivationType = PlcCommAddressDerivation.Scanned;
                HMISourceCommunicationNetworkScanSettings scanSettings = _hmi.HMI2PlcCommunicationSettings.ScanSettings as HMISourceCommunicationNetworkScanSettings;
                // Scan settings are copied field by field; the cast keeps the numeric value, so
                // the flags carry over by value into the provider's flag enum.
                comm2.NetworkScanFlags = (PlcCommNetworkScanSearchTypeFlags)scanSettings.ScanFlags;
                comm2.NetworkScanNodeName = scanSettings.PlcName;
                comm2.NetworkScanTargetType = scanSettings.PlcTargetTypeAsInt;
                comm2.NetworkScanTargetId = scanSettings.PlcTargetId;
                comm2.NetworkScanTargetVersion = scanSettings.PlcTargetVersion;
                comm2.NetworkScanChildOf = scanSettings.PlcChildOf;
            }

            IDataSourceCommunicationWithCredentials commCred = prov2.Communication as IDataSourceCommunicationWithCredentials;
            if (commCred == null)
                throw new HMIBuildFatalException("Unexpected type of datasource communication settings. Login settings cannot be assigned");
            // Anonymous, Default (mapped to the runtime login) and Explicit are handled, and only
            // Explicit copies a username and password; any other login type leaves LoginType as it
            // was.
            switch (_hmi.HMI2PlcCommunicationSettings.LoginSettings.LoginType)
            {
                case HMISourceCommunicationLoginType.Anonymous:
                    commCred.LoginType = LoginType.Anonymous;
                    break;
                case HMISourceCommunicationLoginType.Default:
                    commCred.LoginType = LoginType.Runtime;
                    break;
                case HMISourceCommunicationLoginType.Explicit:
                    commCred.LoginType = LoginType.Explicit;
                    commCred.Username = _hmi.HMI2PlcCommunicationSettings.LoginSettings.Credentials.Username;
                    commCred.Password = _hmi.HMI2PlcCommunicationSettings.LoginSettings.Credentials.Password;
                    break;
            }
        }

        /// <summary>
        /// Creates a standard-PLC datasource for the source application and adds it under the
        /// dataserver object, using the datasource guid the analyzer already holds. It then
        /// notifies the factory and configures the object, because ConfigureDatasource looks the
        /// object up by that guid.
        /// </summary>
        internal void CreateDatasource()
        {
            IObjectFactory factory = (IObjectFactory)(Core.Components.ComponentManager.Singleton.CreateInstance(Guids.DataSourceObjectFactory));
            // The factory init arguments are strings in this order: provider guid, project handle,
            // source application guid.
            string[] initDs = new string[] { Guids.DataSourceProvider_StandardPlc.ToString(), _nProjectHandle.ToString(), _analyzer.SourceApplication.ToString() };
            IDataSourceObject ds = (IDataSourceObject)(factory.Create(initDs));
            SystemInstances.ObjectMgr.AddObject(_nProjectHandle, _analyzer.DataserverInfo.ObjectGuid, _analyzer.DatasourceInfo.ObjectGuid,
                ds, "Datasource", -1);
            factory.ObjectCreated(_nProjectHandle, _analyzer.DatasourceInfo.ObjectGuid);
            ConfigureDatasource();
        }

        void ClearDataSourceSelection(IDataSourceSelection selection)
        {
            IDataSourceItem[] items;
            // Removes the first remaining item and re-reads the list on each pass instead of
            // iterating one snapshot, so the loop ends only when GetItems(true) returns an empty
            // array.
            while ((items = selection.GetItems(true)).Length > 0)
            {
                selection.RemoveItem(items[0]);
            }
        }

        /// <summary>find application item and data type item of datasource</summary>
        /// <param name="provider"></param>
        /// <param name="gdOriginalApplication"></param>
        /// <param name="itemApp">item containing all PLC applications</param>
        /// <param name="itemDataTypes">item contaning all PLC datatypes</param>
        void FindRootItems(IPlcDataSourceProvider provider, Guid gdOriginalApplication,
            out IDataSourceItem itemApp, out IDataSourceItem itemDataTypes)
        {
            // Both searches start from the same array of root items, fetched once.
            IDataSourceItem[] rootItems = provider.GetItems(true, true);
            itemApp = FindApplicationItemRec(rootItems, gdOriginalApplication);
            itemDataTypes = FindDataTypesItem(rootItems);
        }

        /// <summary>find datatypes item in provider root</summary>
        IDataSourceItem FindDataTypesItem(IDataSourceItem[] rootItems)
        {
            Debug.Assert(rootItems != null, "items != null");

            // Looks only one level below each root item and returns the first child named exactly
            // "DataTypes" (case-sensitive); deeper levels are never examined.
            foreach (IDataSourceItem item in rootItems)
            {
                IDataSourceItem[] subitems = item.GetItems();
                foreach (IDataSourceItem subitem in subitems)
                {
                    if (subitem.Name == "DataTypes")
                        return subitem;
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search that returns the single child of the first item named "__Alm__GVL"
        /// having exactly one child. An item of that name with zero or several children is not
        /// returned, but its subtree is still searched. Null input returns null.
        /// </summary>
        IDataSourceItem FindAlarmConfigurationItem(IDataSourceItem[] items)
        {
            if (items != null)
            {
                foreach (IDataSourceItem item in items)
                {
                    if ("__Alm__GVL".Equals(item.Name) && 1 == item.ChildCount)
                    {
                        return item.GetChild(0);
                    }
                    // find recrusive
                    IDataSourceItem[] subitems = item.GetItems();
                    IDataSourceItem subretitem = FindAlarmConfigurationItem(subitems);
                    if (subretitem != null)
                    {
                        return subretitem;
                    }
                }
            }
            return null;
        }

        /// <summary>find HMI application item in datasource</summary>
        IDataSourceItem FindApplicationItemRec(IDataSourceItem[] items, Guid gdOriginalApplication)
        {
            Debug.Assert(items != null, "items != null");

            // Pre-order, depth-first search by guid: the first match in tree order wins, and null
            // comes back when nothing matches.
            foreach (IDataSourceItem item in items)
            {
                if (item.Guid == gdOriginalApplication)
                    return item;

                // find recrusive
                IDataSourceItem[] subitems = item.GetItems();
                IDataSourceItem subretitem = FindApplicationItemRec(subitems, gdOriginalApplication);
                if (subretitem != null)
                    return subretitem;
            }

            return null;
        }

        /// <summary>
        /// Indexes a root item's direct children by case-insensitive name. Any name that occurs
        /// twice or more moves to an ambiguity set and is dropped from the lookup table.
        /// </summary>
        class DataSourceItems
        {
            /// <summary>
            /// Serves as a set: only the keys matter, and every stored value is null.
            /// </summary>
            Dictionary<string, object> _dictAmbigousNames = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, IDataSourceItem> _dictName2Item = new Dictionary<string, IDataSourceItem>(StringComparer.OrdinalIgnoreCase);

            public DataSourceItems(IDataSourceItem rootItem)
            {
                Debug.Assert(rootItem != null, "rootItem != null");
                for (int i = 0; i < rootItem.ChildCount; ++i)
                {
                    IDataSourceItem child = rootItem.GetChild(i);
                    Debug.Assert(child != null, "child != null");
                    // Example with children A, a and B: A is stored; a matches A ignoring case, so
                    // the name moves to the ambiguity set and A is removed; B is stored. A third A
                    // is then ignored by this check, so it never returns to the table.
                    if (!_dictAmbigousNames.ContainsKey(child.Name))
                    {
                        if (_dictName2Item.ContainsKey(child.Name))
                        {
                            _dictAmbigousNames[child.Name] = null;
                            _dictName2Item.Remove(child.Name);
                        }
                        else
                        {
                            _dictName2Item.Add(child.Name, child);
                        }
                    }
                }
            }

            public bool IsAmbigous(string st)
            {
                return _dictAmbigousNames.ContainsKey(st);
            }
            /// <summary>
            /// Returns null both for unknown and for ambiguous names; callers check IsAmbigous
            /// first to tell the two apart.
            /// </summary>
            public IDataSourceItem GetItem(string stName)
            {
                IDataSourceItem item;
                _dictName2Item.TryGetValue(stName, out item);
                return item;
            }
        }

        /// <summary>
        /// Indexes data-type items grouped by library id, each group keyed by the last
        /// dot-separated part of the item name, ignoring case.
        /// </summary>
        class DataSourceItemsLibraryAware
        {
            Dictionary<string, Dictionary<string, IDataSourceItem>> _dictLib2_Name2Item = new Dictionary<string, Dictionary<string, IDataSourceItem>>(StringComparer.OrdinalIgnoreCase);

            public DataSourceItemsLibraryAware(IDataSourceItem rootItem)
            {
                Debug.Assert(rootItem != null, "rootItem != null");
                for (int i = 0; i < rootItem.ChildCount; ++i)
                {
                    IDataSourceItem child = rootItem.GetChild(i);
                    Debug.Assert(child != null, "child != null");
                    IDataSourceItemLibraryInfo libInfo = child as IDataSourceItemLibraryInfo;
                    Debug.Assert(libInfo != null, "libInfo != null");

                    Dictionary<string, IDataSourceItem> name2Item;
                    // Items whose LibraryId is null share one group under the fixed key from
                    // DictionaryKey.
                    if (!_dictLib2_Name2Item.TryGetValue(DictionaryKey(libInfo.LibraryId), out name2Item))
                    {
                        name2Item = new Dictionary<string, IDataSourceItem>(StringComparer.OrdinalIgnoreCase);
                        _dictLib2_Name2Item.Add(DictionaryKey(libInfo.LibraryId), name2Item);
                    }
                    string stUnqualifiedName = UnqualifiedName(child.Name);
                    // Two items with the same unqualified name in one library are caught only by
                    // this assertion; without it, Dictionary.Add throws ArgumentException.
                    Debug.Assert(!name2Item.ContainsKey(stUnqualifiedName), "!name2Item.ContainsKey(child.Name)");
                    name2Item.Add(stUnqualifiedName, child);
                }
            }

            /// <summary>
            /// Maps a null library id to a fixed string key, because a Dictionary cannot take a
            /// null key.
            /// </summary>
            private string DictionaryKey(string libraryId)
            {
                return libraryId ?? "STANDARD_LIBRARY_WORKAROUND_0E099BA9-8D64-4F2C-891E-699101B22557";
            }

            public IDataSourceItem GetItem(string stLibraryId, string stName)
            {
                Dictionary<string, IDataSourceItem> name2Item;
                // If the requested library has no group, the null-library group is tried instead.
                // The name is then looked up only in whichever group was found, so a library group
                // that exists but lacks the name does not fall back.
                if (!_dictLib2_Name2Item.TryGetValue(DictionaryKey(stLibraryId), out name2Item) &&
                    !_dictLib2_Name2Item.TryGetValue(DictionaryKey(null), out name2Item))
                    return null;

                IDataSourceItem child;
                name2Item.TryGetValue(stName, out child);
                return child;
            }

            private static string UnqualifiedName(string st)
            {
                Debug.Assert(st != null, "st != null");
                // Example: "Lib.Sub.T_Point" yields "T_Point"; a name without dots is returned
                // unchanged.
                string[] stParts = st.Split('.');
                Debug.Assert(stParts.Length > 0, "stParts.Length > 0");

                return stParts[stParts.Length - 1];
            }
        }

    }
}
