/*
 * Shows the online status of a Profinet slot module, module or submodule connector: a module-state
 * text box with an error hint, a table of diagnosis alarms, a button to acknowledge alarms and a
 * button for a one-time diagnosis record read. Register resolves the module and slave connectors,
 * sets the slave address and master GUID on the shared ProfinetServices instance, builds one
 * AlarmModel per submodule and starts a WatchpointMonitor. The monitor's start and stop events
 * create and remove the watchpoints. When an AlarmModel reports a changed diagnosis indicator
 * during monitoring, LoadDiag sends a GET_DIAG request, and its callback fills the table through
 * RefreshDiagModels. Register must run after the connector-taking constructor, and
 * ConnectorEditorFrame must be set before diagnosis is shown, because the GSDML lookup reads its
 * editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.OnlineUI;

using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditor.Util;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProfinetIO.Config;
using PELTELOR.ElreVia.ProfinetIO.Data;
using PELTELOR.ElreVia.ProfinetIO.GSDML;
using PELTELOR.ElreVia.ProfinetIO.PNStructures;
using PELTELOR.ElreVia.ProfinetIO.OnlineServices;
using PELTELOR.ElreVia.ProfinetIO.Scan;
using PELTELOR.ElreVia.ProfinetIO.RecordDataEditor;

namespace PELTELOR.ElreVia.ProfinetIO.OnlineStatus
{
	/// <summary>
	/// Serves as the additional status page control; GetControl hands back this instance so the
	/// host can embed it.
	/// </summary>
	public class StatusPageControl : UserControl, IStatusPageAdditionalControl
	{
		#region fields
		/// <summary>
		/// Only the first non-null assignment through ConnectorEditorFrame is kept, and later
		/// assignments are ignored.
		/// </summary>
		private IConnectorEditorFrame _ParentFrame;
		private int _ConnectorId;

		/// <summary>
		/// Backing value for ModuleState; the setter also refreshes the text box and the error
		/// hint.
		/// </summary>
		private ushort _ModuleState;

		/// <summary>
		/// Null until Register runs; DiagIndicatorUpdated checks it and its IsMonitoring flag
		/// before loading diagnosis.
		/// </summary>
		private WatchpointMonitor watchpointMonitor;

		/// <summary> Model for the diagnosis table</summary>
		private DefaultTreeTableModel diagModel = new DefaultTreeTableModel();

		//Profinet data
		/// <summary>Representation of device object (Master)</summary>
		IDeviceObject deviceObject;
		/// <summary>Connector of this object</summary>
		IConnector connector;

		/// <summary>Handling of service requests and responses</summary>
		ProfinetServices _service = new ProfinetServices();

		/// <summary>Manager for the subscription of watchpoints</summary>
		WatchpointManager wm = new WatchpointManager();

		/// <summary>What type of module is this? (Profinet type)</summary>
		int moduleType;
		/// <summary>Representation of the selected module</summary>
		Module module;
        /// <summary>A list of all submodules the module has (slot submodule included)</summary>
        List<Submodule> internalSubmodules;

		/// <summary>Wrapper for the record data service</summary>
		RecordDataReadService recordDataReadService;

        /// <summary>bool that shows if all module alarms can be accessed (new GSDML version) or only single submodule alarms are available (old GSDML version)</summary>
        bool allModuleAlarms = true;

        /// <summary>The currently available alarms can only be read and acknowledged for every submodule
        /// The records that are sent back by an response only include the alarms for one submodule
        /// To find a submodule for an alarm record, every alarm has to be checked if it has the corret subslot number.
        /// If a alarm is found it gets removed from the list so the submodules can be searched faster.</summary>
        List<AlarmModel> processedAlarms = new List<AlarmModel>();

        /// <summary>
        /// One entry per submodule read in Register, numbered from 1 in read order; used for
        /// watchpoints, acknowledgement and, in per-submodule mode, as the store of alarms shown in
        /// the table.
        /// </summary>
        private List<AlarmModel> alarmModels = new List<AlarmModel>();
        #endregion

        #region public Methods
		/// Constructor, initializes Table.
        /// <summary>
        /// Constructor, initializes Table
        /// </summary>
		public StatusPageControl()
		{
            InitializeComponent();
		}

        /// <summary>
        /// Constructor, initializes Table.
        /// </summary>
        /// <param name="deviceObject">An IDeviceObject instance.</param>
        /// <param name="connector">An IConnector instance.</param>
        public StatusPageControl(IDeviceObject deviceObject, IConnector connector)
            : this()
        {
            this.deviceObject = deviceObject;
            this.connector = connector;

            diagModel.AddColumn(Strings.DiagColumn_Sequence, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            diagModel.AddColumn(Strings.DiagColumn_Time, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            diagModel.AddColumn(Strings.DiagColumn_AlarmType, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            diagModel.AddColumn(Strings.DiagColumn_Message, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

            // The model is attached only by this constructor; the parameterless constructor leaves
            // the table without a model.
            _diagTable.Model = diagModel;
            AdjustColumnWidths();
        }

		/// <summary>
		/// The connector-specific setup runs only when connector is non-null and passes
		/// CheckPNIO2Config; otherwise module stays null and alarmModels stays empty, yet the
		/// watchpoint monitor below is still started.
		/// </summary>
		internal void Register(IDeviceObject deviceObject)
		{
			if (connector != null)
			{
                // Created only on this path; LoadDiagButton_Click relies on it.
                recordDataReadService = new RecordDataReadService(_service);
                
                ConfigManager configManager = ConfigController.GetInstance().ConfigManager;
                IDeviceManager deviceManager = ConfigController.GetInstance().DeviceManager;

                if (ConfigManager.CheckPNIO2Config(connector))
                {
                    this.moduleType = connector.ModuleType;
                    // child connector is:
                    //	case module connector: child slave connector
                    //	case submodule connector: child slave connector
                    IConnector childConnector = null;
                    // parent connector/parent(column) is:
                    //	case module connector: module connector
                    //	case submodule connector: module connector
                    IConnector parentConnector = null;

                    // Two connectors are resolved: parentConnector supplies the module data (its
                    // slot number), and childConnector supplies the slave identification (its IP
                    // address). A slot module connector serves as both.
                    if (connector.ModuleType == (int)ProfinetModuleFlag.MCF_PNIO_SLOT_MODULE)
                    {
                        parentConnector = connector;
                        childConnector = connector;
                    }
                    else if (connector.ModuleType == (int)ProfinetModuleFlag.MCF_PNIO_MODULE)
                    {
                        // A module reaches its slave connector through its device-manager parent.
                        parentConnector = connector;
                        IDeviceManagerInfo parent = deviceManager.GetParent(parentConnector);
                        childConnector = configManager.GetSlaveChildConnector(parent);
                    }
                    else if (connector.ModuleType == (int)ProfinetModuleFlag.MCF_PNIO_SUB_MODULE)
                    {
                        // A submodule climbs two levels: its parent leads to the module connector,
                        // and the module's parent leads to the slave connector. For any other
                        // module type both connectors stay null and are passed on as is.
                        IConnector submoduleConnector = connector;
                        IDeviceManagerInfo parent = deviceManager.GetParent(submoduleConnector);
                        parentConnector = configManager.GetModuleChildConnector(parent);
                        IDeviceManagerInfo parent2 = deviceManager.GetParent(parentConnector);
                        childConnector = configManager.GetSlaveChildConnector(parent2);
                    }

                    // The slot number of this module is used by every diagnosis and record read
                    // command sent from this control.
                    module = ModuleData.LoadModule(parentConnector);

                    byte[] ipAddress = SlaveData.LoadSlaveIdentification(childConnector).IPAddress;
                    // The slave's IP address bytes become the target address of the shared service
                    // object.
                    _service.SlaveAddress = IPTool.ConvertIPBytes(ipAddress);

                    //master stuff :)
                    IConnector masterConnector = ConfigController.GetInstance().ConfigManager.GetPNMasterConnector(childConnector);
                    ParameterSetAdapter masterPSA = new ParameterSetAdapter(masterConnector.HostParameterSet as IParameterSet2);
                    // The online service version is read from the master's host parameter set and
                    // decides the alarm mode below.
                    uint serviceVersion = (uint)masterPSA.ReadNumber<uint>(ProfinetMasterConstants.OnlineServiceVersion);
                    // Whole-module alarm mode needs a service version of at least 0x03050300 and a
                    // module or slot module connector. Example: version 0x03050300 with a module
                    // connector gives true, the same version with a submodule connector gives
                    // false, and version 0x03050200 gives false for any connector.
                    allModuleAlarms = (serviceVersion >= 0x03050300u) && (connector.ModuleType == (int)ProfinetModuleFlag.MCF_PNIO_MODULE || connector.ModuleType == (int)ProfinetModuleFlag.MCF_PNIO_SLOT_MODULE);
                    
                    //service stuff :)
                    _service.MasterGuid = masterConnector.GetDeviceObject().MetaObject.ObjectGuid;
                    SubModuleData2 submodData2 = new SubModuleData2();
                    internalSubmodules = submodData2.ReadSubmodules(connector);
                    // Submodule numbers start at 1 and follow the order ReadSubmodules returns.
                    ushort nr = 1;
                    foreach (Submodule internalModule in internalSubmodules)
                    {
                        AlarmModel alarmModel = new AlarmModel();
                        // Each model's indicator change is routed to DiagIndicatorUpdated, which
                        // may start a GET_DIAG request.
                        alarmModel.DiagIndicatorUpdated += new EventHandler(DiagIndicatorUpdated);
                        alarmModel.SubmoduleNr = nr++;
                        alarmModel.Submodule = internalModule;
                        this.alarmModels.Add(alarmModel);
                    }
                }
			}
			
            // This runs even when the Profinet setup above was skipped, and it uses the
            // deviceObject argument rather than the field.
            watchpointMonitor = new WatchpointMonitor(deviceObject.MetaObject.ProjectHandle, deviceObject.MetaObject.ObjectGuid);
			watchpointMonitor.StartMonitoring += new WatchpointMonitor.MonitoringEventHandler(StartMonitoring);
			watchpointMonitor.StopMonitoring += new WatchpointMonitor.MonitoringEventHandler(StopMonitoring);
			// Both handlers are attached before Start, so any start event raised by Start already
			// reaches StartMonitoring.
			watchpointMonitor.Start();
		}

        /// <summary>
        /// Start monitoring. Enable LoadDiag-button and create watch-points.
        /// </summary>
        /// <param name="sender">monitoring event sender.</param>
        /// <param name="e">monitoring event arguments.</param>
		private void StartMonitoring(object sender, EventArgs e)
		{
			// The button stays disabled when Register found no module, since LoadDiagButton_Click
			// reads module.slotNumber.
			LoadDiagButton.Enabled = module != null;
			// Rows from a previous monitoring session are dropped.
			diagModel.ClearRootNodes();

            // If the connector has no module-state parameter, no watchpoint is made and the text
            // box keeps its last value.
            IParameter parameterForWatch = this.connector.HostParameterSet.GetParameter((long)ConfigParamID.moduleStateID);
            if (parameterForWatch != null)
            {
                this.wm.CreateWatchpoint(parameterForWatch, delegate(IOnlineVarRef varRef)
                                                                {
                                                                    // GetValue yields 0 when the reference is not OK or
                                                                    // holds another type, and that 0 goes through the
                                                                    // setter like any reading.
                                                                    this.ModuleState = this.wm.GetValue<ushort>(varRef);
                                                                }
                                             );
            }

            foreach (AlarmModel alarmModel in alarmModels)
            {
                // Each alarm model sets up its own watchpoints on the same connector.
                alarmModel.CreateWatchpoints(connector);
            }
		}
        /// <summary>
        /// Stop monitoring. Disable LoadDiag-button, remove watch-points.
        /// </summary>
        /// <param name="sender">monitoring event sender.</param>
        /// <param name="e">monitoring event arguments.</param>
		private void StopMonitoring(object sender, EventArgs e)
		{
			LoadDiagButton.Enabled = false;
			diagModel.ClearRootNodes();
			// This releases only the module-state watchpoint held by wm; the alarm models drop
			// their state in Reset.
			wm.RemoveWatchpoints();
            foreach (AlarmModel alarmModel in alarmModels)
            {
                alarmModel.Reset();
            }
		}

        /// <summary>
        /// Set the module state.
        /// </summary>
        /// <value>New module state.</value>
		public ushort ModuleState
		{
			get { return _ModuleState; }
			set
			{
				_ModuleState = value;
				// A value that matches none of the cases shows "OK" with an empty info string, and
				// SetError with an empty string clears the error icon.
				string stateString = "OK";
				string info = string.Empty;

				switch (ModuleState)
				{
					case (ushort)TDC_ModuleState.NoModule:
						stateString = "No module";
						info = DiagRes.ModuleState_NoModule;
						break;
					case (ushort)TDC_ModuleState.WrongModule:
						stateString = "Wrong module";
						info = DiagRes.ModuleState_WrongModule;
						break;
					case (ushort)TDC_ModuleState.ProperModule:
						stateString = "Proper module";
						info = DiagRes.ModuleState_ProperModule;
						break;
					case (ushort)TDC_ModuleState.Substitute:
						stateString = "Substitute";
						info = DiagRes.ModuleState_Substitute;
						break;
				}

				_ModuleStateTextBox.Text = stateString;
				// A non-empty info string shows the error icon next to the text box, with that
				// text as its tooltip.
				errorProvider.SetError(_ModuleStateTextBox, info);
			}
		}

        /// <summary>
        /// The new Profinet service version has all alarms but the old one has only
        /// submodule specific alarms.
        /// </summary>
        /// <param name="sender">Source of the call.</param>
        /// <param name="e">Information for the event.</param>
        private void DiagIndicatorUpdated(object sender, EventArgs e)
        {
            // Indicator changes outside monitoring, or before Register has created the monitor,
            // are ignored.
            if (watchpointMonitor != null && watchpointMonitor.IsMonitoring)
            {
                // If sender is not an AlarmModel, the cast gives null and LoadDiag does nothing.
                this.LoadDiag(sender as AlarmModel);
            }
        }
        #endregion

        #region private Methods
        #region Profinet Alarms
        /// <summary>
        /// processedAlarms marks requests in flight: a model already in it has a pending request,
        /// so another indicator change sends nothing. In whole-module mode all models are marked at
        /// once, because one request with subslot 0 covers them, and GetDiagServiceFinished clears
        /// the list. In per-submodule mode only this model is marked, and its own subslot is
        /// requested, e.g. subslot 2 for a submodule at subslot 2.
        /// </summary>
        private void LoadDiag(AlarmModel alarmModel)
        {
            if (alarmModel != null)
            {
                // Nothing is sent without a primary project.
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;

                if (project != null)
                {
                    try
                    {
                        if (!processedAlarms.Contains(alarmModel))
                        {
                            if (allModuleAlarms)
                            {
                                processedAlarms.AddRange(alarmModels);
                            }
                            else
                            {
                                processedAlarms.Add(alarmModel);
                            }
                            GetDiagCommand getDiagCommand = new GetDiagCommand();
                            getDiagCommand.API = 0;
                            getDiagCommand.Slot = module.slotNumber;
                            if (allModuleAlarms)
                            {
                                // Subslot 0 asks for the alarms of the whole module in one
                                // request.
                                getDiagCommand.Subslot = 0;
                            }
                            else
                            {
                                getDiagCommand.Subslot = alarmModel.Submodule.subslotNumber;
                            }

                            // When the send is refused, the service is closed and the markers set
                            // above are undone, so a later indicator change can retry; the catch
                            // block does the same for exceptions.
                            if (!_service.SendGetDiagService(getDiagCommand, GetDiagServiceFinished))
                            {
                                _service.CloseService();
                                if (allModuleAlarms) processedAlarms.Clear(); else processedAlarms.Remove(alarmModel);
                            }
                        }
                    }
                    catch
                    {
                        _service.CloseService();
                        if (allModuleAlarms) processedAlarms.Clear(); else processedAlarms.Remove(alarmModel);
                    }
                }
            }
        }

		/// <summary>
		/// Sends one ACK_DIAG per alarm model whose SubmoduleState is not OK. In whole-module mode
		/// each such model sends the same command with subslot 0, so two faulted submodules give
		/// two identical requests.
		/// </summary>
		private void ackButton_Click(object sender, EventArgs e)
		{
            try
            {
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;

                if (project != null)
                {
                    AckDiagCommand ackDiagCommand;
                    foreach (AlarmModel alarmModel in alarmModels)
                    {
                        if (alarmModel.SubmoduleState != (int)SubmoduleStates.SUBMODULE_STATE_OK)
                        {
                            ackDiagCommand = new AckDiagCommand();
                            ackDiagCommand.API = 0;
                            ackDiagCommand.Slot = module.slotNumber;
                            if (allModuleAlarms)
                            {
                                ackDiagCommand.Subslot = 0;
                            }
                            else
                            {
                                ackDiagCommand.Subslot = alarmModel.Submodule.subslotNumber;
                            }

                            // A refused send closes the service, and the loop moves on to the next
                            // model.
                            if (!_service.SendAckDiagService(ackDiagCommand, AckDiagServiceFinished))
                            {
                                _service.CloseService();
                            }
                        }
                    }
                }
            }
            catch
            {
                _service.CloseService();
            }
		}
		#endregion

		/// <summary>
		/// Stops the monitor and removes the editor from GsdmlBuffer, which balances the AddEditor
		/// call in the ConnectorEditorFrame setter; the factory calls this when the control is
		/// disposed.
		/// </summary>
		internal void Unregister()
		{
			if (watchpointMonitor != null) watchpointMonitor.Stop();
			GsdmlBuffer.RemoveEditor(ConnectorEditorFrame.Editor);
		}
        #endregion

        #region public Properties
        /// <summary>
        /// Returns the currently selected connector
        /// </summary>
        public int ConnectorId
		{
			get { return _ConnectorId; }
			set { _ConnectorId = value; }
		}

        public IConnectorEditorFrame ConnectorEditorFrame
		{
			get { return _ParentFrame; }
			set 
			{
				// Only the first assignment takes effect, so the editor is added to GsdmlBuffer
				// once and removed once by Unregister.
				if (_ParentFrame == null)
				{
					_ParentFrame = value;
					GsdmlBuffer.AddEditor(ConnectorEditorFrame.Editor);
				}
			}
		}

		public UserControl GetControl()
		{
			return this;
		}
		#endregion

        #region Diagnostics
        #region Counter Diag
        /// <summary>
        /// Service was performed after the Get diag button was pressed
        /// -> diagnostic information will result in TreeTable.
        /// 
        /// Callback method for GET_DIAG service.
        /// </summary>
        /// <param name="result">Serivce result. Can be null.</param>
        public void GetDiagServiceFinished(IAsyncResult result)
        {
            // The command is recovered from the async state; if the result is null or holds
            // another state, it stays null, so only the service is closed and the table is left as
            // is.
            GetDiagCommand getDiagCommand = null;
            if (result != null)
            {
                ProfinetOnlineService profinetResult = result.AsyncState as ProfinetOnlineService;
                if (profinetResult != null)
                {
                    getDiagCommand = profinetResult.service as GetDiagCommand;
                }
            }

            if (_service != null)
            {
                // The service is closed before the response is used, on every path through this
                // callback.
                _service.CloseService();
            }

            if (getDiagCommand != null)
            {
                List<AlarmNotification> alarms = null;
                if (this.allModuleAlarms)
                {
                    // Whole-module mode: the response alarms are shown as they are, and every
                    // in-flight marker is cleared.
                    alarms = getDiagCommand.Alarms;
                    processedAlarms.Clear();
                }
                else
                {
                    foreach (AlarmModel alarmModel in this.alarmModels)
                    {
                        // Per-submodule mode: the response is stored in each model whose subslot
                        // equals the requested one, and that model's marker is removed.
                        if (alarmModel.Submodule.subslotNumber == getDiagCommand.Subslot)
                        {
                            processedAlarms.Remove(alarmModel);
                            alarmModel.Alarms = getDiagCommand.Alarms;
                        }
                    }

                    // The table is rebuilt from the stored alarms of all models, so alarms read
                    // earlier for other submodules stay visible.
                    alarms = new List<AlarmNotification>();
                    foreach (AlarmModel alarmModel in this.alarmModels)
                    {
                        if (alarmModel.Alarms != null)
                        {
                            alarms.AddRange(alarmModel.Alarms);
                        }
                    }

                    if (alarms != null)
                    {
                        // Ascending by the sequence number decoded from each alarm specifier.
                        // Example: sequence numbers 5, 2, 7 are shown as 2, 5, 7.
                        alarms.Sort(delegate(AlarmNotification a1, AlarmNotification a2)
                        {
                            AlarmSpecifier specifier1 = new AlarmSpecifier(a1.AlarmSpecifier);
                            AlarmSpecifier specifier2 = new AlarmSpecifier(a2.AlarmSpecifier);
                            return specifier1.SequenceNumber.CompareTo(specifier2.SequenceNumber);
                        }
                            );
                    }
                }

                if (alarms != null)
                {
                    RefreshDiagModels(alarms);
                }
            }
        }

        /// <summary>
        /// Service has been handled after the Ack button was pressed
        /// -> clear the diagnostic information stored before.
        /// 
        /// Callback method for ACK_DIAG service.
        /// </summary>
        /// <param name="result">Serivce result. Can be null.</param>
        public void AckDiagServiceFinished(IAsyncResult result)
        {
            AckDiagCommand ackDiagCommand = null;
            if (result != null)
            {
                ProfinetOnlineService profinetResult = result.AsyncState as ProfinetOnlineService;
                if (profinetResult != null)
                {
                    ackDiagCommand = profinetResult.service as AckDiagCommand;
                }
            }

            if (_service != null)
            {
                _service.CloseService();
            }

            // A null command, for example a null result, leaves the stored alarms and the table
            // unchanged.
            if (ackDiagCommand != null)
            {
                foreach (AlarmModel alarmModel in alarmModels)
                {
                    // Only models whose subslot equals the acknowledged subslot lose their stored
                    // alarms; in whole-module mode that subslot is 0.
                    if (alarmModel.Submodule.subslotNumber == ackDiagCommand.Subslot && alarmModel.Alarms != null)
                    {
                        alarmModel.Alarms.Clear();
                    }
                }
                // Passing null empties the table without adding rows, and the acknowledge button
                // then follows the remaining row count.
                RefreshDiagModels(null);
            }
        }

        /// <summary>
        /// Rebuilds the table from scratch: each alarm becomes a root node with a GSDML-based
        /// message factory, and an alarm whose node cannot be built is skipped. The last node built
        /// is selected and focused, and the acknowledge button is enabled only while the table has
        /// rows.
        /// </summary>
        private void RefreshDiagModels(List<AlarmNotification> alarms)
        {
            // The GSDML profile is looked up on each refresh through the frame's editor and this
            // device object.
            ISO15745Profile gsdml = GsdmlBuffer.GetGsdml(this.ConnectorEditorFrame.Editor, this.deviceObject);
            DiagMessageFactory diagFactory = new DiagMessageFactory(gsdml);

            diagModel.ClearRootNodes();
            if (alarms != null)
            {
                DiagNode rootNode = null;
                foreach (AlarmNotification notification in alarms)
                {
                    try
                    {
                        rootNode = new DiagNode(notification, diagModel, diagModel.Sentinel); // creates node and adds node to parent
                        rootNode.DiagFactory = diagFactory;
                        diagModel.AddRootNode(rootNode);
                    }
                    catch (Exception)
                    {
                    }
                }
                // Column widths are refitted after the rows are added.
                AdjustColumnWidths();
                if (rootNode != null)
                {
                    // rootNode holds the last node successfully built, so the newest entry in the
                    // sorted order gets the selection.
                    TreeTableViewNode viewNode = _diagTable.GetViewNode(rootNode);
                    if (viewNode != null)
                    {
                        viewNode.Selected = true;
                        viewNode.Focus(0, true);
                    }
                }
            }
            ackButton.Enabled = diagModel.Sentinel.ChildCount > 0;
        }

        public void AdjustColumnWidths()
        {
            for (int nCol = 0; nCol < _diagTable.Columns.Count; ++nCol)
                _diagTable.AdjustColumnWidth(nCol, true);
        }
        #endregion

        #region one time diag
        /// <summary>
        /// Reads one diagnosis record for the module's slot and shows the result in a message
        /// through RecvDiagData. The subslot defaults to 1 and is replaced by the first submodule's
        /// subslot when any were read. The index is chosen by module type, and other types keep
        /// 0xC00b.
        /// </summary>
        private void LoadDiagButton_Click(object sender, EventArgs e)
        {
            RecordDataReadCommand recordDataReadCommand = new RecordDataReadCommand();
            recordDataReadCommand.API = 0;
            recordDataReadCommand.Slot = module.slotNumber;
            recordDataReadCommand.Subslot = 1;
            recordDataReadCommand.Index = 0xC00b;

            if (internalSubmodules != null && internalSubmodules.Count > 0)
            {
                recordDataReadCommand.Subslot = internalSubmodules[0].subslotNumber;
            }

            if (connector.ModuleType == (int)ProfinetModuleFlag.MCF_PNIO_SLOT_MODULE)
            {
                recordDataReadCommand.Index = 0xE00B;
            }
            else if (connector.ModuleType == (int)ProfinetModuleFlag.MCF_PNIO_MODULE)
            {
                recordDataReadCommand.Index = 0xC00b;
            }
            else if (connector.ModuleType == (int)ProfinetModuleFlag.MCF_PNIO_SUB_MODULE)
            {
                recordDataReadCommand.Index = 0x800B;
            }

            // The button stays disabled until the callback or a refused read, so a second click
            // cannot start another read.
            LoadDiagButton.Enabled = false;
            if (!recordDataReadService.ReadRecordData(recordDataReadCommand, RecvDiagData))
            {
                //if read failed, reactivate load button!
                LoadDiagButton.Enabled = true;
            }
        }

        /// <summary>
        /// Show diag data. The service can also result in errors that are handled seperately.
        /// </summary>
        /// <param name="cmd">Service command containing all results</param>
        internal void RecvDiagData(RecordDataReadCommand cmd)
        {
            // The button is re-enabled first, whatever the outcome.
            LoadDiagButton.Enabled = true;
            if (cmd != null)
            {
                // A non-zero transport error gets only the generic service error message.
                if (cmd.error != 0)
                {
                    SystemInstances.Engine.MessageService.Error(Strings.ErrorServiceUnknown);
                }
                else
                {
                    // A reply shorter than 32 bytes is rejected as invalid data before any header
                    // parsing.
                    if (cmd.bytes.Length >= 32)
                    {
                        // The response header is read little-endian, while the diagnosis payload
                        // below is read big-endian.
                        ByteData bytes = new ByteData(cmd.bytes, TargetByteOrder.LittleEndian);

                        RecordDataReadResponseHeader header = RecordDataReadResponseHeader.Read(bytes);
                        // if status is not 0 and pnio is null, we have an error at the connection level => display it
                        if (header.Status != 0 && header.Pnio == 0)
                        {
                            UserParameterController.DisplayCifxError(header.Status);
                            return;
                        }
                        // A non-zero PNIO status is turned into a message naming the slot, subslot
                        // and index from the header.
                        if (header.Pnio != 0)
                        {
                            PNIOStatus status = new PNIOStatus(header.Pnio);
                            string error = PNIOStatus.CreateErrorMessage(status);
                            string message = string.Format(Strings.ScanGetIMData_StackError, header.Slot, header.SubSlot, header.Index, error);
                            SystemInstances.Engine.MessageService.Error(message);
                            return;
                        }

                        // The payload starts where the header read left the position in bytes and
                        // is DataLength bytes long.
                        byte[] databuffer = new byte[header.DataLength];
                        Array.Copy(cmd.bytes, (long)bytes.Pos, databuffer, (long)0, (long)header.DataLength);

                        ISO15745Profile gsdml = GsdmlBuffer.GetGsdml(this.ConnectorEditorFrame.Editor, this.deviceObject);
                        DiagMessageFactory diagFactory = new DiagMessageFactory(gsdml);

                        ByteData profidata = new ByteData(databuffer, TargetByteOrder.BigEndian);
                        if (databuffer.Length > 0)
                        {
                            try
                            {
                                DiagnosisData profidiagData = DiagnosisData.Read(profidata);
                                List<string> messages = diagFactory.GetDiagMessages(profidiagData);
                                // Any further diagnosis blocks are read until the position reaches
                                // the end of the buffer; with two blocks, the first is read before
                                // the loop and the second inside it.
                                while (profidata.Pos < databuffer.Length)
                                {
                                    profidiagData = DiagnosisData.Read(profidata);
                                    messages.AddRange(diagFactory.GetDiagMessages(profidiagData));
                                }
                                string outputMessages = string.Empty;
                                foreach (string message in messages)
                                {
                                    // Each message is placed on its own line in the information
                                    // text.
                                    outputMessages += message + "\n";
                                }

                                SystemInstances.Engine.MessageService.Information("Received diagnosis data:\n\n" + outputMessages);
                            }
                            catch
                            {
                                // Any exception while parsing or formatting the blocks gives this
                                // single error message.
                                SystemInstances.Engine.MessageService.Error("Received corrupt/unkown diagnosis data !");
                            }
                        }
                        else
                        {
                            // A DataLength of zero is reported as no diagnosis data.
                            SystemInstances.Engine.MessageService.Information("Received no diagnosis data!");
                            return;
                        }
                    }
                    else
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.ScanGetIMData_InvalidDataError);
                    }
                }
            }

        }
        #endregion
        #endregion

        #region Designer Code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // components owns the ErrorProvider created in InitializeComponent, so it is
                // disposed here.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Control texts, sizes and positions come from the resource file through ApplyResources;
        /// only behaviour flags and event hooks are set in code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatusPageControl));
            this._diagTable = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.ackButton = new System.Windows.Forms.Button();
            this._diagTableLabel = new System.Windows.Forms.Label();
            this._ModuleStateLabel = new System.Windows.Forms.Label();
            this._ModuleStateTextBox = new System.Windows.Forms.TextBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.LoadDiagButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _diagTable
            // 
            resources.ApplyResources(this._diagTable, "_diagTable");
            this._diagTable.BackColor = System.Drawing.SystemColors.Window;
            this._diagTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._diagTable.DoNotShrinkColumnsAutomatically = false;
            this._diagTable.ForceFocusOnClick = false;
            this._diagTable.GridLines = true;
            this._diagTable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._diagTable.HideSelection = false;
            this._diagTable.ImmediateEdit = true;
            this._diagTable.Indent = 20;
            this._diagTable.KeepColumnWidthsAdjusted = false;
            this._diagTable.Model = null;
            this._diagTable.MultiSelect = true;
            this._diagTable.Name = "_diagTable";
            this._diagTable.NoSearchStrings = false;
            this._diagTable.OpenEditOnDblClk = true;
            this._diagTable.ReadOnly = false;
            this._diagTable.Scrollable = true;
            this._diagTable.ShowLines = true;
            this._diagTable.ShowPlusMinus = true;
            this._diagTable.ShowRootLines = true;
            this._diagTable.ToggleOnDblClk = false;
            // 
            // ackButton
            // 
            resources.ApplyResources(this.ackButton, "ackButton");
            this.ackButton.Name = "ackButton";
            this.ackButton.UseVisualStyleBackColor = true;
            this.ackButton.Click += new System.EventHandler(this.ackButton_Click);
            // 
            // _diagTableLabel
            // 
            resources.ApplyResources(this._diagTableLabel, "_diagTableLabel");
            this._diagTableLabel.Name = "_diagTableLabel";
            // 
            // _ModuleStateLabel
            // 
            resources.ApplyResources(this._ModuleStateLabel, "_ModuleStateLabel");
            this._ModuleStateLabel.Name = "_ModuleStateLabel";
            // 
            // _ModuleStateTextBox
            // 
            resources.ApplyResources(this._ModuleStateTextBox, "_ModuleStateTextBox");
            this._ModuleStateTextBox.Name = "_ModuleStateTextBox";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // LoadDiagButton
            // 
            resources.ApplyResources(this.LoadDiagButton, "LoadDiagButton");
            this.LoadDiagButton.Name = "LoadDiagButton";
            this.LoadDiagButton.UseVisualStyleBackColor = true;
            this.LoadDiagButton.Click += new System.EventHandler(this.LoadDiagButton_Click);
            // 
            // StatusPageControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LoadDiagButton);
            this.Controls.Add(this._ModuleStateTextBox);
            this.Controls.Add(this._ModuleStateLabel);
            this.Controls.Add(this._diagTableLabel);
            this.Controls.Add(this.ackButton);
            this.Controls.Add(this._diagTable);
            this.Name = "StatusPageControl";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		private IContainer components;
		/// <summary>
		/// Public field, so code outside this class can reach the diagnosis table directly.
		/// </summary>
		public TreeTableView _diagTable;
		private Button ackButton;

		private Label _diagTableLabel;
		private Label _ModuleStateLabel;
		private TextBox _ModuleStateTextBox;
		private ErrorProvider errorProvider;
		private Button LoadDiagButton;
        #endregion
    }
}
