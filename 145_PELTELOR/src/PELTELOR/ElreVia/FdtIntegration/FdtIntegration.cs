using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.DTMCatalogData;
using OEMFDTContainer.Runtime.Interface;
using OEMFDTContainer.Runtime.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.NavigatorControl;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// The FDT frame application: it starts the DTMs of the project's DTM devices (devices whose description names a
    /// DTM by dtmProgID) in the container runtime, one FDT project per top-level device, keeps their data sets with the
    /// devices (DTMObjectProperty), and runs their online, transfer, function, export and import calls.
    /// </summary>
    [TypeGuid("{6A1B2E6C-3F0A-4C55-9F6E-145D7A000020}")]
    [SystemInterface("PELTELOR.ElreVia.FdtIntegration.IFdtIntegration")]
    public class FdtIntegration : IFdtIntegration4, IFrameDatabase
    {
        private readonly RuntimeFrame _runtimeFrame = new RuntimeFrame();
        private readonly Dictionary<Guid, IFrameProject> _frameProjects = new Dictionary<Guid, IFrameProject>();
        private readonly Dictionary<Guid, IDTMProxy> _dtms = new Dictionary<Guid, IDTMProxy>();
        private readonly DtmFunctionStorage _dtmFunctionStorage = new DtmFunctionStorage();
        private readonly DTMCatalogRecord _catalogRecord = new DTMCatalogRecord();

        public event AddingDtmFunctionEventHandler AddingNewDtmFunction;

        public event FdtFoundDtmEventHandler DtmFoundDuringCatalogUpdate;

        public event EventHandler<FdtEventArgs> DtmStateChanged;

        public RuntimeFrame RuntimeFrame
        {
            get { return _runtimeFrame; }
        }

        public IDTMCatalogRecord DTMCatalogRecord
        {
            get { return _catalogRecord; }
        }

        public int FdtProjectHandle
        {
            get { return FdtHelper.GetFdtProjectHandle(); }
        }

        public DtmFunctionStorage DtmFunctionStorage
        {
            get { return _dtmFunctionStorage; }
        }

        /// <summary>Whether the DTM's default function opens with the device's editor (not for the stand-in container).</summary>
        public bool OpenDefaultDtmFuncWithEditor
        {
            get { return false; }
        }

        /// <summary>The FDT projects, by their top-level device.</summary>
        public Dictionary<Guid, IFrameProject> FrameProjectList
        {
            get { return _frameProjects; }
        }

        #region Devices and selection

        private static IDeviceObject GetDevice(int nProjectHandle, Guid objectGuid)
        {
            if (nProjectHandle < 0 || !SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
                return null;
            return SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid).Object as IDeviceObject;
        }

        /// <summary>The one object selected in the active navigator, or the object of the active editor.</summary>
        private static bool GetSelectedObject(out int nProjectHandle, out Guid objectGuid)
        {
            nProjectHandle = -1;
            objectGuid = Guid.Empty;
            IView view = SystemInstances.Engine.Frame != null ? SystemInstances.Engine.Frame.ActiveView : null;
            INavigatorControl navigator = view as INavigatorControl;
            if (navigator != null)
            {
                ISVNode[] nodes = navigator.SelectedSVNodes;
                if (nodes == null || nodes.Length != 1)
                    return false;
                nProjectHandle = nodes[0].ProjectHandle;
                objectGuid = nodes[0].ObjectGuid;
                return true;
            }
            IEditorView editorView = view as IEditorView;
            if (editorView != null && editorView.Editor != null)
            {
                nProjectHandle = editorView.Editor.ProjectHandle;
                objectGuid = editorView.Editor.ObjectGuid;
                return true;
            }
            return false;
        }

        public bool CheckProjectLoadFinished()
        {
            return SystemInstances.Engine.Projects.PrimaryProject != null;
        }

        /// <summary>Whether the object is a device configured through a DTM (its description names the DTM).</summary>
        public bool IsObjectDtmEnabled(int nProjectHandle, Guid objectGuid)
        {
            IDeviceObject device = GetDevice(nProjectHandle, objectGuid);
            return device != null && device.Attributes["dtmProgID"] != null;
        }

        public bool IsSelectedObjectDtmEnabled(out int nProjectHandle, out Guid objectGuid)
        {
            return GetSelectedObject(out nProjectHandle, out objectGuid) && IsObjectDtmEnabled(nProjectHandle, objectGuid);
        }

        /// <summary>The selection hosts a DTM instance: a DTM device whose DTM is in the catalogue (data can be imported into it).</summary>
        public bool IsSelectedObjectDtmHost(out int nProjectHandle, out Guid objectGuid)
        {
            return IsSelectedObjectDtmEnabled(out nProjectHandle, out objectGuid) && IsDtmCatalogued(nProjectHandle, objectGuid);
        }

        public bool SelectedObjectHasChildsAndIsDeviceObject(out int nProjectHandle, out Guid objectGuid)
        {
            if (!GetSelectedObject(out nProjectHandle, out objectGuid))
                return false;
            IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            return stub != null && typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType) && stub.SubObjectGuids.Length > 0;
        }

        /// <summary>The ProgID of the device's DTM, null where the device names none.</summary>
        public string GetDtmProgID(int nProjectHandle, Guid objectGuid)
        {
            IDeviceObject device = GetDevice(nProjectHandle, objectGuid);
            return device == null ? null : device.Attributes["dtmProgID"];
        }

        /// <summary>Whether the DTM the device names is in the DTM catalogue.</summary>
        public bool IsDtmCatalogued(int nProjectHandle, Guid objectGuid)
        {
            string stProgId = GetDtmProgID(nProjectHandle, objectGuid);
            if (stProgId == null)
                return false;
            using (IDTMCatalog catalog = _runtimeFrame.GetDTMCatalog(DataAccessModeEnum.CurrentState, this))
            {
                foreach (DTMInfo info in catalog.DTMInfoQuery(stProgId, null))
                {
                    if (info.ProgID == stProgId)
                        return true;
                }
            }
            return false;
        }

        /// <summary>The device's name as the DTM tree shows it; in brackets with a space ("[Name] ") to head a DTM's window title.</summary>
        public string GetDtmDeviceTreeName(Guid objectGuid, bool bInBrackets)
        {
            IMetaObjectStub stub = FdtProjectHandle < 0 ? null : SystemInstances.ObjectMgr.GetMetaObjectStub(FdtProjectHandle, objectGuid);
            string stName = stub == null ? objectGuid.ToString() : stub.Name;
            return bInBrackets ? "[" + stName + "] " : stName;
        }

        /// <summary>The name of the communication DTM the device is connected through: its parent device's, where that is a DTM device.</summary>
        public string GetCommDtmName(Guid objectGuid)
        {
            IMetaObjectStub stub = FdtProjectHandle < 0 ? null : SystemInstances.ObjectMgr.GetMetaObjectStub(FdtProjectHandle, objectGuid);
            if (stub == null || stub.ParentObjectGuid == Guid.Empty)
                return string.Empty;
            IDeviceObject parent = GetDevice(FdtProjectHandle, stub.ParentObjectGuid);
            return parent != null && parent.Attributes["dtmName"] != null ? parent.Attributes["dtmName"] : string.Empty;
        }

        #endregion

        #region DTM instances

        public string GetDtmIDFromMetaObject(int nProjectHandle, Guid objectGuid)
        {
            if (nProjectHandle < 0 || !SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
                return objectGuid.ToString();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
            DTMObjectProperty property = mo.GetProperty(FdtConstants.GUID_DTMOBJECTPROPERTY) as DTMObjectProperty;
            return property != null && property.DtmID != string.Empty ? property.DtmID : objectGuid.ToString();
        }

        /// <summary>The device object of the DTM id (the id is the device's GUID), Guid.Empty where there is none.</summary>
        public Guid GetDeviceObjectGuid(string stDtmId)
        {
            Guid objectGuid;
            if (stDtmId == null || !Guid.TryParse(stDtmId, out objectGuid))
                return Guid.Empty;
            return FdtProjectHandle >= 0 && SystemInstances.ObjectMgr.ExistsObject(FdtProjectHandle, objectGuid) ? objectGuid : Guid.Empty;
        }

        /// <summary>The FDT project of the top-level device (opened in the container where it is not open yet).</summary>
        public IFrameProject GetFrameProject(int nProjectHandle, Guid topLevelObjectGuid)
        {
            IFrameProject project;
            if (!_frameProjects.TryGetValue(topLevelObjectGuid, out project))
            {
                project = _runtimeFrame.OpenProject(topLevelObjectGuid.ToString());
                project.DTMs.Events.DTMStateChanged += OnDtmStateChanged;
                _frameProjects[topLevelObjectGuid] = project;
            }
            return project;
        }

        private void OnDtmStateChanged(object sender, string dtmID, DTMStateEnum dtmState, CommunicationError error)
        {
            Guid objectGuid = GetDeviceObjectGuid(dtmID);
            if (DtmStateChanged != null && objectGuid != Guid.Empty)
                DtmStateChanged(this, new FdtEventArgs(FdtProjectHandle, objectGuid));
        }

        /// <summary>The device's running DTM, started with the device's data set where it is not running; null where the
        /// device names no DTM or its DTM is not in the catalogue (logged).</summary>
        public IDTMProxy GetDtmProxy(int nProjectHandle, Guid objectGuid)
        {
            IDTMProxy proxy;
            if (_dtms.TryGetValue(objectGuid, out proxy) && proxy.DTMState != DTMStateEnum.DTM_Disposed)
                return proxy;
            string stProgId = GetDtmProgID(nProjectHandle, objectGuid);
            if (stProgId == null)
                return null;
            if (!IsDtmCatalogued(nProjectHandle, objectGuid))
            {
                FdtHelper.LogFdtMessage(LogEventTypeEnum.Error, GetDtmDeviceTreeName(objectGuid, false), string.Format(Strings.ErrorDtmNotInCatalogue, stProgId));
                return null;
            }
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
            DTMObjectProperty property = mo.GetProperty(FdtConstants.GUID_DTMOBJECTPROPERTY) as DTMObjectProperty;
            IFrameProject project = GetFrameProject(nProjectHandle, FdtHelper.GetTopLevelDeviceObjectGuid(nProjectHandle, objectGuid));
            proxy = _runtimeFrame.CreateDTM(project, stProgId, GetDtmIDFromMetaObject(nProjectHandle, objectGuid), property == null ? null : property.Data);
            if (proxy != null)
                _dtms[objectGuid] = proxy;
            return proxy;
        }

        public DTMStateEnum GetDtmState(int nProjectHandle, Guid objectGuid)
        {
            IDTMProxy proxy;
            if (_dtms.TryGetValue(objectGuid, out proxy))
                return proxy.DTMState;
            return IsDtmCatalogued(nProjectHandle, objectGuid) ? DTMStateEnum.DtmStateOffline : DTMStateEnum.dtmNotLoaded;
        }

        /// <summary>The DTM's state as the name of a DtmState: Unknown where no DTM is loaded, Connected online, a pending
        /// state during a transfer, Offline otherwise.</summary>
        public string GetDtmStateString(int nProjectHandle, Guid objectGuid)
        {
            switch (GetDtmState(nProjectHandle, objectGuid))
            {
                case DTMStateEnum.dtmNotLoaded:
                    return DtmState.Unknown.ToString();
                case DTMStateEnum.DtmStateOnline:
                case DTMStateEnum.DtmStateNonVolatileNotUploaded:
                    return DtmState.Connected.ToString();
                case DTMStateEnum.dtmDownloadStarted:
                case DTMStateEnum.dtmDownloadInProgress:
                    return DtmState.DownloadPending.ToString();
                case DTMStateEnum.dtmUploadStarted:
                case DTMStateEnum.dtmUploadInProgress:
                    return DtmState.UploadPending.ToString();
            }
            return DtmState.Offline.ToString();
        }

        /// <summary>Disposes the device's DTM (after its data set was stored with the device).</summary>
        public void DisposeDtm(Guid objectGuid)
        {
            IDTMProxy proxy;
            if (!_dtms.TryGetValue(objectGuid, out proxy))
                return;
            _dtms.Remove(objectGuid);
            proxy.Dispose();
        }

        /// <summary>Stores the DTM's data set with its device (saved with the project).</summary>
        private void StoreDtmData(int nProjectHandle, Guid objectGuid, IDTMProxy proxy)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, objectGuid);
            try
            {
                mo.AddProperty(new DTMObjectProperty(FdtHelper.GetTopLevelDeviceObjectGuid(nProjectHandle, objectGuid).ToString(), proxy.DTMID, proxy.Data));
            }
            finally
            {
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
        }

        #endregion

        #region Online and transfer

        public void GoOnline(int nProjectHandle, Guid objectGuid)
        {
            if (!DtmInstanceController.LockDtmInstance(objectGuid, true, false, false, false, false))
                return;
            IDTMProxy proxy = GetDtmProxy(nProjectHandle, objectGuid);
            if (proxy != null)
                proxy.GoOnline();
        }

        /// <summary>Takes the DTM offline; its instance is released unless bKeepInstance.</summary>
        public void GoOffline(int nProjectHandle, Guid objectGuid, bool bKeepInstance)
        {
            IDTMProxy proxy;
            if (!_dtms.TryGetValue(objectGuid, out proxy))
                return;
            proxy.GoOffline();
            if (!bKeepInstance)
                DtmInstanceController.UnlockDtmInstance(objectGuid, true, false, false, false, false);
        }

        /// <summary>The connection of the device's DTM was lost: the DTM goes offline and its instance is released.</summary>
        public void SetDtmOffline(int nProjectHandle, Guid objectGuid)
        {
            GoOffline(nProjectHandle, objectGuid, false);
        }

        /// <summary>Reads the device's parameters into the DTM's data set and stores it with the device.</summary>
        public bool ParameterUpload(int nProjectHandle, Guid objectGuid, bool bShowErrors)
        {
            IDTMProxy proxy = GetDtmProxy(nProjectHandle, objectGuid);
            if (proxy == null || !proxy.Upload())
            {
                if (bShowErrors)
                    FdtHelper.LogFdtMessage(LogEventTypeEnum.Error, GetDtmDeviceTreeName(objectGuid, false), Strings.CommandDtmParameterUpload_Name);
                return false;
            }
            StoreDtmData(nProjectHandle, objectGuid, proxy);
            return true;
        }

        /// <summary>Writes the DTM's data set into the device.</summary>
        public bool ParameterDownload(int nProjectHandle, Guid objectGuid, bool bShowErrors)
        {
            IDTMProxy proxy = GetDtmProxy(nProjectHandle, objectGuid);
            if (proxy == null || !proxy.Download())
            {
                if (bShowErrors)
                    FdtHelper.LogFdtMessage(LogEventTypeEnum.Error, GetDtmDeviceTreeName(objectGuid, false), Strings.CommandDtmParameterDownload_Name);
                return false;
            }
            return true;
        }

        /// <summary>Downloads the parameters of the DTM devices below the device (its children, depth first).</summary>
        public void TriggerDtmParameterDownload(int nProjectHandle, Guid objectGuid, bool bShowErrors)
        {
            foreach (Guid child in SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).SubObjectGuids)
            {
                if (IsObjectDtmEnabled(nProjectHandle, child))
                    ParameterDownload(nProjectHandle, child, bShowErrors);
                TriggerDtmParameterDownload(nProjectHandle, child, bShowErrors);
            }
        }

        public void ParameterCancelTransfer(int nProjectHandle, Guid objectGuid)
        {
            IDTMProxy proxy;
            if (_dtms.TryGetValue(objectGuid, out proxy))
                proxy.CancelTransfer();
        }

        #endregion

        #region Parameters, functions, documentation

        /// <summary>The DTM's parameters as XML, null where the device's DTM can't be started.</summary>
        public XmlDocument GetDtmParameterXml(Guid objectGuid)
        {
            IDTMProxy proxy = GetDtmProxy(FdtProjectHandle, objectGuid);
            if (proxy == null)
                return null;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(proxy.GetParameterXml());
            return doc;
        }

        public void SetDtmParameterXml(Guid objectGuid, XmlDocument xml)
        {
            IDTMProxy proxy = GetDtmProxy(FdtProjectHandle, objectGuid);
            if (proxy == null)
                return;
            proxy.SetParameterXml(xml.OuterXml);
            StoreDtmData(FdtProjectHandle, objectGuid, proxy);
        }

        public string ExecuteStandardDtmCommand(int nProjectHandle, Guid objectGuid, StandardDtmCommands command, string stParameter)
        {
            IDTMProxy proxy = GetDtmProxy(nProjectHandle, objectGuid);
            if (proxy == null)
                return null;
            if (command == StandardDtmCommands.SetXmlDescription)
            {
                proxy.SetParameterXml(stParameter);
                StoreDtmData(nProjectHandle, objectGuid, proxy);
            }
            return proxy.GetParameterXml();
        }

        /// <summary>
        /// Whether the object supports the feature: objects without a DTM are not restricted by it (TrueString); a DTM
        /// device's data set is kept with its object, so exporting changes only works where its DTM can be started;
        /// otherwise the caller's default.
        /// </summary>
        public string CheckFdtFeatureSupport(FdtFeature feature, Guid objectGuid, bool bDefault, object parameter)
        {
            if (!IsObjectDtmEnabled(FdtProjectHandle, objectGuid))
                return bool.TrueString;
            return IsDtmCatalogued(FdtProjectHandle, objectGuid) ? bool.TrueString : bDefault.ToString();
        }

        public DTMFunctionXml GetDtmFunctionXml(int nProjectHandle, Guid objectGuid)
        {
            IDTMProxy proxy = GetDtmProxy(nProjectHandle, objectGuid);
            return proxy == null ? null : proxy.GetFunctions();
        }

        /// <summary>The DTM's first enabled standard function (its configuration), null where it has none.</summary>
        public DTMFunctionElement GetDtmDefaultFunction(int nProjectHandle, Guid objectGuid)
        {
            DTMFunctionXml functions = GetDtmFunctionXml(nProjectHandle, objectGuid);
            if (functions == null)
                return null;
            foreach (DTMStandardFunction function in functions.StandardFunctions)
            {
                if (function.Status != null && function.Status.IsEnabled)
                    return function;
            }
            return null;
        }

        public HelpInfo[] GetDtmHelpInfos(int nProjectHandle, Guid objectGuid)
        {
            IDTMProxy proxy = GetDtmProxy(nProjectHandle, objectGuid);
            return proxy == null ? null : proxy.GetHelpInfos();
        }

        /// <summary>Shows the function as a page of the device's editor (the editor is opened where it is not open).</summary>
        public void ExecuteDtmFunction(DTMFunctionElement function, bool bWithGui, int nProjectHandle, Guid objectGuid)
        {
            IEditor editor = null;
            foreach (IEditor open in SystemInstances.Engine.EditorManager.GetEditors())
            {
                if (open.ProjectHandle == nProjectHandle && open.ObjectGuid == objectGuid)
                    editor = open;
            }
            if (editor == null && SystemInstances.Engine.Frame != null)
                editor = SystemInstances.Engine.Frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid), Guid.Empty, null) as IEditor;
            if (editor != null && AddingNewDtmFunction != null)
                AddingNewDtmFunction(this, new DtmFunctionEventArgs(editor, function.FunctionID));
        }

        public void ExecuteDtmDocumentation(DTMDocument document)
        {
            System.Diagnostics.Process.Start(document.Path);
        }

        /// <summary>Prints the DTM's printable function (by id) as its parameters, into the FDT log.</summary>
        public void OnDtmPrint(object sender, string stDtmId, string stFunctionId)
        {
            Guid objectGuid = GetDeviceObjectGuid(stDtmId);
            XmlDocument parameters = GetDtmParameterXml(objectGuid);
            if (parameters != null)
                FdtHelper.LogFdtMessage(LogEventTypeEnum.Info, GetDtmDeviceTreeName(objectGuid, false), parameters.OuterXml);
        }

        public void TriggerDtmEditorClosed(Guid objectGuid)
        {
            _dtmFunctionStorage.RemoveFunctions(objectGuid.ToString());
        }

        #endregion

        #region Bus address

        /// <summary>The device's bus address (host parameter), where it is free on its bus; otherwise the next free one.</summary>
        public string CheckNodeID(Guid objectGuid, int nBusType)
        {
            IDeviceObject device = GetDevice(FdtProjectHandle, objectGuid);
            if (device == null)
                return string.Empty;
            IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(FdtProjectHandle, objectGuid);
            List<string> used = new List<string>();
            foreach (Guid sibling in SystemInstances.ObjectMgr.GetMetaObjectStub(FdtProjectHandle, stub.ParentObjectGuid).SubObjectGuids)
            {
                string stAddress = sibling == objectGuid ? null : GetBusAddress(GetDevice(FdtProjectHandle, sibling));
                if (stAddress != null)
                    used.Add(stAddress);
            }
            string stOwn = GetBusAddress(device);
            if (stOwn == null || !used.Contains(stOwn))
                return stOwn ?? string.Empty;
            int nAddress = 1;
            while (used.Contains(nAddress.ToString()))
                nAddress++;
            return nAddress.ToString();
        }

        private static string GetBusAddress(IDeviceObject device)
        {
            if (device == null)
                return null;
            foreach (IConnector connector in device.Connectors)
            {
                if (connector.HostParameterSet != null && connector.HostParameterSet.Contains(FdtConstants.PARAM_ID_BUS_ADDRESS))
                    return ((IDataElement)connector.HostParameterSet.GetParameter(FdtConstants.PARAM_ID_BUS_ADDRESS)).Value;
            }
            return null;
        }

        /// <summary>Sets the bus address in the DTM's parameters (its BusAddress parameter, where the DTM has one).</summary>
        public void SetStandardDtmBusAddress(Guid objectGuid, string stBusAddress)
        {
            XmlDocument parameters = GetDtmParameterXml(objectGuid);
            XmlElement element = parameters == null ? null : parameters.SelectSingleNode("//Parameter[@name='BusAddress']") as XmlElement;
            if (element == null)
                return;
            element.InnerText = stBusAddress;
            SetDtmParameterXml(objectGuid, parameters);
        }

        #endregion

        #region Export and import

        /// <summary>
        /// Exports the DTM's data set (with its ProgID) as XML into the file; where no file is named and not bSilent,
        /// the user picks it. The XML comes back in stResultXml; false where the DTM can't be started or no file was picked.
        /// </summary>
        public bool DtmExport(int nProjectHandle, Guid objectGuid, bool bSilent, string stFilePath, string stDefaultName, out string stResultXml)
        {
            stResultXml = null;
            IDTMProxy proxy = GetDtmProxy(nProjectHandle, objectGuid);
            if (proxy == null)
                return false;
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("DtmExport");
            root.SetAttribute("progId", GetDtmProgID(nProjectHandle, objectGuid));
            doc.AppendChild(root);
            XmlDocument data = new XmlDocument();
            data.LoadXml(proxy.Data);
            root.AppendChild(doc.ImportNode(data.DocumentElement, true));
            stResultXml = doc.OuterXml;
            if (string.IsNullOrEmpty(stFilePath) && !bSilent)
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Filter = "DTM data (*.xml)|*.xml";
                    dialog.FileName = string.IsNullOrEmpty(stDefaultName) ? GetDtmDeviceTreeName(objectGuid, false) : stDefaultName;
                    if (dialog.ShowDialog(SystemInstances.FrameForm) != DialogResult.OK)
                        return false;
                    stFilePath = dialog.FileName;
                }
            }
            if (!string.IsNullOrEmpty(stFilePath))
                doc.Save(stFilePath);
            return true;
        }

        /// <summary>
        /// Imports DTM data exported for the same DTM into the device's data set (stored with it); where no file is named
        /// and not bSilent, the user picks it. parentObject is the device's parent; stResult the imported XML, or the error.
        /// </summary>
        public bool DtmImport(int nProjectHandle, Guid objectGuid, bool bSilent, string stFilePath, out Guid parentObject, out string stResult)
        {
            parentObject = Guid.Empty;
            stResult = null;
            if (string.IsNullOrEmpty(stFilePath) && !bSilent)
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = "DTM data (*.xml)|*.xml";
                    if (dialog.ShowDialog(SystemInstances.FrameForm) != DialogResult.OK)
                        return false;
                    stFilePath = dialog.FileName;
                }
            }
            IDTMProxy proxy = GetDtmProxy(nProjectHandle, objectGuid);
            if (proxy == null || string.IsNullOrEmpty(stFilePath))
                return false;
            XmlDocument doc = new XmlDocument();
            doc.Load(stFilePath);
            if (doc.DocumentElement.LocalName != "DtmExport" || doc.DocumentElement.GetAttribute("progId") != GetDtmProgID(nProjectHandle, objectGuid) || doc.DocumentElement.FirstChild == null)
            {
                stResult = string.Format(Strings.ErrorImportOtherDtm, Path.GetFileName(stFilePath));
                FdtHelper.LogFdtMessage(LogEventTypeEnum.Error, GetDtmDeviceTreeName(objectGuid, false), stResult);
                return false;
            }
            proxy.SetParameterXml(doc.DocumentElement.FirstChild.OuterXml);
            StoreDtmData(nProjectHandle, objectGuid, proxy);
            parentObject = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).ParentObjectGuid;
            stResult = doc.DocumentElement.FirstChild.OuterXml;
            return true;
        }

        #endregion

        #region Catalogue

        /// <summary>Lets the user pick DTMs of the catalogue (after a scan) and installs their device descriptions; null where cancelled.</summary>
        public IDeviceIdentification[] SelectAndInstallDtms(IWin32Window owner)
        {
            using (IDTMCatalog catalog = _runtimeFrame.GetDTMCatalog(DataAccessModeEnum.CurrentState, this))
            using (InstallDtmDialog dialog = new InstallDtmDialog())
            {
                dialog.Initialize(catalog, FdtOptionHelper.Options.CreateTemporaryDevdescFiles);
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                    return null;
                return dialog.InstalledDevices;
            }
        }

        public void RaiseDtmFoundDuringCatalogUpdate(FdtFoundDtmArgs args)
        {
            if (DtmFoundDuringCatalogUpdate != null)
                DtmFoundDuringCatalogUpdate(this, args);
        }

        #endregion
    }
}
