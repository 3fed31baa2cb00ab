/*
 * Tracks named symbol items in GeneratedTypeList, and keeps data source objects in step with their
 * applications, devices and compiles in DataSourceEventWatcher. GeneratedTypeList holds each item
 * twice: a case-insensitive dictionary for lookup by name and a list for order and index access.
 * The watcher subscribes to events of the engine, the language model manager and the object
 * manager, either at once or after all three system instances exist. Its handlers find data source
 * objects by scanning or walking the object tree. They then put or remove language models, write
 * log messages, or check out a data source, refresh its provider and selection, and write it back.
 * UpdateDataSourceObject and its flag enum carry that refresh, and ScanInfoUtil copies or compares
 * device scan information against a provider's communication settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.DataSourceObject;
 
namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// Keeps two stores that must stay in step: only AddType adds to both, and MoveToEnd reorders
    /// just the list, so lookups by name are never affected by reordering.
    /// </summary>
    public class GeneratedTypeList : IEnumerable<SymbolTypeItem>
    {
        /// <summary>
        /// Keys compare case-insensitively, so "Foo" and "FOO" are one key, and adding the second
        /// through AddType makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, SymbolTypeItem> _dictItems =
            new Dictionary<string, SymbolTypeItem>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keeps insertion order, changed only by MoveToEnd, and backs the int indexer, Count,
        /// IndexOf and enumeration on newer compiler versions.
        /// </summary>
        private List<SymbolTypeItem> _lstItems = new List<SymbolTypeItem>();
         
        public GeneratedTypeList()
        {
        }
 
        /// <summary>
        /// The dictionary is filled first, so a duplicate name throws there before the list is
        /// touched, and both stores keep the same items.
        /// </summary>
        public void AddType(string stType, SymbolTypeItem item)
        {
            if (stType == null)
                throw new System.ArgumentNullException("stType");
            if (item == null)
                throw new System.ArgumentNullException("item");
 
            _dictItems.Add(stType, item);
            _lstItems.Add(item);
        }
         
        /// <summary>
        /// The first item added under a name wins; later items with the same name are dropped
        /// without error.
        /// </summary>
        public void AddTypeIfNew(string stType, SymbolTypeItem item)
        {
            if (Contains(stType) == false)
                AddType(stType, item);
        }
        /// <summary>
        /// Each element is cast to SymbolTypeItem by the foreach and keyed by its VariableName. An
        /// element of another type throws InvalidCastException, and a null VariableName throws
        /// ArgumentNullException through Contains.
        /// </summary>
        public void AddRangeIfNew(ICollection items)
        {
            foreach (SymbolTypeItem item in items)
                AddTypeIfNew(item.VariableName, item);
        }
        public bool Contains(string stType)
        {
            if (stType == null) throw new System.ArgumentNullException("stType");
 
            return _dictItems.ContainsKey(stType);
        }
         
        /// <summary>
        /// Returns a new ArrayList with the items in list order, so adding to or removing from the
        /// result does not change this list.
        /// </summary>
        public System.Collections.ArrayList GetAsTypeArrayList()
        {
            System.Collections.ArrayList ret = new System.Collections.ArrayList(_lstItems.Count);
            ret.AddRange(_lstItems);
            return ret;
        }
         
        /// <summary>
        /// Gives null for an unknown name, because TryGetValue leaves the out variable at its
        /// default; the int indexer instead throws for an index out of range.
        /// </summary>
        public SymbolTypeItem this[string stType]
        {
            get
            {
                if (stType == null) throw new System.ArgumentNullException("stType");
 
                SymbolTypeItem item;
                _dictItems.TryGetValue(stType, out item);
                return item;
            }
        }
 
        /// <summary>
        /// Index access follows list order, so it reflects earlier MoveToEnd calls.
        /// </summary>
        public SymbolTypeItem this[int iIndex]
        {
            get
            {
                return _lstItems[iIndex];
            }
        }
 
        public int Count
        {
            get
            {
                return _lstItems.Count;
            }
        }
 
        /// <summary>
        /// Searches the list only and gives -1 when the item is absent.
        /// </summary>
        public int IndexOf(SymbolTypeItem sti)
        {
            return _lstItems.IndexOf(sti);
        }
 
        /// <summary>
        /// Reads the item before removing it, so a bad index throws before anything changes.
        /// Example: [A, B, C] with MoveToEnd(0) becomes [B, C, A]; the dictionary stays untouched.
        /// </summary>
        public void MoveToEnd(int iIndex)
        {
            SymbolTypeItem sti = this[iIndex];
            _lstItems.RemoveAt(iIndex);
            _lstItems.Add(sti);
        }
 
        #region IEnumerable Members
        /// <summary>
        /// The order depends on the compiler version flag: list order, including MoveToEnd moves,
        /// when GE_V34_1 is set, otherwise the order of the dictionary's Values, which does not
        /// follow MoveToEnd.
        /// </summary>
        public IEnumerator<SymbolTypeItem> GetEnumerator()
        {
            if (CompilerVersions.GE_V34_1)
                return _lstItems.GetEnumerator();
 
            return _dictItems.Values.GetEnumerator();
        }
        /// <summary>
        /// The non-generic enumerator forwards to the generic one, so both give the same order.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
 
    }
     
    /// <summary>
    /// Reacts to project, compile, code and object events so that data source objects and their
    /// language models match the applications and devices they refer to.
    /// </summary>
    [TypeGuid("{51D01238-290B-407E-8AB6-DF32C4EF76A1}")]
    [SystemInterface("PELTELOR.ElreVia.DataSourceObject.DataSourceEventWatcher")]
    public class DataSourceEventWatcher
    {
        /// <summary>
        /// Message category used in this class.
        /// </summary>
        private static readonly IMessageCategory BuildCategory =
            (IMessageCategory)ComponentManager.Singleton.CreateInstance(Guids.BuildMessageCategory);
             
        /// <summary>
        /// All three system instances must exist before subscribing, because the handlers reach
        /// them through SystemInstances; otherwise attaching waits for later instance creation.
        /// </summary>
        public DataSourceEventWatcher()
        {
            if (NeededSystemInstancesAvailable())
                AttachToSystemInstances();
            else
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated +=
                    OnSystemInstanceCreated;
        }
         
        /// <summary>
        /// Checks the language model manager, the engine and the object manager; all three must be
        /// available, because AttachToSystemInstances subscribes to events on each of them.
        /// </summary>
        private bool NeededSystemInstancesAvailable()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(
                        typeof(ILanguageModelManager).FullName) &&
                ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(
                        typeof(IEngine).FullName) &&
                ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(
                        typeof(IObjectManager).FullName);
        }
         
        /// <summary>
        /// Wires the six handlers of this class; each handler reaches the same managers again
        /// through SystemInstances.
        /// </summary>
        private void AttachToSystemInstances()
        {
            SystemInstances.Engine.Projects.PrimaryProjectSwitched +=
                OnEngine_PrimaryProjectSwitched;
            SystemInstances.LanguageModelMgr.BeforeCompile += OnBeforeCompile;
            SystemInstances.LanguageModelMgr.CodeChanged += OnCodeChanged;
            SystemInstances.LanguageModelMgr.AddLateLanguageModel += OnAddLateLanguageModel;
            SystemInstances.ObjectMgr.ObjectRemoved += OnObjectRemoved;
            SystemInstances.ObjectMgr.ObjectModified += OnObjectModified;
        }
         
        /// <summary>
        /// Acts only on newer compiler versions and only for device objects that report IsInUpdate.
        /// For those it puts the language model of every data source in the device's subtree again,
        /// passing false where OnObjectRemoved passes true.
        /// </summary>
        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
        if (CompilerVersions.GE_V34_1)
            {
                // The type is checked on the stub first, so the object is loaded for reading only
                // when it is a device.
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
                if (typeof(IDeviceObject7).IsAssignableFrom(mos.ObjectType))
                {
                    IDeviceObject7 device = (IDeviceObject7)SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object;
                    if (device.IsInUpdate)
                    {
                        // search for all contained datasource objects (in the project tree):
                        List<IMetaObjectStub> lstDataSources = new List<IMetaObjectStub>();
                        // The device itself would be included too if its type were a data source;
                        // nested data sources follow in tree order.
                        CollectDatasources(mos, lstDataSources);
                        foreach (IMetaObjectStub mosDS in lstDataSources)
                        {
                            IDataSourceObject ds = (IDataSourceObject)SystemInstances.ObjectMgr.GetObjectToRead(mosDS.ProjectHandle, mosDS.ObjectGuid).Object;
                            SystemInstances.LanguageModelMgr.PutLanguageModel(ds, false);
                        }
                    }
                }
            }
        }
         
        /// <summary>
        /// Recursive adds all datasources to lstDataSources that are containments of mosParent.
        /// </summary>
        private void CollectDatasources(IMetaObjectStub mosParent, List<IMetaObjectStub> lstDataSources)
        {
            Debug.Assert(mosParent != null, "mosParent != null");
            Debug.Assert(lstDataSources != null, "lstDataSources != null");
 
            // Walks depth-first, adding a parent before its children. Example: an application with
            // DS1 and a folder holding DS2 gives [DS1, DS2], in the order of SubObjectGuids.
            if (typeof(IDataSourceObject).IsAssignableFrom(mosParent.ObjectType))
                lstDataSources.Add(mosParent);
            foreach (Guid subObjectGuid in mosParent.SubObjectGuids)
            {
                IMetaObjectStub subObjectMos = SystemInstances.ObjectMgr.GetMetaObjectStub(
                    mosParent.ProjectHandle, subObjectGuid);
                CollectDatasources(subObjectMos, lstDataSources);
            }
        }
 
        /// <summary>
        /// Handles two kinds of removal: an application, whose dependent data sources elsewhere get
        /// their language models put again, and a data source, whose own language model is removed.
        /// </summary>
        private void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
        {
            if (e.MetaObject.Object is IApplicationObject)
            {
                ICollection<IDataSourceObject> dsObjects;
                // Only data sources in other applications whose provider points at the removed
                // application are returned here.
                if (IsDataSourceInterestedInApplication(e.MetaObject.ObjectGuid, out dsObjects))
                {
                    Debug.Assert(dsObjects != null);
 
                    foreach (IDataSourceObject dsO in dsObjects)
                        SystemInstances.LanguageModelMgr.PutLanguageModel(dsO, true);
                }
            }
            else if (e.MetaObject.Object is IDataSourceObject)
            {
                // The model is removed only when the selection is a DataSourceSelection; its GUID
                // comes from the selection through the fixed key string.
                DataSourceSelection sel = ((IDataSourceObject)e.MetaObject.Object).Selection as DataSourceSelection;
                if (sel != null)
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(
                        e.MetaObject.ProjectHandle, sel.GetLanguageModelGuid("{26ED2FFD-51E0-45BD-9E1D-E73194175B0C}"));
            }
        }
         
        /// <summary>
        /// Scans every object of the primary project for a DataServerObject whose direct parent is
        /// the event's application. It forwards the event to the first match only and then returns,
        /// and does nothing when there is no match.
        /// </summary>
        private void OnAddLateLanguageModel(object sender, AddLanguageModelEventArgs e)
        {
            int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
            foreach (Guid objectGuid in objectGuids)
            {
                IMetaObjectStub foundObjectStub =
                    SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
 
                if (typeof(DataServerObject).IsAssignableFrom(foundObjectStub.ObjectType) &&
                    e.ApplicationGuid == foundObjectStub.ParentObjectGuid)
                {
                    IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
                    DataServerObject foundObject = (DataServerObject)metaObject.Object;
                    foundObject.AddLateLanguageModel(e);
                    return;
                }
            }
        }
         
        /// <summary>
        /// Runs on every system instance creation until all three needed instances exist; it then
        /// attaches and unsubscribes itself, so the handlers are attached once on this path.
        /// </summary>
        private void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            if (NeededSystemInstancesAvailable())
            {
                AttachToSystemInstances();
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -=
                    OnSystemInstanceCreated;
            }
        }
 
        /// <summary>
        /// Scans the primary project for data sources whose standard PLC provider references
        /// gdApplication, skipping those owned by gdApplication itself. The out list is never null,
        /// possibly empty, and the result is true when it has at least one entry. Example:
        /// application A; DS1 under B referencing A is kept, DS2 under A is skipped.
        /// </summary>
        private bool IsDataSourceInterestedInApplication(Guid gdApplication, 
            out ICollection<IDataSourceObject> dsObjects)
        {
            var foundInterestedObjects = new List<IDataSourceObject>();
 
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(SystemInstances.Engine.Projects.PrimaryProject.Handle);
            foreach (Guid objectGuid in objectGuids)
            {
                IMetaObjectStub foundObjectStub =
                    SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, objectGuid);
                if (typeof(IDataSourceObject).IsAssignableFrom(foundObjectStub.ObjectType))
                {
                    var projectLocalApplicationStub = Utilities.GetOwningApplication(foundObjectStub.ProjectHandle, foundObjectStub.ObjectGuid);
                    // Data sources inside the application itself are skipped, so only those in
                    // other applications count as interested.
                    if (projectLocalApplicationStub.ObjectGuid == gdApplication)
                        continue;
                    IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(foundObjectStub.ProjectHandle, foundObjectStub.ObjectGuid);
                    IDataSourceObject foundObject = (IDataSourceObject)metaObject.Object;
                    if ((foundObject.Provider is StandardPLCDataSourceProviderBase) &&
                        ((StandardPLCDataSourceProviderBase)foundObject.Provider).ApplicationGuid == gdApplication)
                        foundInterestedObjects.Add(foundObject);
                }
            }
            dsObjects = foundInterestedObjects;
            return foundInterestedObjects.Count > 0;
        }
        /// <summary>
        /// Returns early when the application has no compile context. Otherwise it updates every
        /// data source in another application that references this one.
        /// </summary>
        private void OnCodeChanged(object sender, CompileEventArgs e)
        {
            ICompileContext cc = SystemInstances.LanguageModelMgr.GetCompileContext(e.ApplicationGuid);
            if (cc == null)
                return;  // there where no changes at the compiled objects
 
            ICollection<IDataSourceObject> dsObjects;
            if (IsDataSourceInterestedInApplication(e.ApplicationGuid, out dsObjects))
            {
                Debug.Assert(dsObjects != null);
 
                foreach (IDataSourceObject dsObject in dsObjects)
                {
                    try
                    {
						// Flags build up by compiler version: on GE_V35, which also sets GE_V34_1
						// here, the value is 3, which resets download ids only, skips the
						// selection update and writes back with language model updates suppressed.
						UpdateDatasourceFlags updateFlags = UpdateDatasourceFlags.NothingSpecial;
						if (CompilerVersions.GE_V34_1)
							updateFlags |= UpdateDatasourceFlags.ResetGuidsOnly;
 
						if (CompilerVersions.GE_V35)
							updateFlags |= UpdateDatasourceFlags.NoUpdateLanguageModel;
 
						UpdateDataSourceObject(dsObject, updateFlags);
                    }
                    catch
                    {
                        //ignore
                    }
                }
            }
        }
 
        /// <summary>
        /// Walks from the object up the parent chain until a parent GUID is empty, and gives true
        /// when the object itself or any ancestor is a hidden object; null gives false.
        /// </summary>
        private bool IsHiddenObjectRecursively(IMetaObjectStub mos)
        {
            if (mos == null)
                return false;
            IMetaObjectStub mosCurr = mos;
            while (mosCurr != null)
            {
                if (typeof(IHiddenObject).IsAssignableFrom(mosCurr.ObjectType))
                    return true;
                if (mosCurr.ParentObjectGuid != Guid.Empty)
                    mosCurr = SystemInstances.ObjectMgr.GetMetaObjectStub(mosCurr.ProjectHandle, mosCurr.ParentObjectGuid);
                else
                    mosCurr = null;
            }
            return false;
        }
        /// <summary>
        /// Checks the data source out, refreshes its provider and, unless the flags say
        /// ResetGuidsOnly, its selection, then writes it back. Write-back and switching implicit
        /// HMI changes off happen in finally, so they run even when the refresh throws.
        /// </summary>
        private void UpdateDataSourceObject(IDataSourceObject dso, UpdateDatasourceFlags updateFlags)
        {
            Debug.Assert(dso != null, "dso != null");
            IHMIController2 hmiEditors = null;
            // The controller is looked up under the IHMIController name but used only when it also
            // implements IHMIController2; otherwise implicit changes are not toggled.
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IHMIController).FullName))
            {
                hmiEditors = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IHMIController).FullName)
                    as IHMIController2;
            }
            IMetaObject metoToCheckin = null;
            if (hmiEditors != null)
                hmiEditors.AllowImplicitChanges(true);
            try
            {
                // If checkout throws, metoToCheckin stays null and DoSetObject in finally does
                // nothing.
                metoToCheckin = SystemInstances.ObjectMgr.GetObjectToModify(((IObject)dso).MetaObject);
                IDataSourceObject dsoToModify = (IDataSourceObject) metoToCheckin.Object;
                var stdProvider = dsoToModify.Provider as StandardPLCDataSourceProvider;
                if (stdProvider != null)
                {
                    // ResetGuidsOnly only resets download ids. The full path updates them and, for
                    // the Auto and ELREVIAAutomatic address modes, copies communication settings
                    // from the device that owns the referenced application.
                    if ((updateFlags & UpdateDatasourceFlags.ResetGuidsOnly) == UpdateDatasourceFlags.ResetGuidsOnly)
                    {
                        stdProvider.ResetDownloadIds();
                    }
                    else
                    {
                        stdProvider.UpdateDownloadIds();
 
                        // Settings are copied only when the referenced application still exists,
                        // since the owning device is looked up through it.
                        if (IsAutoConfig(stdProvider) || IsAutoConfigELREVIAAddress(stdProvider))
                        {
                            if (SystemInstances.ObjectMgr.ExistsObject(metoToCheckin.ProjectHandle,
                                    stdProvider.ApplicationGuid))
                            {
                                IMetaObjectStub mosDevice = Utilities.GetOwningDevice(metoToCheckin.ProjectHandle,
                                    stdProvider.ApplicationGuid);
                                Debug.Assert(mosDevice != null);
 
                                // akt. scan info lesen
                                if (IsAutoConfigELREVIAAddress(stdProvider))
                                {
                                    // ELREVIAAutomatic copies just the device's communication
                                    // address; Auto copies the full scan information through
                                    // ScanInfoUtil.
                                    stdProvider._Communication.Address = Utilities.GetDeviceCommAddress(mosDevice);
                                }
                                else
                                {
                                    Debug.Assert(IsAutoConfig(stdProvider), "IsAutoConfig(stdProvider)");
                                    ScanInfoUtil aktScanInfo = new ScanInfoUtil(Utilities.GetDeviceCommScanInfo(mosDevice));
                                    aktScanInfo.AssignTo(stdProvider._Communication);
                                }
                            }
                        }
                    }
                }
                // Applies to providers of every kind, not only StandardPLCDataSourceProvider. The
                // selection is first updated with the provider's current items, and then a second
                // time with null.
                if ((updateFlags & UpdateDatasourceFlags.ResetGuidsOnly) == 0)
                {
                    dsoToModify.Selection.UpdateItems(dsoToModify.Provider.GetItems(true));
                    dsoToModify.Selection.UpdateItems(null); // Force update symbols.
                }
            }
            finally
            {
                // The flag decides whether DoSetObject suppresses language model updates while it
                // writes the object back.
                DoSetObject(metoToCheckin, (updateFlags & UpdateDatasourceFlags.NoUpdateLanguageModel) == UpdateDatasourceFlags.NoUpdateLanguageModel);
                if (hmiEditors != null)
                    hmiEditors.AllowImplicitChanges(false);
            }
        }
         
        /// <summary>
        /// Only one of this test and IsAutoConfig can be true, since both compare the same field to
        /// different values.
        /// </summary>
        private bool IsAutoConfigELREVIAAddress(StandardPLCDataSourceProvider provider)
        {
            Debug.Assert(provider != null, "provider != null");
            return provider._Communication.AddressDerivationType == PlcCommAddressDerivation.ELREVIAAutomatic;
        }
 
        /// <summary>
        /// Only the Auto mode is compared with device scan information in
        /// AutoCommunicationUpToDate.
        /// </summary>
        private bool IsAutoConfig(StandardPLCDataSourceProvider provider)
        {
            Debug.Assert(provider != null, "provider != null");
            return provider._Communication.AddressDerivationType == PlcCommAddressDerivation.Auto;
        }
 
        /// <summary>
        /// Does nothing for null. Suppression applies only when the engine implements IEngine5, and
        /// the begin and end calls are paired in try/finally, so the end call runs even if
        /// SetObject throws.
        /// </summary>
        private void DoSetObject(IMetaObject mo, bool bNoUpdateLanguageModel)
        {
            if (mo != null)
            {
                var engine5 = SystemInstances.Engine as IEngine5;
                try
                {
                    if (bNoUpdateLanguageModel && (engine5 != null))
                        engine5.BeginSuppressUpdateLanguageModel();
                    SystemInstances.ObjectMgr.SetObject(mo, true, null);
                }
                finally
                {
                    if (bNoUpdateLanguageModel && (engine5 != null))
                        engine5.EndSuppressUpdateLanguageModel();
                }
            }
        }
 
        /// <summary>
        /// Stops early without a primary project, for an empty application GUID, or on older
        /// compiler versions. Otherwise, for each standard PLC data source under the application,
        /// it collects reasons for an update, logs them and runs a full update.
        /// </summary>
        private void OnBeforeCompile(object sender, CompileEventArgs e)
        {
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                return;
            if (e.ApplicationGuid == Guid.Empty)
                return;
 
            if (!CompilerVersions.GE_V34_1)
                return;
 
            IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub(
                SystemInstances.Engine.Projects.PrimaryProject.Handle, e.ApplicationGuid);
 
            List<IMetaObjectStub> lstDataSources = new List<IMetaObjectStub>();
            CollectDatasources(mosApp, lstDataSources);
 
            // The header message is added only before the first data source that needs an update;
            // when none needs one, no message is written.
            bool bFirstMsgAdd = true;
            foreach (IMetaObjectStub mosDS in lstDataSources)
            {
                IDataSourceObject ds = (IDataSourceObject)SystemInstances.ObjectMgr.GetObjectToRead(mosDS.ProjectHandle,
                    mosDS.ObjectGuid).Object;
                StandardPLCDataSourceProvider stdProvider = ds.Provider as StandardPLCDataSourceProvider;
                if (stdProvider != null)
                {
                    List<string> lstChanges = new List<string>();
                    if (stdProvider.DownloadIdsUpToDate == false)
                    {
                        lstChanges.Add(Strings.SourceAppRecompiled);
                    }
                    if (AutoCommunicationUpToDate(stdProvider) == false)
                    {
                        lstChanges.Add(Strings.AutoCommSettingsChanged);
                    }
                    if (lstChanges.Count > 0)
                    {
                        if (bFirstMsgAdd)
                        {
                            SystemInstances.MessageStorage.AddMessage(BuildCategory, new Message(
                                Strings.UpdatingDatasources, Severity.Text));
                            bFirstMsgAdd = false;
                        }
 
                        // The reasons are joined with ", "; stale download ids together with
                        // changed auto communication give both reason texts in one message.
                        string stMsg = String.Format(Strings.DataSourceUpdateNotificationPattern, 
                            mosDS.Name, String.Join (", ", lstChanges.ToArray()));
                        SystemInstances.MessageStorage.AddMessage(BuildCategory, new Message(
                            stMsg, Severity.Information));
 
                        try
                        {
                            // A full update here refreshes ids, communication and selection, and
                            // does not suppress language model updates.
                            UpdateDataSourceObject(ds, UpdateDatasourceFlags.NothingSpecial);
                        }
                        catch (Exception ex)
                        {
                            // A failure becomes a warning with the data source name and the
                            // exception message, and the loop goes on to the next data source.
                            string stDSMsg = String.Format(Strings.ExceptionWhileUpdating, 
                                ((IObject)ds).MetaObject.Name, ex.Message);
                            SystemInstances.MessageStorage.AddMessage(BuildCategory, new Message(stDSMsg, 
                                Severity.Warning));
                        }
                    }
                }
            }
        }
        private bool AutoCommunicationUpToDate(StandardPLCDataSourceProvider provider)
        {
            Debug.Assert(provider != null, "provider != null");
            // Only the Auto mode is compared against the device. Every other mode,
            // ELREVIAAutomatic included, counts as up to date here, so OnBeforeCompile never
            // reports it as changed.
            if (provider._Communication.AddressDerivationType != PlcCommAddressDerivation.Auto)
                return true; // every address is automatically derived somehow or the old one is kept
            // A provider whose referenced application no longer exists also counts as up to date.
            if (SystemInstances.ObjectMgr.ExistsObject(provider.MetaObject.ProjectHandle, provider.ApplicationGuid) == false)
                return true;
            IMetaObjectStub mosDevice = Utilities.GetOwningDevice(provider.MetaObject.ProjectHandle, provider.ApplicationGuid);
 
            // verify the scaninfo
            ScanInfoUtil akt = new ScanInfoUtil(Utilities.GetDeviceCommScanInfo(mosDevice));
            // Compares all six scan fields through the same mapping that AssignTo writes, so
            // settings just copied from this device compare equal.
            return akt.IsEquivalent(provider._Communication);
        }
 
        /// <summary>
        /// Projects are migrated only when the new primary project is not null.
        /// </summary>
        private void OnEngine_PrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            if (newProject != null)
                CheckForOldDataserverLanguageModel(newProject.Handle);
        }
        /// <summary>
        /// Migrates each DataServerObject that still has the "__DS_Init_PRG" key. It removes the
        /// old language model, ensures the four newer keys exist and then drops the old key. An
        /// object that can't be checked out is skipped.
        /// </summary>
        private void CheckForOldDataserverLanguageModel(int nProjectHandle)
        {
            Guid[] objectGuids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
            foreach (Guid objectGuid in objectGuids)
            {
                IMetaObjectStub foundObjectStub =
                    SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                if (typeof(DataServerObject).IsAssignableFrom(foundObjectStub.ObjectType))
                {
                    IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
                    DataServerObject foundObject = (DataServerObject)metaObject.Object;
                    if (foundObject.LanguageModelGuids.Contains("__DS_Init_PRG"))
                    {
                        try
                        {
                            metaObject = SystemInstances.ObjectMgr.GetObjectToModify(metaObject);
                        }
                        catch
                        {
                            continue;
                        }
                        try
                        {
                            foundObject = (DataServerObject)metaObject.Object;
                            // The language model is removed before the key, because its GUID is
                            // read from that key.
                            SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(nProjectHandle,
                                foundObject.LanguageModelGuids["__DS_Init_PRG"]);
                            foundObject.LanguageModelGuids.AssureCreated("__DS_CallInit_Fb");
                            foundObject.LanguageModelGuids.AssureCreated("__DS_CallInit_Gvl");
                            foundObject.LanguageModelGuids.AssureCreated("Visu_FctActivateDataServerVar");
                            foundObject.LanguageModelGuids.AssureCreated(DataServerObject.Names.CallInitializationFb_InitMethod_GuidName);
                            foundObject.LanguageModelGuids.Remove("__DS_Init_PRG");
                        }
                        finally
                        {
                            // Writes back whenever the object is checked out, even if a migration
                            // step threw.
                            if (metaObject.IsToModify)
                                SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Holds a snapshot of device scan information in the same six fields as the communication
        /// settings, so writing and comparing use one mapping.
        /// </summary>
        private class ScanInfoUtil
        {
            private int _targetType;
            private string _tcpAddr;
            private string _devName = string.Empty;
            private string _targetId = string.Empty;
            private string _targetVer = string.Empty;
            /// <summary>
            /// Defaults remain when scanInfo is null: Network flag only, empty name, id and
            /// version, target type 0, and a null TCP address.
            /// </summary>
            private PlcCommNetworkScanSearchTypeFlags _flags = PlcCommNetworkScanSearchTypeFlags.Network;
 
            internal ScanInfoUtil(IScanInformation scanInfo)
            {
                if (scanInfo != null)
                {
                    // Without an IP address, node search fields are taken. The TargetType flag is
                    // set only when the text parses as an int: "4096" gives 4096 with Network,
                    // Node and TargetType, while "abc" leaves 0 and no TargetType flag.
                    if (string.IsNullOrEmpty(scanInfo.IPAddressAndPort))
                    {
                        _flags = _flags | PlcCommNetworkScanSearchTypeFlags.Node;
                        _devName = scanInfo.DeviceName;
                        _targetId = scanInfo.TargetID;
                        _targetVer = scanInfo.TargetVersion;
 
                        int i_targetType;
                        if (int.TryParse(scanInfo.TargetType, out i_targetType))
                        {
                            _targetType = i_targetType;
                            _flags = _flags | PlcCommNetworkScanSearchTypeFlags.TargetType;
                        }
                    }
                    else
                    {
                        // With an IP address, only the TCP address is stored, and the flags stay
                        // Network alone.
                        _tcpAddr = scanInfo.IPAddressAndPort;
                    }
                }
            }
 
            /// <summary>
            /// All six fields are overwritten, so values from the other mode are cleared; in node
            /// mode the TCP address is set to null.
            /// </summary>
            internal void AssignTo(StandardPLCDataSourceCommunication communication)
            {
                Debug.Assert(communication != null, "communication != null");
                communication.NetworkScanFlags = _flags;
                communication.NetworkScanNodeName = _devName;
                communication.NetworkScanTargetId = _targetId;
                communication.NetworkScanTargetType = _targetType;
                communication.NetworkScanTargetVersion = _targetVer;
                communication.TCPConnectionIPAddressAndPort = _tcpAddr;
            }
 
            /// <summary>
            /// String fields use C# ==, which compares ordinally and case-sensitively and treats
            /// null as different from an empty string.
            /// </summary>
            internal bool IsEquivalent(StandardPLCDataSourceCommunication communication)
            {
                Debug.Assert(communication != null, "communication != null");
                return communication.NetworkScanFlags == _flags &&
                    communication.NetworkScanNodeName == _devName &&
                    communication.NetworkScanTargetId == _targetId &&
                    communication.NetworkScanTargetType == _targetType &&
                    communication.NetworkScanTargetVersion == _targetVer &&
                    communication.TCPConnectionIPAddressAndPort == _tcpAddr;
            }
        }
 
        /// <summary>
        /// Values combine bitwise: 3 means both ResetGuidsOnly and NoUpdateLanguageModel, and 0
        /// means a full update with language model updates.
        /// </summary>
        [Flags]
        private enum UpdateDatasourceFlags
        {
            NothingSpecial = 0,
            ResetGuidsOnly = 1,
            NoUpdateLanguageModel = 2
        }
    }
}
