using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorProfibus.Config;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus
{
	/// <summary>
	/// Page that displays diagnosis information 
	/// </summary>  
	public partial class DiagMessageControl : UserControl, IStatusPageAdditionalControl, IDPEditorPage, IEditorPage, IEditorPageAppearance
	{		
		#region observed method

		internal void Register(IDeviceObject deviceObject, IConnector con)
		{
			// The GSD and slave configuration are read only once here. Later configuration changes
			// are not seen until Register runs again.
			gsd = ProfibusConfigController.GetInstance().GsdBuffer.GetGsd(deviceObject);
			slaveConfig = LoadSlaveConfig(deviceObject);
			diagModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(diagModel_PropertyChanged);

			// observe status diag values
			watchpointMonitor = new WatchpointMonitor(deviceObject.MetaObject.ProjectHandle, deviceObject.MetaObject.ObjectGuid);
			// Watchpoints are created on every online transition and removed on every offline one,
			// so going online again starts from a fresh set.
			watchpointMonitor.StartMonitoring += delegate(object c, EventArgs e)
			{
				// device has gone online
				CreateWatchpoints(con);
			};
			watchpointMonitor.StopMonitoring += delegate(object c, EventArgs e)
			{
				// device has gone offline
				wm.RemoveWatchpoints();
				ClearDisplay();
			};
			watchpointMonitor.Start();
		}

		private SlaveConfig LoadSlaveConfig(IDeviceObject deviceObject)
		{
			ProfibusData profibusData = new ProfibusData();
			IDeviceManagerInfo info = profibusData.DeviceManager.CreateInfo(deviceObject);
			SlaveConfig config = profibusData.LoadSlaveConfig(info, true);
			return config;
		}

		private void CreateWatchpoints(IConnector con)
		{
			// diag data			
			IParameter diagstatus = con.HostParameterSet.GetParameter(327936L);
			// Without this parameter no watchpoints exist, and the page stays empty while online.
			if (diagstatus != null)
			{
				// Each callback sets one model property, and every set redraws the whole page. One
				// update can therefore redraw up to eight times and briefly show new fields next
				// to old ones.
				wm.CreateWatchpoint(diagstatus["Status1"], delegate(IOnlineVarRef varRef)
				{
					diagModel.Status1 = (Status1)wm.GetValue<byte>(varRef);
				});
				wm.CreateWatchpoint(diagstatus["Status2"], delegate(IOnlineVarRef varRef)
				{
					diagModel.Status2 = (Status2)wm.GetValue<byte>(varRef);
				});
				wm.CreateWatchpoint(diagstatus["Status3"], delegate(IOnlineVarRef varRef)
				{
					diagModel.Status3 = wm.GetValue<byte>(varRef);
				});
				wm.CreateWatchpoint(diagstatus["MasterAddress"], delegate(IOnlineVarRef varRef)
				{
					diagModel.MasterAddr = wm.GetValue<byte>(varRef);
				});
				wm.CreateWatchpoint(diagstatus["IdentNumberHigh"], delegate(IOnlineVarRef varRef)
				{
					diagModel.IdentNrHigh = wm.GetValue<byte>(varRef);
				});
				wm.CreateWatchpoint(diagstatus["IdentNumberLow"], delegate(IOnlineVarRef varRef)
				{
					diagModel.IdentNrLow = wm.GetValue<byte>(varRef);
				});
				wm.CreateWatchpoint(diagstatus["ExtDiagLen"], delegate(IOnlineVarRef varRef)
				{
					diagModel.ExtDiagLen = wm.GetValue<byte>(varRef);
				});
				wm.CreateWatchpoint(diagstatus["ExtDiag"], delegate(IOnlineVarRef varRef)
				{
					diagModel.ExtDiag = wm.GetArray<byte>(varRef);
				});
			}
		}

		internal void Unregister()
		{
			// stop observation
			if (watchpointMonitor != null)
			{
				watchpointMonitor.Stop();
			}
		}


		// Values of the diag message have been changed, update the control
		void diagModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			DisplayDiag(diagModel);
		}
		#endregion

		#region Display functions
		private void ClearDisplay()
		{
			_stationStatusTextBox.Text = string.Empty;
			_masterAddressTextBox.Text = string.Empty;
			_identNrTextBox.Text = string.Empty;
			try
			{
				DisplayDiagNodes(null);
			}
			catch (Exception)
			{
			}
		}

		private void DisplayDiag(DiagModel diagModel)
		{
			//  If the status of data exchange (DX = Status2.Bit2) is TRUE (any values), the rest of the data is valid
			bool bDxMap = ((byte)diagModel.Status2 & 0x04) == 0x04;
			if (bDxMap)
			{
				_stationStatusTextBox.Text = GetStationStatusText(diagModel);
				_masterAddressTextBox.Text = diagModel.MasterAddr.ToString();
				// The two bytes combine high byte first: high 0x80 and low 0x5F give 0x805F. The
				// largest value, 255*256+255 = 65535, still fits a ushort.
				ushort identNr = (ushort)(diagModel.IdentNrHigh * 256 + diagModel.IdentNrLow);
				_identNrTextBox.Text = String.Format("0x{0:X4}", identNr);

				// display Ext Diag
				List<DiagNode> nodes = new List<DiagNode>();
				// Extended diagnosis is only parsed when both length and data are present.
				// Otherwise the tree is cleared.
				if (diagModel.ExtDiagLen > 0 && diagModel.ExtDiag != null)
				{
					try
					{
						// the IdentNr of the module should be equal in all places (GSD, slave and device)
						bool bDPV1 = true;
						if (gsd != null)
						{
							// Without a GSD, the data is parsed as DPV1.
							bDPV1 = gsd.IsDPV1Slave;
						}
						ExtDiag ed = ExtDiag.Create(diagModel.ExtDiagLen, diagModel.ExtDiag, bDPV1);
						// nodes is only replaced on success, so a parse failure clears the tree
						// instead of keeping the previous content.
						nodes = CreateNodes(ed);
					}
					catch (Exception)
					{
						// edp is malformed or not supported		
					}
				}
				try
				{
					DisplayDiagNodes(nodes);
				}
				catch (Exception)
				{
				}
			}
			else
			{
				_stationStatusTextBox.Text = "<Unknown>";
				_masterAddressTextBox.Text = string.Empty;
				_identNrTextBox.Text = string.Empty;
				DisplayDiagNodes(null);
			}
		}

		//Show message identifier, masteraddress, status bits, etc. in the textboxes.
		//Show Ext Diag data in a table with 2 columns and differing levels
		private void DisplayDiagNodes(List<DiagNode> nodes)
		{
			// Clearing and refilling between BeginUpdate and EndUpdate makes the table repaint
			// once. A null list only clears it.
			_diagTable.BeginUpdate();
			diagTreeModel.ClearRootNodes();
			if (nodes != null)
			{
				foreach (DiagNode node in nodes)
				{
					diagTreeModel.AddRootNode(node);
				}
			}
			_diagTable.ExpandAll();
			_diagTable.EndUpdate();
			_diagTable.FitToControl(true, false, true);
		}

		/// <summary>
		/// The first matching bit decides the text, so the order sets priority. The Status1 fault
		/// bits win over 0x08 (extended diagnosis), and Status2 FREEZE/SYNC only show when none of
		/// those is set. Other Status1 bits on their own fall through to the enum text, and "OK"
		/// needs Status1 to be zero with neither FREEZE nor SYNC set.
		/// </summary>
		private string GetStationStatusText(DiagModel diagModel)
		{
			// Status1
			Status1 stat1 = diagModel.Status1;
			if (((byte)stat1 & 0x01) > 0)
			{
				return "Slave doesn't exist.";
			}
			if (((byte)stat1 & 0x02) > 0)
			{
				return "Slave not ready for data exchange";
			}
			if (((byte)stat1 & 0x04) > 0)
			{
				return "Slave has mismatching configuration data";
			}
			if (((byte)stat1 & 0x40) > 0)
			{
				return "Slave got wrong parameterization";
			}
			if (((byte)stat1 & 0x80) > 0)
			{
				return "Slave has been parameterizedby another master";
			}
			if (((byte)stat1 & 0x08) > 0)
			{
				return "see extended diagnosis data !";
			}

			// Status2
			Status2 stat2 = diagModel.Status2;
			if (((byte)stat2 & 0x10) > 0)
			{
				return "Slave is in FREEZE mode";
			}
			if (((byte)stat2 & 0x20) > 0)
			{
				return "Slave is in SYNC mode";
			}

			// no status bits are set
			if (stat1 == 0)
			{
				return "OK";
			}
			return stat1.ToString();
		}

		/// <summary>
		/// Maps a channel diagnosis to a GSD module reference, using Identifier_Number as the index
		/// into the configured module list. It returns -1 when the slot is outside the list, the
		/// module ID gives no match, or no GSD is loaded for the index lookup.
		/// </summary>
		private long GetModuleRef(ChannelRelatedDiag channelDiag)
		{
			int slotNr = channelDiag.Identifier_Number;
			if (slaveConfig != null && slotNr < slaveConfig.modules.Count)
			{
				ModuleDevice module = slaveConfig.modules[slotNr];
				// moduleID is the IN_ASSIGN_TIMESTAMP
				uint moduleId = 0;
				if (UInt32.TryParse(module.moduleID, out moduleId))
				{
					// if > 10000 then it is the moduleref based InAssignTimeStamp value
					if (moduleId > 10000)
					{
						// For example, 20042 gives 42.
						return moduleId % 10000;
					}
					else // use the module index to find the moduleref inside the GSD file
					{
						// Values up to 10000 are taken as a GSD module Index, and the first module
						// with that Index supplies its Reference.
						ushort key = (ushort)(moduleId & 0xffff);
						if (gsd != null)
						{
							foreach (Module mod in gsd.Modules)
							{
								if (mod.Index == key)
								{
									return mod.Reference;
								}
							}
						}
					}
				}
				else
				{
					// if not possible to parse the moduleID as a number, then check inside it
					// for the format 'name_XXX' where XXX is the moduleref
					int index = module.moduleID.IndexOf("_");
					// index > 0 requires text before the underscore, and only the first underscore
					// counts. So "AI_8" gives 8, while "AI_8_x" finds no reference.
					if (index > 0)
					{
						string isStringModulRef = module.moduleID.Substring(index + 1);
						ushort moduleRef = 0;
						if (UInt16.TryParse(isStringModulRef, out moduleRef))
						{
							return moduleRef;
						}
					}
				}
			}
			// couldn't find a reference for given modul
			return -1;
		}

		#endregion

		#region implementing the editor page interfaces
		public string PageName
		{
			get { return "Diagnosis"; }
		}

		// icon of the page
		public System.Drawing.Icon Icon
		{
			get { return null; }
		}

		// control instance that belongs to this page
		public Control Control
		{
			get { return this; }
		}

		// page identifier
		public string PageIdentifier
		{
			get
			{
				return "PB-DiagPage";
			}
		}

		public int ConnectorId
		{
			get
			{
				return this._ConnectorId;
			}
			set
			{
				this._ConnectorId = value;
			}
		}

		public IConnectorEditorFrame ConnectorEditorFrame
		{
			get
			{
				return this._ParentFrame;
			}
			set
			{
				this._ParentFrame = value;
			}
		}

		public UserControl GetControl()
		{
			return this;
		}

		// Reload the page with new content from the provider Object
		public void Reload()
		{
		}

		//  save the entered values
		public void Save(bool bCommit)
		{
		}

		/// <summary>
		/// This is an optional interface for RefreshNotification messages.
		/// It is called for each RefreshNotification message for the associated device for
		/// which this PageController is registered. Note: typically, the same controller instance 
		/// is registered for all devices of a device type, so do not assume that the parameter 
		/// you receive is the same instance you were created for or where your associated 
		/// setting editor is currently opened for.
		/// </summary>
		/// <param name="parameter">the parameter</param>
		/// <param name="dataelement">the variable</param>
		/// <param name="path"></param>
		public void UpdateParameter(IParameter parameter, IDataElement dataelement, string[] path)
		{
		}
		#endregion

		#region private methods
		/// <summary>
		/// Formats each element as hex with at least two digits, e.g. {1, 42} gives "[0x01, 0x2A]".
		/// An empty array gives "[]".
		/// </summary>
		internal static string CreateIECArray<T>(T[] data) where T:IConvertible
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("[");
			for (int i = 0; i < data.Length; i++)
			{
				sb.AppendFormat("0x{0:X2}", data[i]);
				// don't add the last separator
				if (i < data.Length - 1)
				{
					sb.Append(", ");
				}
			}
			sb.Append("]");
			return sb.ToString();
		}

		#region Create UI Tree elements
		/// <summary>
		/// Builds the root list with device messages first, in arrival order, then one node per
		/// module. Module nodes come in ascending module number because moduleDiags is sorted. A
		/// module node collects children from every diagnosis kind below.
		/// </summary>
		private List<DiagNode> CreateNodes(ExtDiag diag)
		{
			bool bModuleDiag = false;

			// the result nodes
			List<DiagNode> nodes = new List<DiagNode>();
			// helper container for the module based diags
			SortedDictionary<int, DiagNode> moduleDiags = new SortedDictionary<int, DiagNode>();

			// create device related message strings
			if (diag.deviceRelated != null && gsd != null)
			{
				List<DiagMessage> devMessages = DiagMessageFactory.GetMessages(gsd, diag.deviceRelated);
				AddDeviceMessages(nodes, devMessages);
			}

			// status types (pattern 10)
			foreach (ExtDiagnosisStatus status in diag.status)
			{
				if (status.status_type == 1) // Status Message (see 8.5.3.1.7 Status Messages for details)
				{
					StatusMessage statusMessage = new StatusMessage(status);
					List<DiagMessage> messages = statusMessage.GetResourceTxt(gsd);
					if (status.slot_number > 0) // module related
					{
						DiagNode statusModNode = GetModuleNode(status.slot_number, moduleDiags);
						AddModuleMessages("Status Message", messages, statusModNode);
					}
					else // device related
					{
						AddDeviceMessages(nodes, messages);
					}
				}
				else if (status.status_type == 2) // Module Status-Message for Structured Modules (Device with submodules)
				{
					// Once a module status has been seen, identification-related entries are not
					// shown at all.
					bModuleDiag = true;
					ModuleStatus moduleStaus = new ModuleStatus(status);
					foreach (ModuleStatus.ModuleStatusEntry entry in moduleStaus.Entries)
					{
						DiagNode modStausModNode = GetModuleNode(entry.ModuleNr, moduleDiags);
						// show manufacturer specific module status
						modStausModNode.AddChild(new DiagNode("Module Status", entry.Status, diagTreeModel, modStausModNode));
					}
				}
				else if (status.status_type == 7) // 8.5.3.1.6.5 Upload and Download Status Message
				{
					DiagNode upDownStatusModNode = GetModuleNode(status.slot_number, moduleDiags);
					uint upDownVal = status.Status_Data_Description[3];// get a IPAR_EN flag	
					string desc = "";
					// Only the low two bits of the fourth data byte count: 01 gives "Save", 11
					// gives "Restore", and anything else leaves the value empty.
					if ((upDownVal & 0x3) == 0x1) // Sicherung iPar-Server anfordern
					{
						desc = "Save";
					}
					else if ((upDownVal & 0x3) == 0x3) // Wiederherstellung iPar-Server anfordern
					{
						desc = "Restore";
					}
					upDownStatusModNode.AddChild(new DiagNode("iPar", desc, diagTreeModel, upDownStatusModNode));
				}
				else if ((status.status_type >= 0x20) && (status.status_type <= 0x7D))// Alarm-Meldungen / Hersteller-spezifisch
				{
					// Use unknown status like an DeviceRelated Status				
					StatusMessage statusMessage = new StatusMessage(status);
					List<DiagMessage> messages = statusMessage.GetResourceTxt(gsd);
					// create a formatted byte string
					string arrayString = CreateIECArray(status.Status_Data_Description);
					string statusTypeName = String.Format("Status type={0} (Manufacturer Specific)", status.status_type);
					if (status.slot_number > 0) // module related
					{
						DiagNode statusStatusModNode = GetModuleNode(status.slot_number, moduleDiags);
						// Text from the GSD is preferred. When there is none, the raw data bytes
						// are shown under the status type number, e.g. "[0x01, 0x2A]".
						if (messages.Count > 0)
						{
							AddModuleMessages("Status Message", messages, statusStatusModNode);
						}
						else
						{
							statusStatusModNode.AddChild(new DiagNode(statusTypeName, arrayString, diagTreeModel, statusStatusModNode));
						}
					}
					else // device related
					{
						if (messages.Count > 0)
						{
							AddDeviceMessages(nodes, messages);
						}
						else
						{
							nodes.Add(new DiagNode(statusTypeName, arrayString, diagTreeModel, diagTreeModel.Sentinel));
						}
					}
				}
			}

			// identification-related diagnosis (pattern 01)
			if (!bModuleDiag && diag.identDiag != null)
			{
				foreach (int moduleNr in diag.identDiag.diagEntries)
				{
					DiagNode modIdentNode = GetModuleNode(moduleNr, moduleDiags);
					// This only sets the value, so a module node that already has children keeps
					// them.
					modIdentNode.value = "Diagnosis available";
				}
			}

			// Module alarms (pattern 110)
			foreach (ExtDiagnosisAlarm alarm in diag.alarms)
			{
				DiagNode alarmModNode = GetModuleNode(alarm.slot_number, moduleDiags);

				// An Alarm_Specifier outside 1 to 3 leaves the value empty.
				if (alarm.Alarm_Type == 1) // Diagnosis Alarm
				{
					DiagnosisAlarm diagAlarm = new DiagnosisAlarm(alarm);
					List<DiagMessage> messages = diagAlarm.GetResourceTxt(gsd);
					string alarmDiagSpecifier = String.Empty;
					switch (alarm.Alarm_Specifier)
					{
						case 1: alarmDiagSpecifier = "Fault occured and slot is disturbed"; break;
						case 2: alarmDiagSpecifier = "Fault disappeared and slot is ok"; break;
						case 3: alarmDiagSpecifier = "One Fault disappeared and slot is still disturbed"; break;
						default: break;
					}
					string alarmDiagName = String.Format("Diagnosis Alarm (SequenceNr: {0}, {1})", alarm.Sequence_Number, alarm.Additional_Acknowledge ? "Acknowledge required" : "No acknowledge");
					DiagNode alarmNode = new DiagNode(alarmDiagName, alarmDiagSpecifier, diagTreeModel, alarmModNode);		
					alarmModNode.AddChild(alarmNode);
					AddModuleMessages("   ", messages, alarmNode);
				}
				else // Process Alarm, Pull Alarm, Plug Alarm, Status Alarm, Update Alarm
				{
					string alarmName = "Alarm";
					string alarmSpecifier = String.Empty;
					switch (alarm.Alarm_Type)
					{
						case 2: alarmSpecifier = "Process Alarm"; break;
						case 3: alarmSpecifier = "Pull Alarm"; break;
						case 4: alarmSpecifier = "Plug Alarm"; break;
						case 5: alarmSpecifier = "Status Alarm"; break;
						case 6: alarmSpecifier = "Update Alarm"; break;
						default: alarmSpecifier = "type = " + alarm.Alarm_Type; break;
					}
					alarmModNode.AddChild(new DiagNode(alarmName, alarmSpecifier, diagTreeModel, alarmModNode));					
				}
			}

			// Channel diagnosis (pattern 1010)
			foreach (ChannelRelatedDiag chanDiag in diag.channelDiags)
			{
				// When no reference is found, -1 is what gets passed on to GetResourceTxt.
				long moduleRef = GetModuleRef(chanDiag);
				chanDiag.GetResourceTxt(gsd, moduleRef);

				DiagNode chanModNode = GetModuleNode(chanDiag.Identifier_Number, moduleDiags);

				string channelName = String.Format("Channel {0}", chanDiag.Channel_Number);
				chanModNode.AddChild(new DiagNode(channelName, chanDiag.diagTxt, diagTreeModel, chanModNode));
				// Help text becomes an extra row with an empty name, placed right below the
				// channel row.
				if (!String.IsNullOrEmpty(chanDiag.diagHelp))
				{
					chanModNode.AddChild(new DiagNode("", chanDiag.diagHelp, diagTreeModel, chanModNode));
				}
			}

			nodes.AddRange(moduleDiags.Values);

			return nodes;
		}

		private void AddDeviceMessages(List<DiagNode> nodes, List<DiagMessage> messages)
		{
			foreach (DiagMessage message in messages)
			{
				DiagNode node = new DiagNode(message.diagTxt, message.diagHelp, diagTreeModel, diagTreeModel.Sentinel);
				nodes.Add(node);			
			}
		}

		private void AddModuleMessages(string name, List<DiagMessage> messages, DiagNode moduleDiagNode)
		{
			foreach (DiagMessage message in messages)
			{
				moduleDiagNode.AddChild(new DiagNode(name, message.diagTxt, diagTreeModel, moduleDiagNode));
				// The help text follows its message as a child row with an empty name.
				if (!String.IsNullOrEmpty(message.diagHelp))
				{
					moduleDiagNode.AddChild(new DiagNode("", message.diagHelp, diagTreeModel, moduleDiagNode));
				}
			}
		}

		/// <summary>
		/// Returns the node for a module, creating an empty root-level "Module N:" node on first
		/// use, so all diagnosis kinds for one module share a node.
		/// </summary>
		private DiagNode GetModuleNode(int moduleNr, SortedDictionary<int, DiagNode> moduleDiags)
		{
			DiagNode modDiagNode = null;
			if (!moduleDiags.TryGetValue(moduleNr, out modDiagNode))
			{
				string modNameText = String.Format("Module {0}:", moduleNr);
				modDiagNode = new DiagNode(modNameText, "", diagTreeModel, diagTreeModel.Sentinel);
				moduleDiags[moduleNr] = modDiagNode;
			}
			return modDiagNode;
		}
		#endregion

		#endregion


		public DiagMessageControl()
		{
			InitializeComponent();

			diagTreeModel.AddColumn("Name", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			diagTreeModel.AddColumn("Value", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			_diagTable.Model = diagTreeModel;
		}

	
		WatchpointManager wm = new WatchpointManager();
		IConnectorEditorFrame _ParentFrame = null;

		DiagModel diagModel = new DiagModel();
		int _ConnectorId;

		DefaultTreeTableModel diagTreeModel = new DefaultTreeTableModel();
		WatchpointMonitor watchpointMonitor;
		GsdFile gsd = null;
		SlaveConfig slaveConfig;

		
	}
}
