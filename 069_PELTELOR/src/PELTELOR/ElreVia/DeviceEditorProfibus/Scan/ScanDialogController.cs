/*
 * Drives the Profibus scan dialog. Scan asks a DeviceScanner for the slaves found below the root
 * device and hands them to the form. ReloadExistingSlaves reads the slaves already configured in
 * the project, so scanned entries can be matched to them by station address. The form fills
 * SelectedNodes and SelectedModules, and CopyToProject then opens a create-device dialog whose
 * catalogue filter accepts only devices matching the scanned ident number or module configuration.
 * The scan form is hidden while that dialog is open. ScanDialog must be assigned before Scan or
 * any reload, and Dispose detaches the project-change handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;
using PELTELOR.ElreVia.DeviceEditorProfibus.Config;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Scan
{
    class ScanDialogController
    {
        /// <summary>
        /// Result of the last Scan, replaced as a whole each time. It is never null after Scan
        /// returns.
        /// </summary>
        List<ScanInfo> scannedSlaves = new List<ScanInfo>();
        IDeviceObject _rootDevice;
        int _rootProjectHandle;
        Guid _rootGuid;
        IProjectStructure ps;

        internal List<ScanInfo> SelectedNodes
        {
            get { return selectedNodes; }
            set { selectedNodes = value; }
        }
        List<ScanInfo> selectedNodes = new List<ScanInfo>();

        internal List<ScanTableSubNode> SelectedModules
        {
            get { return selectedModules; }
            set { selectedModules = value; }
        }
        List<ScanTableSubNode> selectedModules = new List<ScanTableSubNode>();

        /// <summary>
        /// Slaves configured below the root device in the project, filled by ReloadExistingSlaves;
        /// until that runs, FindProjectedSlave finds nothing.
        /// </summary>
        List<SlaveConfig> existingSlaves = new List<SlaveConfig>();

        
        DeviceScanner scanner = new DeviceScanner();

        /// <summary>
        /// A slave copy needs no module selected and a module copy needs exactly one, so the two
        /// flags never hold together and the XOR is true whenever either one is.
        /// </summary>
        internal bool IsCopyEnabled
        {
            get { return IsSlaveCopyEnabled ^ IsModuleCopyEnabled; }
        }

        /// <summary>
        /// True only when no slave row is selected, exactly one module row is, and the project
        /// already has a slave at that module's station address with the same ident number as the
        /// scanned one.
        /// </summary>
        bool IsModuleCopyEnabled
        {
            get
            { 
                bool isModule = this.selectedModules != null && this.selectedModules.Count == 1;
                if (this.selectedNodes == null || this.selectedNodes.Count == 0)
                {
                    if (isModule)
                    {
                        SlaveConfig projectedSlave = FindProjectedSlave(this.selectedModules[0].ScanInfo.stationAddress);
                        bool enabled = projectedSlave != null && projectedSlave.comParameters.identNumber == this.selectedModules[0].ScanInfo.identNr;
                        return enabled;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when exactly one non-master slave row is selected and no module row.
        /// </summary>
        bool IsSlaveCopyEnabled
        {
            get
            {
                bool isSlave = this.selectedNodes != null && this.selectedNodes.Count == 1 && !this.selectedNodes[0].isMaster;
                return isSlave && (this.selectedModules == null || this.selectedModules.Count == 0);
            }
        }

        /// <summary>
        /// Keeps the root's project handle and guid so the root object can be read again after a
        /// change. Change notification is set up only when the object manager provides
        /// IObjectManager8, and it uses the primary project's structure.
        /// </summary>
        public ScanDialogController(IDeviceObject rootDevice)
        {
            this._rootDevice = rootDevice;
            _rootProjectHandle = rootDevice.MetaObject.ProjectHandle;
            _rootGuid = rootDevice.MetaObject.ObjectGuid;
     
            IObjectManager8 om = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IObjectManager).FullName) as IObjectManager8;
            if (om != null)
            {
                int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                ps = om.GetProjectStructure(handle);
                ps.Changed += ProjectChanged;
            }
        }

        /// <summary>
        /// Unhooks ProjectChanged so the project structure no longer calls into this controller; a
        /// second call does nothing more.
        /// </summary>
        public void Dispose()
        {
            if (ps != null)
            {
                ps.Changed -= ProjectChanged;
                ps = null;
            }
        }

        private void ProjectChanged(object sender, PSChangedEventArgs e)
        {
            // A change of the root device (a slave added below it) stores a new object of it, which detaches the
            // one read before (its MetaObject is null then): it is read again, as 028's scan controller does.
            _rootDevice = scanner.DeviceManager.CreateInfo(_rootProjectHandle, _rootGuid).Object as IDeviceObject;
            ReloadExistingSlaves();
        }

        /// <summary>
        /// Linear search that returns the first slave with that station address, or null.
        /// </summary>
        internal SlaveConfig FindProjectedSlave(uint stationAddress)
        {
            foreach (SlaveConfig slave in existingSlaves)
            {
                if (slave.comParameters.stationAddress == stationAddress)
                    return slave;
            }
            return null;
        }

        /// <summary>
        /// Same lookup over the last scan result.
        /// </summary>
        internal ScanInfo FindScannedSlave(ushort stationAddress)
        {
            foreach (ScanInfo slave in this.scannedSlaves)
            {
                if (slave.stationAddress == stationAddress)
                    return slave;
            }
            return null;
        }


        /// <summary>
        /// Rereads the configured slaves and redraws the scan list so its comparison with the
        /// project is current; scanDialog must already be set.
        /// </summary>
        internal void ReloadExistingSlaves()
        {
            ReloadExistingSlaves(_rootDevice);
            scanDialog.DisplaySlaves(scannedSlaves);
        }

        private void ReloadExistingSlaves(IDeviceObject rootDevice)
        {
            ProfibusData data = new ProfibusData();
            List<SlaveConfig> slaves = data.LoadSlaves(rootDevice, true);
            this.existingSlaves = slaves;
        }

        /// <summary>
        /// If the scanner throws, the assignment is skipped and the previous result is shown again
        /// before the exception propagates. A null result becomes an empty list, so the form always
        /// gets a list.
        /// </summary>
        internal void Scan()
        {
            try
            {
                scannedSlaves = scanner.Scan(_rootDevice);
            }
            finally
            {
                if (scannedSlaves == null)
                    scannedSlaves = new List<ScanInfo>();
                scanDialog.DisplaySlaves(scannedSlaves);
            }
        }

        DeviceScanForm scanDialog;

        public DeviceScanForm ScanDialog
        {
            get { return scanDialog; }
            set { scanDialog = value; }
        }

        /// <summary>
        /// Open create-device dialog, if any. While it is non-null, a second copy cannot start
        /// until its form closes.
        /// </summary>
        ICreateDeviceDialog importDialog;
        /// <summary>
        /// Object the new device is created under. It is kept in a field so
        /// ChangeDeviceTreeSelection can replace it while the dialog is open.
        /// </summary>
        IMetaObject target;

        /// <summary>
        /// Runs at most one of the two copies, since their conditions exclude each other.
        /// </summary>
        internal void CopyToProject()
        {
            if (IsSlaveCopyEnabled)
            {
                CopySlaveToProject();
            }
            if (IsModuleCopyEnabled)
            {
                CopyModuleToProject();
            }
        }

        /// <summary>
        /// The target is whatever single node is selected in the device tree. The filter accepts
        /// only DP slaves whose ident number equals the scanned one, and only when the target is
        /// the root or an existing slave.
        /// </summary>
        internal void CopySlaveToProject()
        {
            if (SelectedNodes.Count == 1 && importDialog == null)
            {
                ScanInfo scanInfo = SelectedNodes[0];

                if (scanInfo.isMaster)
                {
                    SystemInstances.Engine.MessageService.Prompt(Strings.MessageIsMaster, PromptChoice.OK, PromptResult.OK);
                    return;
                }
                ScanDialog.Hide();
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                Guid g = this._rootDevice.MetaObject.ObjectGuid;

                IDeviceManager2 dm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager2;
                target = GetSelectedObject(project);
                ScanDeviceFilter filter = new ScanDeviceFilter();
                // The lambda reads the target field at each match, so a later
                // ChangeDeviceTreeSelection also changes what the filter accepts.
                filter.check = (device) => CheckImportPossible(target, scanInfo.identNr, device);
                importDialog = dm.GetCreateDeviceDialog(target, filter);
                // Each created device gets the scanned station address and the root device's
                // default watchdog time.
                EventHandler createdDeviceHandler =
                    (object o, EventArgs e) =>
                    {
                        Guid createdDevice = importDialog.CreatedDevice;
                        if (scanInfo != null)
                        {
                            ProfibusData data = new ProfibusData();
                            uint watchdog = data.GetDefaultWatchdogTime(_rootDevice);
                            data.InitSlave(project.Handle, createdDevice, scanInfo.stationAddress, watchdog);
                        }
                    };
                importDialog.DeviceCreated += createdDeviceHandler;

                Form d = importDialog as Form;
                // Unsubscribing and clearing importDialog on close let the next copy open a new
                // dialog; the scan form is then shown again over the main frame.
                FormClosedEventHandler closeHandler =
                    (object o, FormClosedEventArgs e) =>
                    {
                        importDialog.DeviceCreated -= createdDeviceHandler;
                        importDialog = null;
                        ScanDialog.Show((IWin32Window)SystemInstances.FrameForm);
                    };

                d.FormClosed += closeHandler;
                d.Show((IWin32Window)SystemInstances.FrameForm);
            }
        }

        /// <summary>
        /// Creates a module under the project slave at the scanned station address. That slave's
        /// node is selected in the structured view first, so the device tree matches the dialog's
        /// target.
        /// </summary>
        private void CopyModuleToProject()
        {
            if (SelectedModules.Count == 1 && importDialog == null)
            {
                ScanTableSubNode node = SelectedModules[0];

                if (node != null)
                {
                    ScanDialog.Hide();
                    IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                    Guid g = this._rootDevice.MetaObject.ObjectGuid;

                    IDeviceManager2 dm = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager2;
                    SlaveConfig projectedSlave = FindProjectedSlave(node.ScanInfo.stationAddress);

                    Guid moduleGuid = projectedSlave.guid;
                    target = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, moduleGuid);
                    Guid baseGuid = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
                    IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(project.Handle, baseGuid);
                    ISVNode svNode = sv.GetNode(moduleGuid);
                    project.SelectSVNodes(new ISVNode[] { svNode }, false);

                    ScanDeviceFilter filter = new ScanDeviceFilter();
                    // Accepts only module descriptions whose configuration bytes equal the scanned
                    // module's bytes, with the target being the slave or one of its modules.
                    filter.check = (device) => CheckModuleImportPossible(projectedSlave, target, node.IOConfig, device);
                    importDialog = dm.GetCreateDeviceDialog(target, filter);

                    Form d = importDialog as Form;
                    FormClosedEventHandler closeHandler =
                              (object o, FormClosedEventArgs e) =>
                            {
                                importDialog = null;
                                ScanDialog.Show((IWin32Window)SystemInstances.FrameForm);
                            };

                    d.FormClosed += closeHandler;
                    d.Show((IWin32Window)SystemInstances.FrameForm);

                }
            }
        }

        /// <summary>
        /// Reads the slave's configuration again, puts it in place of the old entry at the same
        /// index of existingSlaves, and updates the form's model. projectedSlave must be an entry
        /// of existingSlaves, since its index is reused.
        /// </summary>
        private void RefreshModule(SlaveConfig projectedSlave, int projectHandle, Guid moduleGuid)
        {
            ProfibusData data = new ProfibusData();
            IDeviceManagerInfo info = data.DeviceManager.CreateInfo(projectHandle, projectedSlave.guid);
            SlaveConfig slaveConfig = data.LoadSlaveConfig(info, true);
            int index = existingSlaves.IndexOf(projectedSlave);
            existingSlaves[index] = slaveConfig;
            ScanDialog.UpdateModel(slaveConfig);
        }

        /// <summary>
        /// Called when the device tree selection changes; an open create dialog is moved to the new
        /// target.
        /// </summary>
        internal void ChangeDeviceTreeSelection(IProject project)
        {
            target = GetSelectedObject(project);
            if (importDialog != null)
            {
                importDialog.ChangeTarget(target);
            }
        }

        /// <summary>
        /// Returns the selected object only when exactly one node is selected. No project, no
        /// selection or several nodes give null.
        /// </summary>
        IMetaObject GetSelectedObject(IProject primaryProject)
        {
            if (primaryProject != null)
            {
                ISVNode[] svNodes = primaryProject.SelectedSVNodes;
                if (svNodes != null && svNodes.Length == 1)
                {
                    IMetaObject metaObj1 = svNodes[0].GetObjectToRead() as IMetaObject;
                    return metaObj1;
                }
            }
            return null;
        }

        private bool CheckImportPossible(IMetaObject target, uint identNr, IDeviceDescription device)
        {
            //Copy  is enabled for all slaves except the master
            //Target for import may only be a master or a slave
            if (device.DeviceIdentification.Type == ModuleTypeIds.DpSlave && ! (device.DeviceIdentification is IModuleIdentification) 
                    && target != null)
            {
                // The target must be the root device itself or one of its configured slaves. The
                // MetaObject null check covers a root object that has been detached.
                bool matchingType = false;
                if (_rootDevice.MetaObject != null && target.ObjectGuid == _rootDevice.MetaObject.ObjectGuid)
                {
                    matchingType = true;
                }
                else
                {
                    foreach (SlaveConfig s in this.existingSlaves)
                    {
                        if (s.guid == target.ObjectGuid)
                        {
                            matchingType = true;
                        }
                    }
                }

                //A slave with correct identnr needs to be selected
                if (matchingType)
                {
                    // One connector whose slave parameter data carries a matching two-byte ident
                    // number is enough. The number is big-endian, so bytes 0x08, 0x0A give 8 * 256
                    // + 10 = 2058.
                    foreach (IConnector connector in device.Connectors)
                    {
                        ParameterSetAdapter pa = new ParameterSetAdapter(connector.HostParameterSet as IParameterSet2);
                        StructParameter identNumber = pa.ReadStruct(SlaveParams.SlavePrmData.Id);
                        if (identNumber.Exists)
                        {
                            byte[] identNumberBytes = (byte[])identNumber.ReadArray<byte>(SlavePrmDataComponents.identNumber.Name);
                            if (identNumberBytes.Length == 2)
                            {
                                uint parsedIdentNo = identNumberBytes[0] * 256u + identNumberBytes[1];
                                if (parsedIdentNo == identNr)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        private bool CheckModuleImportPossible(SlaveConfig projectedSlave, IMetaObject target, IdentifierFormat ioConfig, IDeviceDescription device)
        {
            if (device.DeviceIdentification.Type == ModuleTypeIds.DpSlave && device.DeviceIdentification is IModuleIdentification 
                    && target != null)
            {
                //Check if target is a slave
                bool matchingType = false;
                // The target must be the projected slave or one of its modules.
                if (target.ObjectGuid == projectedSlave.guid)
                {
                    matchingType = true;
                }
                else
                {
                    foreach (ModuleDevice module in projectedSlave.modules)
                    {
                        if (module.guid == target.ObjectGuid)
                        {
                            matchingType = true;
                        }
                    }
                }

                //Check if module selected has correct identification
                if (matchingType)
                {
                    // Only the first connector with a module index parameter decides: its
                    // ConfigData bytes are compared with the scanned identifier's bytes.
                    foreach (IConnector connector in device.Connectors)
                    {
                        IParameterSet2 parameterSet = connector.HostParameterSet as IParameterSet2;
                        IParameter indexParameter = connector.HostParameterSet.GetParameter(ModuleParams.ModuleIndex.Id);
                        if (indexParameter != null)
                        {
                            ParameterSetAdapter pa = new ParameterSetAdapter(parameterSet);
                            byte[] moduleIdBytes = (byte[])pa.ReadArray<byte>(ModuleParams.ConfigData.Id);
                            return ioConfig.IsEqual(moduleIdBytes);
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Returns null when slave is null, there is no primary project, or the slave's guid does
        /// not resolve to a device.
        /// </summary>
        internal GsdFile LoadGsd(SlaveConfig slave)
        {
            if (slave != null)
            {
                IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
                if (primaryProject != null)
                {
                    IDeviceManagerInfo info = ProfibusConfigController.GetInstance().DeviceManager.CreateInfo(primaryProject.Handle, slave.guid);
                    if (info != null && info.IsDevice)
                    {
                        GsdFile gsdFile = ProfibusConfigController.GetInstance().GsdBuffer.GetGsd(info.Object as IDeviceObject);
                        return gsdFile;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Starts true. With a GSD file, the result follows whether the file declares DPV1 data
        /// types and the dpv1_slave property, which defaults to false. Any module of the slave with
        /// fParam set makes the result true regardless.
        /// </summary>
        internal bool CheckExtendedSIFenabled(GsdFile gsdFile, SlaveConfig slave)
        {
            bool result = true;

            if (gsdFile != null)
            {
                bool enabled =  (gsdFile.Dpv1DataTypes && gsdFile.GetBoolProperty("dpv1_slave", false));
                result = enabled;
            }
            if (slave != null)
            {
                foreach (ModuleDevice d in slave.modules)
                {
                    if (d.module.fParam != null)
                    {
                        result = true;
                        break;
                    }
                }
            }
            
            return result;
        }
    }

    /// <summary>
    /// Adapts a predicate to the device catalogue filter. Any exception from the predicate counts
    /// as no match, and an unset check therefore rejects every device.
    /// </summary>
    class ScanDeviceFilter : IDeviceCatalogueFilter
    {
        internal Predicate<IDeviceDescription> check;

        #region IDeviceCatalogueFilter Members

        public bool Match(IDeviceDescription device)
        {
            try
            {
                return check(device);
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
