/*
 * Drives a bus scan below a root device: it loads the slave configurations documented in the
 * project, reads the slaves found online, shows them in a ScanControl, and lets the user
 * re-address, compare and import them. existingSlaves is keyed by address and is rebuilt at
 * construction and after each device created through the import dialog, while scannedSlaves holds
 * the last scan result. ScanControl and ScanDialog must be assigned before Scan runs or the
 * selection changes, since both are called directly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Scan
{
    internal class ScanDialogController
    {
        private List<SlaveConfig> scannedSlaves = new List<SlaveConfig>();
        /// <summary>
        /// Documented slaves keyed by bus address, compared against scanned slaves to find
        /// conflicts and differences.
        /// </summary>
        private Dictionary<byte, SlaveConfig> existingSlaves = new Dictionary<byte, SlaveConfig>();

        private IDeviceObject _rootDevice = null;
        private ASiAddressManager addressManager = new ASiAddressManager();
        private ScanControl _scanControl;
        private List<ASiSlaveNode> selectedNodes = new List<ASiSlaveNode>();
        private DeviceScanForm scanDialog;
        private ICreateDeviceDialog importDialog;
        /// <summary>
        /// Object selected in the project tree; it is the import dialog's target and is read by the
        /// catalogue filter on each check.
        /// </summary>
        private IMetaObject target = null;


        internal Dictionary<byte, SlaveConfig> ExistingSlaves { get { return existingSlaves; } }

        
        public ASiAddressManager AddressManager
        {
            get { return addressManager; }
        }

        public ScanControl ScanControl
        {
            get { return _scanControl; }
            set { _scanControl = value; }
        }

        public DeviceScanForm ScanDialog
        {
            get { return scanDialog; }
            set { scanDialog = value; }
        }

        internal List<ASiSlaveNode> SelectedNodes
        {
            get { return selectedNodes; }
            set
            {
                selectedNodes = value;
                // Copy is enabled only for a single selected slave, matching what CopyToProject
                // requires; a null list disables it.
                bool enableCopy = selectedNodes != null && selectedNodes.Count == 1;
                ScanDialog.EnableCopy(enableCopy);
            }
        }
        
        public ScanDialogController(IDeviceObject rootDevice)
        {
            _rootDevice = rootDevice;
            ReloadExistingSlaves(rootDevice);
        }

        private void ReloadExistingSlaves(IDeviceObject rootDevice)
        {
            List<SlaveConfig> existing = ConfigManager.LoadExistingSlaves(rootDevice);
            existingSlaves.Clear();

            foreach (SlaveConfig oldSlave in existing)
            {
                // Indexer assignment means two slaves with the same address keep the later one
                // instead of throwing.
                existingSlaves[oldSlave.Address] = oldSlave;
            }
        }

        /// <summary>
        /// open a connection to the target
        /// </summary>
        internal void Scan()
        {
            // Every exception is caught, shown as an error message and followed by closing the
            // scan dialog, so nothing propagates to the caller.
            try
            {
                ICustomScanService scanner = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICustomScanService).FullName) as ICustomScanService;

                using (scanner)
                {
                    // A failed Connect is turned into an OnlineManagerException so it gets the
                    // same message and dialog close as other connection errors.
                    if (scanner.Connect(_rootDevice))
                    {
                        // open the scan service - see ASiModuleType.MASTER for service id
                        IServiceReader reader = scanner.OpenScanService((ushort)ASiModuleType.MASTER);
                        // parse the service result
                        List<IScanConnector> scanResult = scanner.ParseScanResult(reader);
                        scanner.Disconnect();

                        List<SlaveConfig> newSlaves = new List<SlaveConfig>();
                        foreach (IScanConnector connector in scanResult)
                        {
                            SlaveConfig newSlave = new SlaveConfig();
                            // Each connector's parameter is consumed in a fixed order: an address
                            // byte, a nameplate byte, then a 16-bit ID.
                            IScanParameter identification = connector.GetParameter(256);
                            byte address = identification.Data.ReadByte();
                            byte nameplate = identification.Data.ReadByte();
                            ushort id = identification.Data.ReadUInt16();

                            newSlave.ApplyValues(address, nameplate, id);
                            newSlaves.Add(newSlave);
                        }

                        // The previous result is replaced only after every connector was parsed;
                        // the display and the address manager receive the same list.
                        scannedSlaves = newSlaves;
                        ScanControl.DisplaySlaves(scannedSlaves);
                        AddressManager.Slaves = scannedSlaves;
                    }
                    else
                    {
                        throw new OnlineManagerException(Strings.ErrorConnectTarget);
                    }
                }
            }
            catch (ApplicationNotLoggedInException ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
                Close();
            }
            catch (UnknownCommandException ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
                Close();
            }
            catch (OnlineManagerException ex)
            {
                SystemInstances.Engine.MessageService.Error(string.Format(Strings.ErrorDeviceConnection, ex.Message));
                Close();
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(string.Format(Strings.UnexpectedError, ex.Message));
                Close();
            }
        }

        private void Close()
        {
            // Does nothing when no dialog was assigned or it is already disposed, so the error
            // paths can call it at any point.
            if (scanDialog != null && !scanDialog.IsDisposed)
            {
                // close main dialog if not disposed
                scanDialog.Close();
            }
        }

        /// <summary>
        /// Moves each selected slave from its documented address to its NewAddress, then pauses one
        /// second. Errors are reported and passed on, and the scanner is disconnected in every
        /// case.
        /// </summary>
        internal void ReAddress()
        {
            DeviceScanner scanner = new DeviceScanner();
            try
            {
                scanner.Connect(_rootDevice);
                
                // A snapshot of the selection is walked, so a new selection assigned during the
                // prompts does not change this loop.
                List<ASiSlaveNode> addressTable = new List<ASiSlaveNode>(SelectedNodes);
                foreach (ASiSlaveNode node in addressTable)
                {
                    byte oldAddress = node.Config.Address;
                    byte newAddress = node.NewAddress;

                    // Only a target address already held by a slave with a different profile asks
                    // the user; Cancel skips just this slave and the loop goes on. An address held
                    // by an equal profile is changed without asking.
                    if (existingSlaves.ContainsKey(newAddress) && !existingSlaves[newAddress].IsProfileEqual(node.Config))
                    {
                        // there is already a slave on the asi bus with the new address 
                        // and a different configuration (id code or io code).
                        string addressStr = ASiAddressParser.Format(newAddress);
                        string result = string.Format(Strings.WarningScanConfigMismatch, addressStr);
                        PromptResult res = SystemInstances.Engine.MessageService.Prompt(result, PromptChoice.OKCancel, PromptResult.Cancel);

                        if (res == PromptResult.Cancel)
                        {
                            continue;
                        }
                    }
                    
                    // The node's address is updated only when the device confirmed the change, so
                    // a failed change keeps the old address.
                    if (scanner.ChangeAddress(oldAddress, newAddress))
                    {
                        // update the documented config and address of the slave in the node
                        node.Config.Address = node.NewAddress;
                    }
                }

                // wait for the devices restart and avoid of rescan errors
                {
                    // Delay counts DateTime ticks of 100 ns, so 10,000,000 ticks is one second of
                    // wait cursor; the finally block restores the previous cursor even if the
                    // pause throws.
                    Cursor busy_cursor = Cursor.Current;
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        Delay(10000000);
                    }
                    finally
                    {
                        Cursor.Current = busy_cursor;
                    }
                }
            }
            catch (OnlineManagerException ex)
            {
                SystemInstances.Engine.MessageService.Error(string.Format(Strings.ErrorDeviceConnection, ex.Message));
                throw ex;
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(string.Format(Strings.UnexpectedError, ex.Message));
                throw ex;
            }
            finally
            {
                scanner.Disconnect();
            }
        }

        /// <summary>
        /// Hack to make the dialog unresponsible for a while to avoid overruns.
        /// </summary>
        /// <param name="timeout"></param>
        private void Delay(int timeout)
        {
            // Loops until the given number of ticks has passed, calling Application.DoEvents so
            // the UI keeps painting and sleeping 1 ms each round.
            long now, started;
            now = started = DateTime.Now.Ticks;
            while (now < (started + timeout))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(1);
                now = DateTime.Now.Ticks;
            }
        }

        internal List<SlaveConfig> GetImportSlaves()
        {
            // Returns the configs of the selected nodes in selection order; an empty selection
            // gives an empty list.
            List<SlaveConfig> importSlaves = new List<SlaveConfig>();

            foreach (ASiSlaveNode node in SelectedNodes)
            {
                importSlaves.Add(node.Config);
            }

            return importSlaves;
        }

        /// <summary>
        /// An address with no documented slave counts as different; otherwise the ASi
        /// configurations decide.
        /// </summary>
        internal bool IsDifferent(SlaveConfig config)
        {
            if (existingSlaves.ContainsKey(config.Address))
            {
                return !config.IsAsiConfigEqual(existingSlaves[config.Address]);
            }

            return true;
        }

        /// <summary>
        /// True as soon as any selected slave differs from a documented slave at its address; an
        /// empty selection gives false.
        /// </summary>
        internal bool CheckOverwrite()
        {
            foreach (SlaveConfig slave in GetImportSlaves())
            {
                if (CheckOverwrite(slave))
                {
                    return true;
                }
            } 

            return false;
        }

        /// <summary>
        /// Unlike IsDifferent, an undocumented address returns false here, so only a differing
        /// documented slave reports an overwrite.
        /// </summary>
        private bool CheckOverwrite(SlaveConfig config)
        {
            if (existingSlaves.ContainsKey(config.Address))
            {
                return !config.IsAsiConfigEqual(existingSlaves[config.Address]);
            }

            return false;
        }

        /// <summary>
        /// Adds all selected slaves inside one compound undo action. If AddDevices returns false or
        /// throws, noError stays false and the finally block closes the action and then undoes it
        /// as a single step.
        /// </summary>
        internal void CopyAllToProject()
        {
            // open undos ctr
            IMetaObject device = _rootDevice.MetaObject;
            bool noError = false;
            IUndoManager mgr = SystemInstances.ObjectMgr.GetUndoManager(device.ProjectHandle);
            try
            {
                mgr.BeginCompoundAction(Strings.ScanASiCommandName);

                List<SlaveConfig> slaves = GetImportSlaves();
                noError = ConfigManager.AddDevices(device.ProjectHandle, device.ObjectGuid, slaves);
            }
            finally
            {
                // close undo ctr
                mgr.EndCompoundAction();
                
                if (!noError)
                {
                    mgr.Undo();
                }
            }
        }

        /// <summary>
        /// Works only with exactly one selected slave and no open import dialog; otherwise nothing
        /// happens. The scan dialog is hidden while the device catalogue is open and shown again
        /// when it closes.
        /// </summary>
        internal void CopyToProject()
        {
            if (SelectedNodes.Count == 1 && importDialog == null)
            {
                ASiSlaveNode scanInfo = SelectedNodes[0];
                ScanDialog.Hide();

                // show device catalog dialog to map scanned slave into our tree (cannot add slaves otherwise)
                IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;

                IDeviceCatalogueFilter filter = null;
                Guid rootGuid = _rootDevice.MetaObject.ObjectGuid;
                IDeviceManager2 deviceManager = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager2;
                target = GetSelectedObject(primaryProject);
                // The catalogue offers only devices CheckImportPossible accepts; the delegate
                // reads the target field at each call, so ChangeDeviceTreeSelection affects later
                // checks.
                filter = new ScanDeviceFilter()
                {
                    check = delegate(IDeviceDescription device)
                    {
                        return CheckImportPossible(target, scanInfo, device);
                    }
                };
                importDialog = deviceManager.GetCreateDeviceDialog(target, filter);
                
                // For each created device the scanned configuration is written to it, the root
                // device is looked up again, existingSlaves is rebuilt and the tree is redrawn so
                // its difference markers match the project.
                EventHandler createdDeviceHandler = delegate(object e, EventArgs args)
                {
                    Guid newGuid = importDialog.CreatedDevice;
                    if (scanInfo != null)
                    {
                        ConfigManager.UpdateSlave(primaryProject.Handle, newGuid, scanInfo.Config);
                    }

                    _rootDevice = deviceManager.CreateInfo(primaryProject.Handle, rootGuid).Object as IDeviceObject;
                    // update existing slaves
                    ReloadExistingSlaves(_rootDevice);
                    // refresh import indicators on tree                        
                    ScanControl.DisplaySlaves(scannedSlaves);
                };
                importDialog.DeviceCreated += createdDeviceHandler;

                Form form = importDialog as Form;
                // Closing the catalogue detaches the created-device handler and clears
                // importDialog, which lets CopyToProject open a new one.
                FormClosedEventHandler formCosedHandler = delegate(object e, FormClosedEventArgs args)
                {
                    importDialog.DeviceCreated -= createdDeviceHandler;
                    importDialog = null;
                    ScanDialog.Show(SystemInstances.FrameForm);
                };
                form.FormClosed += formCosedHandler;

                form.Show(SystemInstances.FrameForm);
            }
        }

        /// <summary>
        /// Accepts only slave-type devices when a target is selected that is the root device or a
        /// documented slave. Such a device matches if it is the root's default slave ID, or if one
        /// of its child connectors carries a profile equal to the scanned slave's.
        /// </summary>
        private bool CheckImportPossible(IMetaObject target, ASiSlaveNode scanInfo, IDeviceDescription device)
        {
            if (device.DeviceIdentification.Type == ASiModuleType.SLAVE && target != null)
            {
                // check if it is a local node of our master
                bool targetIsKnown = false;
                if (_rootDevice.MetaObject != null && target.ObjectGuid == _rootDevice.MetaObject.ObjectGuid)
                {
                    targetIsKnown = true;
                }
                else
                {
                    // check if is some other slave
                    foreach (SlaveConfig config in existingSlaves.Values)
                    {
                        if (config.ObjectGuid == target.ObjectGuid)
                        {
                            targetIsKnown = true;
                        }
                    }
                }

                if (targetIsKnown)
                {
                    if (ConfigManager.GetDefaultDeviceID(_rootDevice) == device.DeviceIdentification.Id)
                    {
                        // it's the default slave, which is always matching
                        return true;
                    }

                    foreach (IConnector con in device.Connectors)
                    {
                        if (con.ConnectorRole == ConnectorRole.Child)
                        {
                            SlaveConfig newSlave = new SlaveConfig();
                            newSlave.LoadAsiData(con);
                            if (newSlave.IsProfileEqual(scanInfo.Config))
                            {
                                // found device that has identfiable material constraint info
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps the target in step with the project tree selection and forwards it to an open
        /// import dialog.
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
        /// Returns an object only when exactly one tree node is selected; no project, no selection
        /// or several nodes give null.
        /// </summary>
        private IMetaObject GetSelectedObject(IProject primaryProject)
        {
            if (primaryProject != null)
            {
                ISVNode[] nodes = primaryProject.SelectedSVNodes;
                if (nodes != null && nodes.Length == 1)
                {
                    return nodes[0].GetObjectToRead();
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Adapts a predicate to the catalogue filter interface; check must be set before Match is
    /// called.
    /// </summary>
    internal class ScanDeviceFilter : IDeviceCatalogueFilter
    {
        internal Predicate<IDeviceDescription> check;

        public bool Match(IDeviceDescription device)
        {
            return check.Invoke(device);
        }
    }
}
