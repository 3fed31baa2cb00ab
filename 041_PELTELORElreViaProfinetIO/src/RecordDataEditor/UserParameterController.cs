/*
 * Drives the record data editor for a Profinet IO connector. It binds the parameter tree model and
 * control to an editor, loads the submodule instance data and the matching GSDML description, and
 * reads or writes record data over the network. Init resolves the module and slave connectors and
 * builds one ProfinetServices that both the read and the write service share. LoadData then builds
 * recordDataInfo, which pairs each readable record with a prebuilt read command. Online reads and
 * writes run as queues handled strictly in sequence: each service callback stores its response and
 * sends the next request, and once the queue is empty all responses are evaluated together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.Types;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.ProfinetIO.Config;
using PELTELOR.ElreVia.ProfinetIO.Data;
using PELTELOR.ElreVia.ProfinetIO.GSDML;
using PELTELOR.ElreVia.ProfinetIO.Scan;
using PELTELOR.ElreVia.ProfinetIO.Import;
using PELTELOR.ElreVia.ProfinetIO.PNStructures;
using PELTELOR.ElreVia.ProfinetIO.OnlineServices;
using PELTELOR.ElreVia.ProfinetIO.Utility;
using PELTELOR.ElreVia.ProfinetIO.Online;

namespace PELTELOR.ElreVia.ProfinetIO.RecordDataEditor
{

    internal partial class UserParameterController
    {
        /// <summary>
        /// Created in Register and disposed in Unregister; Reload and Save hand their work to it.
        /// </summary>
        private UpdateHandler updateHandler;
        IConnectorEditor editor;
        private bool _isOnline;
        private PNIOUsrPrmTreeModel parameterModel;
        private UserParameterControl userParameterControl;

        private PELTELOR.ElreVia.ProfinetIO.GSDML.ISO15745Profile gsd;

        /// <summary>
        /// Submodule instances read from the connector in LoadData. FinishProcessing overwrites
        /// their record data, and WriteOnlineRecordData sends it.
        /// </summary>
        private List<Submodule> submodules;
        private IDeviceIdentification deviceID;
        /// <summary>
        /// True when the edited connector has module type 84. In that case a single submodule is
        /// matched against the GSD submodule list instead of a module or access point description.
        /// </summary>
        private bool isSubmoduleDevice;

        /// <summary>
        /// Both services wrap the same ProfinetServices instance created in Init, so reads and
        /// writes go to the same slave and master.
        /// </summary>
        private RecordDataReadService recordDataReadService;
        private RecordDataWriteService recordDataWriteService;

        /// <summary>
        /// Addressing data loaded by Init. CreateRecordDataInfo copies the slot, the device and
        /// vendor IDs and the instance into each read command, so Init must run before LoadData.
        /// </summary>
        private Module module;
        private SlaveIdentification slaveCom;
        private SlaveParamters slaveParams;
        private ushort uuidInstance;
        /// <summary>
        /// One entry per record that both the GSD and the instance data hold and that is not
        /// logically mapped. Its Count decides whether the control stays locked.
        /// </summary>
        private List<RecordDataInfo> recordDataInfo;

        /// <summary>
        /// Index of the next command to send in each queue; it is advanced when a command is sent,
        /// so while a request is in flight it already points past that request.
        /// </summary>
        private int commandQueueIndex;
        private int writeQueueIndex;
        /// <summary>
        /// Responses are appended in completion order, which is also the send order, because the
        /// next request is sent only after the previous callback.
        /// </summary>
        private List<RecordDataReadCommand> commandQueue = new List<RecordDataReadCommand>();
        private List<RecordDataReadCommand> commandResponses = new List<RecordDataReadCommand>();
        private List<RecordDataWriteCommand> writeCommandQueue = new List<RecordDataWriteCommand>();
        private List<RecordDataWriteCommand> writeResponses = new List<RecordDataWriteCommand>();
        

        #region Constructors
        internal UserParameterController(UserParameterControl userParameterControl)
		{
            this.userParameterControl = userParameterControl;
        }
        #endregion

        #region Handle online events
        /// <summary>
        /// Register for update handling
        /// </summary>
        internal void Register(IConnectorEditor editor)
        {
            // The order matters: the model is linked to this controller and the control before
            // UpdateHandler receives it, and the online state is read once before subscribing, so
            // IsOnline is valid before any change event arrives.
            this.editor = editor;
            this.parameterModel = new PNIOUsrPrmTreeModel();
            ParameterModel.Controller = this;
            this.userParameterControl.Model = ParameterModel;

            this.updateHandler = new UpdateHandler(editor, ParameterModel);

            this.CheckOnline();
            this.editor.ConnectorEditorFrame.OnlineStateChanged += OnlineStateChanged;


            // Init runs only when the frame yields a connector; otherwise the services stay null
            // and online reads and writes do nothing.
            IConnector con = editor.ConnectorEditorFrame.GetConnector(editor.ConnectorId, false);
            if (con != null)
            {
                this.Init(con);
            }
        }

        /// <summary>
        /// Online state was changed
        /// </summary>
        private void OnlineStateChanged(Object sender, EventArgs e)
        {
            this.CheckOnline();
            // Expects recordDataInfo to have been built by LoadData. The control stays locked
            // while there is nothing to read or write.
            this.LockControl(this.recordDataInfo.Count == 0);
        }

        private void CheckOnline()
        {
            // If the frame has no online mode, IsOnline keeps its previous value; otherwise any
            // non-empty online application GUID counts as online.
            IHasOnlineMode online = this.editor.ConnectorEditorFrame as IHasOnlineMode;
            if (online != null)
            {
                this.IsOnline = (online.OnlineState.OnlineApplication != System.Guid.Empty);
            }
        }

        /// <summary>
        /// returns TRUE if we are in online-mode
        /// </summary>
        public bool IsOnline
        {
            get { return _isOnline; }
            private set { this._isOnline = value; }
        }

        /// <summary>
        /// Liefert das UserPrg-Model des Editors
        /// </summary>
        internal PNIOUsrPrmTreeModel ParameterModel
        {
            get { return this.parameterModel; }
            set { this.parameterModel = value; }
        }

        /// <summary>
        /// Yields the UserParameterEditor's control
        /// </summary>
        public UserParameterControl UserParameterControl
        {
            get { return this.userParameterControl; }
            set { this.userParameterControl = value; }
        }


        /// <summary>
        /// Unregister for update handling
        /// </summary>
        internal void Unregister(IConnectorEditor editor)
        {
            // Detaches from the editor stored by Register, not from the argument, so this only
            // works after Register has run.
            this.editor.ConnectorEditorFrame.OnlineStateChanged -= this.OnlineStateChanged;
            this.updateHandler.Dispose();
        }

        /// <summary>
        /// Reloads all data
        /// </summary>
        public void Reload()
        {
            // Reloads the connector data
            this.parameterModel.EnableEvents = false;
            // Model events are off while the handler reloads, so the model does not react to each
            // intermediate change. They are switched back on before the control redraws the record
            // data.
            this.updateHandler.Reload();

            this.parameterModel.EnableEvents = true;

            UserParameterControl.DisplayRecordData();
        }

        internal void DisplayData()
        {
            this.UserParameterControl.UpdateValues();
        }

        internal void DisplayRecordData()
        {
            // Picks the GSD description in the same way as CreateRecordDataInfo: the single
            // submodule of a submodule device by its ID, else the module item, else the device
            // access point parsed from the device ID. If nothing matches, nothing is displayed.
            if (gsd != null)
            {
                if (this.deviceID is IModuleIdentification)
                {
                    IModuleIdentification moduleID = this.deviceID as IModuleIdentification;
                    if (isSubmoduleDevice && this.submodules.Count == 1)
                    {
                        // search the submodule object with the id
                        SubmoduleItemT submoduleItem = null;
                        ObjectT[] submodules = this.gsd.ProfileBody.ApplicationProcess.SubmoduleList;
                        if (this.submodules != null)
                        {
                            // The loop does not stop at a match, so if several entries share the
                            // ID, the last one is used.
                            foreach (ObjectT submodule in submodules)
                            {
                                if (submodule.ID == moduleID.ModuleId)
                                {
                                    submoduleItem = submodule as SubmoduleItemT;
                                }
                            }
                        }
                        if (submoduleItem != null)
                        {
                            GsdSubmodule gsdSubmodule = RecordDataFactory.GetSubmodule(submoduleItem, 0);
                            this.parameterModel.DisplayRecordData(this.gsd, this.submodules[0], gsdSubmodule);

                        }
                    }
                    else
                    {
                        string moduleItemId = moduleID.ModuleId;
                        ModuleItemT moduleItem = this.gsd.GetModuleItem(moduleItemId);
                        if (moduleItem != null)
                        {
                            List<GsdSubmodule> gsdSubmodules = RecordDataFactory.GetModuleConfig(moduleItem);
                            this.parameterModel.DisplayRecordData(this.gsd, this.submodules, gsdSubmodules);
                        }
                    }
                }
                else
                {
                    string slaveId = string.Empty;
                    string version = string.Empty;
                    string physId = string.Empty;
                    // Only physId from the split device ID is used, to find the access point;
                    // slaveId and version are ignored.
                    if (ScanDialogController.SplitDevdescID(this.deviceID.Id, ref slaveId, ref version, ref physId))
                    {
                        DeviceAccessPointItemT deviceAccessPoint = gsd.GetDeviceAccessPointItem(physId);
                        if (deviceAccessPoint != null)
                        {
                            List<GsdSubmodule> gsdSubmodules = RecordDataFactory.GetDAPConfig(deviceAccessPoint);
                            this.parameterModel.DisplayRecordData(this.gsd, this.submodules, gsdSubmodules);
                        }
                    }
                }
            }
        }

        internal void Save(bool bCommit)
        {
            this.updateHandler.Save(bCommit);
        }
        #endregion

        #region Load and save model data from a connector

        /// <summary>
        /// Lädt die Daten aus der übergebenen Klammer
        /// </summary>
        public void LoadData(IConnector con)
        {
            PELTELOR.ElreVia.ProfinetIO.Data.SubModuleData sysData = PELTELOR.ElreVia.ProfinetIO.Data.SubModuleDataFactory.CreateInstance(con);
            // Must be set before CreateRecordDataInfo below, which branches on it.
            this.isSubmoduleDevice = con.ModuleType == 84;
            this.submodules = sysData.ReadSubmodules(con);

            // the gsd xml is needed to get additional infos not stored in the instance data
            IDeviceObject dev = this.editor.ConnectorEditorFrame.GetAssociatedDeviceObject(false);
            this.deviceID = dev.DeviceIdentification;
            this.gsd = GsdmlBuffer.GetGsdml(this.editor, dev);
            this.recordDataInfo = CreateRecordDataInfo(this.gsd, this.deviceID, this.submodules);
            this.LockControl(this.recordDataInfo.Count == 0);

            HideParameterDelegate hideParamHandler = this.editor.GetParameterFilter();
            if (hideParamHandler != null)
            {
                foreach (Submodule submodule in this.submodules)
                {
                    // The counter is the record's position within its submodule. For the third
                    // record of submodule 2, for example, the filter gets CreateRecordDataID(2,
                    // 2), so reordering records changes which IDs are tested.
                    int iRecordData = 0;
                    foreach (RecordData record in submodule.recordData)
                    {
                        int recordDataID = ParamIDFactory.CreateRecordDataID(submodule.submoduleNr, iRecordData);
                        // Records that the filter reports get isMappedLogical set, and
                        // CreateRecordDataInfo checks that flag to leave them out of the queues.
                        record.isMappedLogical = hideParamHandler(recordDataID, new string[0]);
                        iRecordData++;
                    }
                }
            }
        }

        /// <summary>
        /// Speichert die Parameter in der übergebenen Klammer
        /// </summary>
        public void SaveData(IConnector con)
        {
            PELTELOR.ElreVia.ProfinetIO.Data.SubModuleData sysData = PELTELOR.ElreVia.ProfinetIO.Data.SubModuleDataFactory.CreateInstance(con);
            // Writes back the same submodule objects that online reads may have updated.
            sysData.SaveSubmodules(con, this.submodules);
        }
        #endregion

        public void Init(IConnector  connector)
        {
            ConfigManager configManager = ConfigController.GetInstance().ConfigManager;

            IDeviceManager mgr = ConfigController.GetInstance().DeviceManager;
            IConnector slaveConnector = null;
            IConnector moduleConnector = null;
            // The connector's type decides how the module and slave connectors are found. Type 81
            // uses the connector for both. Type 82 treats it as the module and finds the slave
            // through its parent. Type 84 treats it as a submodule and walks up two parents. Any
            // other type leaves both null for the loaders below.
            if (connector.ModuleType == 81)
            {
                moduleConnector = connector;
                slaveConnector = connector;
            }
            else if (connector.ModuleType == 82)
            {
                moduleConnector = connector;
                IDeviceManagerInfo parent = mgr.GetParent(moduleConnector);
                slaveConnector = configManager.GetSlaveChildConnector(parent);
            }
            else if (connector.ModuleType == 84)
            {
                IConnector submoduleConnector = connector;
                IDeviceManagerInfo parent = mgr.GetParent(submoduleConnector);
                moduleConnector = configManager.GetModuleChildConnector(parent);
                IDeviceManagerInfo parent2 = mgr.GetParent(moduleConnector);
                slaveConnector = configManager.GetSlaveChildConnector(parent2);
            }

            module = PELTELOR.ElreVia.ProfinetIO.Data.ModuleData.LoadModule(moduleConnector);

            slaveCom = PELTELOR.ElreVia.ProfinetIO.Data.SlaveData.LoadSlaveIdentification(slaveConnector);

            slaveParams = PELTELOR.ElreVia.ProfinetIO.Data.SlaveData.LoadSlaveParameters(slaveConnector);

            uuidInstance = PELTELOR.ElreVia.ProfinetIO.Data.SlaveData.GetUUIDInstance(slaveConnector);

            // The slave's IP address and the GUID of the slave's parent master address every
            // request that the read and write services send.
            byte[] ip = slaveCom.IPAddress;
            ProfinetServices service = new ProfinetServices();
            service.SlaveAddress = IPTool.ConvertIPBytes(ip);
            IDeviceManagerInfo master = mgr.GetParent(slaveConnector);
            service.MasterGuid = master.ObjectGuid;

            // The services are created only once, so later Init calls keep the address and master
            // from the first call.
            if (this.recordDataReadService == null)
            {
                this.recordDataReadService = new RecordDataReadService(service);
            }

            if (recordDataWriteService == null)
            {
                this.recordDataWriteService = new RecordDataWriteService(service);
            }

            // Starts locked; LoadData and OnlineStateChanged unlock the control only when
            // recordDataInfo has entries.
            this.LockControl(true);
        }

        internal void LoadOnlineRecordData()
        {
            if (this.recordDataReadService != null && this.gsd != null)
            {
                List<RecordDataReadCommand> commands = new List<RecordDataReadCommand>();
                // Reuses the read commands prebuilt in recordDataInfo, so each read targets
                // exactly the records chosen when the data was loaded.
                foreach (RecordDataInfo info in this.recordDataInfo)
                {
                    commands.Add(info.cmd);
                }
                Process(commands);
            }
        }

        internal List<RecordDataInfo> CreateRecordDataInfo(PELTELOR.ElreVia.ProfinetIO.GSDML.ISO15745Profile gsd,
                                                             IDeviceIdentification deviceID,
                                                             List<Submodule> submodules)
        {
            // Returns an empty list rather than null when the GSD is missing or no description
            // matches, because callers read Count directly.
            if (gsd != null)
            {
                if (deviceID is IModuleIdentification)
                {
                    IModuleIdentification moduleID = deviceID as IModuleIdentification;
                    // A submodule device with exactly one instance submodule is matched by its own
                    // ID in the GSD submodule list; otherwise the ModuleId is looked up as a
                    // module item.
                    if (isSubmoduleDevice && submodules.Count == 1)
                    {
                        // search the submodule object with the id
                        SubmoduleItemT submoduleItem = null;
                        ObjectT[] submoduleItemList = gsd.ProfileBody.ApplicationProcess.SubmoduleList;
                        if (submodules != null)
                        {
                            foreach (ObjectT submodule in submoduleItemList)
                            {
                                if (submodule.ID == moduleID.ModuleId)
                                {
                                    submoduleItem = submodule as SubmoduleItemT;
                                }
                            }
                        }
                        if (submoduleItem != null)
                        {
                            GsdSubmodule gsdSubmodule = RecordDataFactory.GetSubmodule(submoduleItem, 0);
                            List<RecordDataInfo> recordInfo = CreateRecordDataInfo(gsd, submodules[0], gsdSubmodule);
                            return recordInfo;
                        }
                    }
                    else
                    {
                        string moduleItemId = moduleID.ModuleId;
                        ModuleItemT moduleItem = gsd.GetModuleItem(moduleItemId);
                        if (moduleItem != null)
                        {
                            List<GsdSubmodule> gsdSubmodules = RecordDataFactory.GetModuleConfig(moduleItem);
                            List<RecordDataInfo> recordInfo = CreateRecordDataInfo(gsd, submodules, gsdSubmodules);
                            return recordInfo;
                        }
                    }
                }
                else
                {
                    string slaveId = string.Empty;
                    string version = string.Empty;
                    string physId = string.Empty;
                    // Devices without module identification are resolved through the access point
                    // ID contained in their device ID.
                    if (ScanDialogController.SplitDevdescID(deviceID.Id, ref slaveId, ref version, ref physId))
                    {
                        DeviceAccessPointItemT deviceAccessPoint = gsd.GetDeviceAccessPointItem(physId);
                        if (deviceAccessPoint != null)
                        {
                            List<GsdSubmodule> gsdSubmodules = RecordDataFactory.GetDAPConfig(deviceAccessPoint);
                            List<RecordDataInfo> recordInfo = CreateRecordDataInfo(gsd, submodules, gsdSubmodules);
                            return recordInfo;
                        }                        
                    }
                }
            }
            return new List<RecordDataInfo>();
        }

        private List<RecordDataInfo> CreateRecordDataInfo(PELTELOR.ElreVia.ProfinetIO.GSDML.ISO15745Profile gsd,
                                                              List<Submodule> submodules,
                                                              List<GsdSubmodule> gsdSubmodules)
        {
            List<RecordDataInfo> recordInfo = new List<RecordDataInfo>();

            // Pairs each GSD submodule with the first instance submodule that has the same subslot
            // number. GSD submodules with no instance add nothing, and the result keeps GSD order.
            foreach (GsdSubmodule gsdSubmodule in gsdSubmodules)
            { 
                // find data of this gsd submodule in the list of submodule instances
                Submodule submodule = submodules.Find(delegate(Submodule match) { return match.subslotNumber == gsdSubmodule.subslotNumber; });
                if (submodule != null)
                {
                    List<RecordDataInfo> submoduleRecordData = CreateRecordDataInfo(gsd, submodule, gsdSubmodule);
                    recordInfo.AddRange(submoduleRecordData);
                }
            }

            return recordInfo;
        }

        private List<RecordDataInfo> CreateRecordDataInfo(PELTELOR.ElreVia.ProfinetIO.GSDML.ISO15745Profile gsd,
                                                              Submodule submodule,
                                                              GsdSubmodule gsdSubmodule)
        {
            List<RecordDataInfo> recordInfo = new List<RecordDataInfo>();
            
            // Walks the GSD records, not the instance records. A command is built only where the
            // instance holds a record with the same index and that record is not logically mapped.
            foreach (GsdRecordData gsdRecordData in gsdSubmodule.recordData)
            {
                RecordData record = submodule.recordData.Find(delegate(RecordData match) { return match.index == gsdRecordData.index; });
                if (record != null)
                {
                    if (!record.isMappedLogical)
                    {
                        RecordDataReadCommand cmd = new RecordDataReadCommand();
                        // The API is fixed at 0, and the slot comes from the module loaded in
                        // Init, so all commands built by one controller share a slot.
                        cmd.API = 0;
                        cmd.Slot = this.module.slotNumber;
                        cmd.Subslot = submodule.subslotNumber;
                        cmd.Index = record.index;
                        
                        cmd.DeviceID = this.slaveParams.deviceID;
                        cmd.VendorID = this.slaveParams.vendorID;
                        cmd.InstanceID = this.uuidInstance;

                        recordInfo.Add(new RecordDataInfo(cmd, gsdRecordData));
                    }
                }
            }
            return recordInfo;
        }

        private void Process(List<RecordDataReadCommand> commands)
        {
            // Resets the queue state. An empty list returns without locking, sending or
            // evaluating, so the displayed values stay as they were.
            this.commandQueueIndex = 0;
            this.commandQueue = commands;
            this.commandResponses.Clear();
            if (commands.Count > 0)
            {
                this.LockControl(true);
                this.ContinueProcessing();
            }
        }

        

        private void LockControl(bool enable)
        {
            this.UserParameterControl.Lock(enable);
        }

        private void ContinueProcessing()
        {
            // Sends one request and returns; the next request goes out from GetReadResult once
            // this one's callback arrives. A failed send is reported and the next command is tried
            // at once, so the failed command leaves no entry in commandResponses.
            if (this.commandQueueIndex < this.commandQueue.Count)
            {
                bool bRes = this.recordDataReadService.ReadRecordData(this.commandQueue[this.commandQueueIndex++], GetReadResult);
                if (!bRes)
                {
                    SystemInstances.Engine.MessageService.Error("Failed sending request !");             
                    this.ContinueProcessing();
                }
            }
            else
            {
                // Unlocks the control before the collected responses are evaluated.
                this.LockControl(false);
                this.FinishProcessing();
            }
        }

        /// <summary>
        /// Callback handed to the read service. Storing the response and sending the next request
        /// is what chains the queue.
        /// </summary>
        private void GetReadResult(RecordDataReadCommand cmd)
        {
            this.commandResponses.Add(cmd);
            this.ContinueProcessing();
        }
        
        private void FinishProcessing()
        {
            foreach (RecordDataReadCommand cmd in this.commandResponses)
            {
                // Commands that carry a service error are reported and skipped. Responses shorter
                // than 32 bytes are skipped with no message.
                if (cmd.error != 0)
                {
                    ShowServiceError(cmd.error);
                    continue;
                }
                if (cmd.bytes.Length >= 32)
                {
                    ByteData bytes = new ByteData(cmd.bytes, TargetByteOrder.LittleEndian);
                    RecordDataReadResponseHeader responseHeader = RecordDataReadResponseHeader.Read(bytes);

                    // A Status without a Pnio code is shown through DisplayCifxError. Any non-zero
                    // Pnio takes precedence and is reported with the record's GSD name when
                    // FindRecordInfo finds the record. Only a header with neither code and with
                    // DataLength above zero carries data.
                    if (responseHeader.Status != 0 && responseHeader.Pnio == 0)
                    {
                        DisplayCifxError(responseHeader.Status);
                    }
                    else if (responseHeader.Pnio != 0)
                    {
                        PNIOStatus pnioStatus = new PNIOStatus(responseHeader.Pnio);
                        string detail = PNIOStatus.CreateErrorMessage(pnioStatus);
                        RecordDataInfo info = this.FindRecordInfo(responseHeader.Slot, responseHeader.SubSlot, responseHeader.Index);
                        string dataname = string.Empty;
                        if (info != null)
                        {
                            dataname = this.gsd.GetExternalText(info.gsdData.recordDataItem.Name.TextId);
                        }
                        string message = string.Format("Error reading data '{0}' (Slot {1}, Subslot {2}, Index = {3}:\n{4}",
                            dataname,
                            responseHeader.Slot, responseHeader.SubSlot, responseHeader.Index,
                            detail);
                        SystemInstances.Engine.MessageService.Error(message);
                    }
                    else if (responseHeader.DataLength > 0)
                    {
                        // Pos is where header parsing stopped, so the payload must fit in the
                        // bytes that remain. For a 40-byte reply with Pos at 32, a DataLength of 8
                        // is copied and a DataLength of 10 is rejected.
                        if (responseHeader.DataLength > cmd.bytes.Length - bytes.Pos)
                        {
                            SystemInstances.Engine.MessageService.Error("inavlid data length");
                            continue;
                        }
                        Byte[] data = new Byte[responseHeader.DataLength];
                        Array.Copy(cmd.bytes, bytes.Pos, data, 0, responseHeader.DataLength);

                        // Matching uses only the subslot and the index; the header's slot is not
                        // compared. A payload replaces rec.data only when its length equals the
                        // stored length, so each record keeps its size.
                        foreach (Submodule sub in this.submodules)
                        {
                            if (sub.subslotNumber == responseHeader.SubSlot)
                            {
                                foreach (RecordData rec in sub.recordData)
                                {
                                    if (rec.index == responseHeader.Index)
                                    {
                                        if (data.Length == rec.data.Length)
                                        {
                                            rec.data = data;
                                        }
                                        else
                                        {
                                            SystemInstances.Engine.MessageService.Error("inavlid data length");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            // The control is refreshed after all responses, even when every one of them failed.
            this.DisplayData();
        }

        
        /// <summary>
        /// Returns the first entry with that slot, subslot and index, or null. With null, error
        /// messages show an empty record name.
        /// </summary>
        internal RecordDataInfo FindRecordInfo(UInt16 slot, UInt16 subslot, UInt16 index)
        {
            foreach (RecordDataInfo recInfo in this.recordDataInfo)
            {
                if (recInfo.cmd.Slot == slot && recInfo.cmd.Subslot == subslot && recInfo.cmd.Index == index)
                {
                    return recInfo;
                }
            }
            return null;
        }

        internal void WriteOnlineRecordData()
        {
            if (this.recordDataWriteService != null && this.gsd != null)
            {
                List<RecordDataWriteCommand> commands = new List<RecordDataWriteCommand>();
                // Builds one write command per recordDataInfo entry, copying its addressing and
                // the current rec.data of the matching instance record. If several records match,
                // the last one wins; if none matches, WriteData keeps its default.
                foreach (RecordDataInfo info in this.recordDataInfo)
                {
                    RecordDataWriteCommand writeCmd = new RecordDataWriteCommand();
                    writeCmd.API = info.cmd.API;
                    writeCmd.Slot = info.cmd.Slot;
                    writeCmd.Subslot = info.cmd.Subslot;
                    writeCmd.Index = info.cmd.Index;

                    foreach (Submodule sub in this.submodules)
                    {
                        if (sub.subslotNumber == writeCmd.Subslot)
                        {
                            foreach (RecordData rec in sub.recordData)
                            {
                                if (rec.index == writeCmd.Index)
                                {
                                    writeCmd.WriteData = rec.data;
                                }
                            }
                        }
                    }
                    commands.Add(writeCmd);
                }
                Process(commands);
            }
        }


        private void Process(List<RecordDataWriteCommand> commands)
        {
            // Follows the read Process pattern: an empty list sends nothing and leaves the lock
            // state unchanged.
            this.writeQueueIndex = 0;
            this.writeCommandQueue = commands;
            this.writeResponses.Clear();
            if (commands.Count > 0)
            {
                this.LockControl(true);
                this.ContinueProcessingWrite();
            }
        }


        private void ContinueProcessingWrite()
        {
            if (this.writeQueueIndex < this.writeCommandQueue.Count)
            {
                // The queue moves on only when the write service calls GetWriteResult back for
                // this command.
                this.recordDataWriteService.WriteRecordData(this.writeCommandQueue[this.writeQueueIndex++], GetWriteResult);
                return;
            }
            this.LockControl(false);
            this.FinishWriteProcessing();
        }

        /// <summary>
        /// Callback handed to the write service; it stores the response and sends the next write.
        /// </summary>
        private void GetWriteResult(RecordDataWriteCommand cmd)
        {
            this.writeResponses.Add(cmd);
            this.ContinueProcessingWrite();
        }
        
        private void FinishWriteProcessing()
        {
            // A service error is reported, but the response is still parsed if it has at least 26
            // bytes. Only Status and Pnio are evaluated, and the display is not refreshed after
            // writes.
            foreach (RecordDataWriteCommand cmd in this.writeResponses)
            {
                if (cmd.error != 0)
                {
                    ShowServiceError(cmd.error);
                }
                if (cmd.bytes.Length >= 26)
                {
                    ByteData bytes = new ByteData(cmd.bytes, TargetByteOrder.LittleEndian);
                    RecordDataWriteResponse response = RecordDataWriteResponse.Read(bytes);

                    if (response.Status != 0 && response.Pnio == 0)
                    {
                        DisplayCifxError(response.Status);
                    }
                    else if (response.Pnio != 0)
                    {
                        PNIOStatus pnioStatus = new PNIOStatus(response.Pnio);
                        string detail = PNIOStatus.CreateErrorMessage(pnioStatus);
                        RecordDataInfo info = this.FindRecordInfo(response.Slot, response.SubSlot, response.Index);
                        string dataname = string.Empty;
                        if (info != null)
                        {
                            dataname = this.gsd.GetExternalText(info.gsdData.recordDataItem.Name.TextId);
                        }
                        string message = string.Format("Error writing data '{0}' (Slot {1}, Subslot {2}, Index = {3}):\n{4}",
                            dataname,
                            response.Slot, response.SubSlot, response.Index, detail);
                        SystemInstances.Engine.MessageService.Error(message);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the same generic message whatever error code is passed in.
        /// </summary>
        private static void ShowServiceError(ushort error)
        {
            // unknown error
            SystemInstances.Engine.MessageService.Error(Strings.ErrorServiceUnknown);
        }
        
        /// <summary>
        /// Pairs the prebuilt read command, which also holds the record's slot, subslot and index,
        /// with the GSD record description that supplies its display name.
        /// </summary>
        internal class RecordDataInfo
        {
            internal RecordDataReadCommand cmd;
            internal GsdRecordData gsdData;
                        
            internal RecordDataInfo(RecordDataReadCommand cmd, GsdRecordData gsdData)
            {
                this.cmd = cmd;
                this.gsdData = gsdData;
            }
        }
    }
}
