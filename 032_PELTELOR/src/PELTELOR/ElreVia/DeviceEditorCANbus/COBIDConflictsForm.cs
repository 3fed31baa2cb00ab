/*
 * A WinForms dialog that finds CAN node-ID clashes and COB-ID conflicts among the devices below a
 * CAN manager device, and lets the user fix them in place. When the form is first shown it creates
 * one tree model per table and calls FillAllList, which runs the settings check and rebuilds both
 * tables. Each accepted edit, and the apply-all-suggestions button, writes the new values into the
 * affected device object and then calls FillAllList again. A device is written through its open
 * device editor if there is one; otherwise it is checked out from the object manager, changed and
 * committed. _managerDevice is the shared root for every lookup, and it is replaced when the
 * manager itself is edited in an open editor.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{

	/// <summary>
	/// Dialog to resolve COB-ID conflicts
	/// </summary>
	[AssociatedOnlineHelpTopic("core_canbus_configuration_editor.chm::/canopen_manager_dialog.htm")] 
	public class COBIDConflictsForm : Form
	{
		#region FIELDS

		#region PRIVATE

		/// <summary>
		/// Root of every lookup: its sub-objects are searched by name, and its project handle is
		/// used for the object manager and the undo manager.
		/// </summary>
		IDeviceObject _managerDevice = null;

		//list of double node id's
		DoubleNodeIdSelectModel _modelDoubleNodeId = null;

		//list of wrong cob id's
		WrongCobIdSelectModel _modelWrongCobId = null;

		/// <summary>
		/// Called after PDOs are saved, and only for devices that CANHelper reports as DTM devices.
		/// </summary>
		private DtmCobIDResolver _dtmResolver = new DtmCobIDResolver();

		/// <summary>
		/// Reused on every refill; CheckErrors fills DoubleNodeIdByNodeID, which FillAllList reads
		/// right after the call.
		/// </summary>
		CheckCANbusSettings _checksettings = new CheckCANbusSettings();

		/// <summary>
		/// Only used in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button _btClose;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _parametersTreeDoubleNodeId;
		private System.Windows.Forms.GroupBox _grpDoubleNodeId;
		private System.Windows.Forms.GroupBox _grpWrongCobId;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _parametersTreeWrongCobId;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.Button _btAllSuggested;
		private System.Windows.Forms.Label label1;
				
		#endregion
		#endregion

		#region CONSTRUCTION

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="device">CAN manager device</param>
		public COBIDConflictsForm(IDeviceObject device)
		{
			// InitializeComponent wires the event handlers, but the tree models are created only
			// in the Shown handler, so FillAllList cannot run before the form is shown.
			_managerDevice = device;
			InitializeComponent();
		}
		#endregion

		#region HELPER METHODS

		/// <summary>
		/// Runs once, after the first fill in the Shown handler; later refills keep the widths the
		/// user has set.
		/// </summary>
		private void AdjustColumnWidths()
		{
			//dialog is shown the first time
			for (int i = 0; i < _parametersTreeDoubleNodeId.Columns.Count; i++)
				_parametersTreeDoubleNodeId.AdjustColumnWidth(i, true);

			// Same pass for the COB-ID table.
			for (int i = 0; i < _parametersTreeWrongCobId.Columns.Count; i++)
				_parametersTreeWrongCobId.AdjustColumnWidth(i, true);
		}

		#endregion

		#region EVENTS

		/// <summary>
		/// _btClose also has DialogResult OK, so a modal caller sees OK however the dialog was
		/// closed by this button.
		/// </summary>
		private void _btClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// The models must be assigned before FillAllList, which calls RemoveAllNodes on both of
		/// them.
		/// </summary>
		private void CheckAndFixForm_Shown(object sender, EventArgs e)
		{
			//load the model
			_modelDoubleNodeId = new DoubleNodeIdSelectModel(_parametersTreeDoubleNodeId);
			_parametersTreeDoubleNodeId.Model = _modelDoubleNodeId;

			_modelWrongCobId = new WrongCobIdSelectModel(_parametersTreeWrongCobId);
			_parametersTreeWrongCobId.Model = _modelWrongCobId;

			FillAllList();
			AdjustColumnWidths();
		}

		// double Node_ID und unzulässige COB-ID ermitteln
		private void FillAllList()
		{
			// Set only when this call switched the cursor, so a caller that already shows the wait
			// cursor (the apply-all button) keeps it until it resets the cursor itself.
			bool IsCursorWaitCursor = false;

			try
			{
				if (Cursor.Current != Cursors.WaitCursor)
				{ 
					Cursor.Current = Cursors.WaitCursor;
					IsCursorWaitCursor = true;
				}

				// Both checks are turned on so that CheckErrors fills the node-ID duplicate map
				// read below.
				CheckCANbusSettings.CheckSpecification checkspec = new CheckCANbusSettings.CheckSpecification();
				checkspec.bNodeIDCheck = true; 
				checkspec.bCOBIDCheck = true; 
				_checksettings.CheckErrors(_managerDevice, checkspec);

				// Every PDO below the manager; also passed to FindSuggestedCobId so suggestions
				// are made against the whole set.
				List<PDO> sortedPDOList = CobIDHelper.GetAllCobID(_managerDevice);

				// Both tables are rebuilt from scratch on every call, so rows for conflicts
				// already resolved disappear.
				_modelDoubleNodeId.RemoveAllNodes();
				_modelWrongCobId.RemoveAllNodes();

				try
				{
					// Paired with EndUpdate in the finally block, so the tree is released even if
					// filling throws.
					_parametersTreeDoubleNodeId.BeginUpdate();
					// Key is the shared node ID; the value holds one display string per device
					// entry that uses it.
					foreach (KeyValuePair<UInt32, List<String>> kV in _checksettings.DoubleNodeIdByNodeID)
					{
						// An exception here, for example from Convert.ToByte, drops the remaining
						// entries of this node ID only; the loop goes on with the next node ID.
						try
						{
							foreach (String stDeviceName in kV.Value)
							{ 
								string stDeviceNameViewText = stDeviceName;
								string stDeviceNameInModel = stDeviceName;
								// Channel 1 stands for the device's main node ID; only texts with
								// an SDO-channel suffix change it.
								byte bySDOChannel = 1;
								bool bNodeIDCheck = true;

								// Nachdem der Text für die Anzeige generiert wird, muss unterschieden werden, 
								// ob es sich um einen SDO-Kanal oder einen Heartbeat Producer handelt. 
								// Um das zu unterscheiden wird wird nach " (" gesucht und der folgende Text SDO-Kanal genannt, 
								// wenn der Text mit " SDO-Kanal <Zahl>)" endet.
								// Der relevante Teil des Textes ist dann der Gerätename selbst, der vor " (SDO-Kanal " steht.
								if (stDeviceNameViewText.Contains(" (" + Strings.SDOChannel + " "))
								{
									// Trace with S standing for Strings.SDOChannel: "Dev1 (S 3)"
									// becomes "Dev1 (3)", then "Dev1 (3", then splits into "Dev1 "
									// and "3", giving channel 3 and view text "Dev1". The model
									// name keeps the full text.
									String[] strParts = stDeviceNameViewText.Replace(Strings.SDOChannel + " ", "").TrimEnd(')').Split('(');
									if (strParts.Length > 1)
									{
										String strCounter = strParts[1].Trim();
										bySDOChannel = System.Convert.ToByte(strCounter);
										stDeviceNameViewText = strParts[0].TrimEnd();
									}
								}
								else if (stDeviceNameViewText.Contains(" (" + Strings.HeartbeatProducerNodeID))
								{
									// Same stripping for the heartbeat producer suffix; the number
									// is not parsed, and the entry is added as a heartbeat row
									// instead of a node-ID row.
									String[] strParts = stDeviceNameViewText.Replace(Strings.HeartbeatProducerNodeID + " ", "").TrimEnd(')').Split('(');
									if (strParts.Length > 1)
									{
										stDeviceNameViewText = strParts[0].TrimEnd();
									}
									bNodeIDCheck = false;
								}

								// The node ID is cast to UInt16 when the row is added to the
								// model.
								if (bNodeIDCheck) 
									_modelDoubleNodeId.AddDoubleNodeID(stDeviceNameInModel, stDeviceNameViewText, (UInt16)kV.Key, bySDOChannel);
								else
									_modelDoubleNodeId.AddDoubleHeartbeatID(stDeviceNameInModel, stDeviceNameViewText, (UInt16)kV.Key);

							}
						}
						catch
						{
						}
					}
				}
				finally
				{
					// Always reached, even when one node ID group failed.
					_parametersTreeDoubleNodeId.EndUpdate();
				}

				// check whether COB-IDs are doubled
				SortedList doubleCobIdList = new SortedList();
				// Each PDO either has an invalid COB-ID and is reset to its generic value, or is
				// compared with all later PDOs, so each pair is examined once.
				for (int i = 0; i < sortedPDOList.Count; i++)
				{

					bool bCobIdDoubled = false;
					PDO pdo = sortedPDOList[i];
					// SortedList orders by this key, so COB-ID rows of one device come out next to
					// each other, and the apply-all button depends on that.
					string stKey = pdo.stDeviceName + "_Index_16#" + pdo.uiPDOIndex.ToString();

					// PDOs with bit 31 set are never reset here; the reset applies only when the
					// COB-ID fails CheckPDOCobID and bit 31 is clear.
					if (CobIDHelper.CheckPDOCobID(pdo.pdodata.uiCobID) == false && ((pdo.pdodata.uiCobID & 0x80000000u)) == 0)
					{
						// set uiActualCobId to Generic Id
						bool check;
						// The reset changes the PDO in sortedPDOList itself, so later comparisons
						// and suggestions see the new value; nothing is saved until the user edits
						// or applies. Example: a generic value of 0x180 with check true on node 5
						// gives 0x185.
						uint genericCobId = CobIDHelper.CalcCobID(pdo.stGenericCobID, out check);
						pdo.pdodata.uiCobID = genericCobId & 0x7fff; ;

						if (check)
							pdo.pdodata.uiCobID += pdo.usNodeId;

						if (!doubleCobIdList.ContainsValue(pdo)) doubleCobIdList.Add(stKey, pdo);
					}
					else
					{
						// Bit 30 is masked out of both values, so 0x40000185 and 0x185 count as
						// the same ID. Bit 31 is kept in the comparison and must be clear on the
						// later PDO, so a match needs it clear on both.
						for (int j = (i + 1); j < sortedPDOList.Count; j++)
						{
							PDO compareObj = sortedPDOList[j];
							string stKeyCompare = compareObj.stDeviceName + "_Index_16#" + compareObj.uiPDOIndex.ToString();

							// Vergleiche die COB-ID ohne Bit 30
							if ((compareObj.pdodata.uiCobID & 0xBFFFFFFFu) == (pdo.pdodata.uiCobID & 0xBFFFFFFFu)
								&& ((compareObj.pdodata.uiCobID & 0x80000000u) == 0))
							{
								if (!doubleCobIdList.ContainsValue(compareObj)) doubleCobIdList.Add(stKeyCompare, compareObj);
								bCobIdDoubled = true;
							}
						}
						// The current PDO is added only when at least one later PDO clashed with
						// it.
						if (bCobIdDoubled && !doubleCobIdList.ContainsValue(pdo)) doubleCobIdList.Add(stKey, pdo); // eintrag nochmal einfügen
					}
				}

				try
				{
					_parametersTreeWrongCobId.BeginUpdate();
					// Values come out in key order.
					foreach (PDO pdo in doubleCobIdList.Values)
					{
						CobIDHelper.FindSuggestedCobId(pdo, sortedPDOList);
						_modelWrongCobId.AddWrongCobIdNodeID(pdo);
					}
				}
				finally
				{
					_parametersTreeWrongCobId.EndUpdate();
				}

				// Apply-all is offered only when at least one COB-ID row exists.
				_btAllSuggested.Enabled = doubleCobIdList.Count > 0;
			}
			finally
			{
				// The cursor is reset only if this call set it.
				if (IsCursorWaitCursor)
					Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Locate the device in the open editors or modify its object directly and save the PDO parameters
		/// </summary>
		/// <param name="stDeviceName">Name of the device</param>
		/// <param name="pdolist">PDOs to save</param>
		private void SavePDOParameter(string stDeviceName, List<PDO> pdolist)
		{
			// Declared outside the try so the catch can release a checked-out object.
			IMetaObject toModify = null;
			try
			{
				bool editorWasOpen = false;
				Guid editorSubGuid = Guid.Empty;
				IMetaObjectStub subObjectToModify = null;

				//find the editor for the child object of interest
				foreach (Guid objectGuid in _managerDevice.MetaObject.SubObjectGuids)
				{
					// Matches by name; the first sub-object with that name wins.
					subObjectToModify = SystemInstances.ObjectMgr.GetMetaObjectStub(_managerDevice.MetaObject.ProjectHandle, objectGuid);
					if (subObjectToModify != null && subObjectToModify.Name == stDeviceName)
					{
						editorSubGuid = subObjectToModify.ObjectGuid;
						break;
					}
				}

				//editor is open?
				IEditor[] editors = SystemInstances.Engine.EditorManager.GetEditors();
				IDeviceEditorFrame editor = null;
				foreach (IEditor ed in editors)
				{
					//we have an editor for the child object
					if (ed.ObjectGuid == editorSubGuid)
					{
						editor = ed as IDeviceEditorFrame;
						if (editor == null)
							break;

						editorWasOpen = true;
						break;
					}
				}

				// Without an open editor the device is checked out, changed and committed with
				// SetObject(..., true); the DTM update runs only after the commit.
				if (editorWasOpen == false)
				{
					if (subObjectToModify != null)
					{
						// Not modifiable when this returns null, and then nothing is written.
						toModify = SystemInstances.ObjectMgr.GetObjectToModify(_managerDevice.MetaObject.ProjectHandle, editorSubGuid);
						//modify ok?
						if (toModify != null)
						{
							//modify the CAN ENSA object
							IDeviceObject deviceToModify = toModify.Object as IDeviceObject;
							foreach (PDO pdo in pdolist)
								SavePDOParameter(deviceToModify, pdo);

							//generate SDO's
							SDOHelper sdoHelper = new SDOHelper(deviceToModify, false, new EDSFileHelper(toModify));
							sdoHelper.GenerateAndSaveSDOs();

							//save the modified device
							SystemInstances.ObjectMgr.SetObject(toModify, true, null);

							// SDOs are regenerated before the commit so that they reflect the new
							// COB-IDs.
							if (CANHelper.IsDTMDevice(deviceToModify))
							{
								_dtmResolver.UpdateDtmCobIDs(deviceToModify, pdolist);
							}
						}
					}
				}
				else
				{
					//modify the CAN ENSA object
					IDeviceObject deviceToModify = editor.GetDeviceObject(true);
					foreach (PDO pdo in pdolist)
						SavePDOParameter(deviceToModify, pdo);

					//generate SDO's
					SDOHelper sdoHelper = new SDOHelper(deviceToModify, false, new EDSFileHelper(deviceToModify.MetaObject));
					sdoHelper.GenerateAndSaveSDOs();

					//save the modified device
					editor.Editor.Save(true);

					if (CANHelper.IsDTMDevice(deviceToModify))
					{
						_dtmResolver.UpdateDtmCobIDs(deviceToModify, pdolist);
					}
				}
			}
			catch
			{
				// A checked-out object is released without committing, so a failed
				// save leaves no half-written change.
				if (toModify != null && toModify.IsToModify == true)
					SystemInstances.ObjectMgr.SetObject(toModify, false, null);
			}
		}

		/// <summary>
		/// Save node id to SDO channel parameter
		/// </summary>
		/// <param name="deviceToModify">Device to modify</param>
		/// <param name="usNodeId">Node id</param>
		/// <param name="bySDOChannel">SDO channel</param>
		private void SaveNodeIDParameter(IDeviceObject deviceToModify,UInt16 usNodeId, byte bySDOChannel)
		{
			//simple converter
			IConverterFromIEC converterFromIec = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

			// The only parameter writes are to the connector's host parameters; the device object
			// is persisted by the caller.
			IConnector canConnector = null;
			int iLength = 0;
			byte []byNodeIds = null;
			object objOut = null;
			TypeClass typeOut = default(TypeClass);

			//Get Remote Device connector
			if (deviceToModify != null)
			{
				// Remote and safe remote devices keep channel 1 in CAN_DEVICE_NODEID and the other
				// channels in a byte array whose length is stored separately.
				if (deviceToModify.DeviceIdentification.Type == CANConstants.REMOTE_DEVICE ||
					deviceToModify.DeviceIdentification.Type == CANConstants.SAFE_REMOTE_DEVICE)
				{
					//get the can remote connector and adjust the can node id
					canConnector = CANHelper.GetRemoteDeviceConnector(deviceToModify);
					if (canConnector == null)
						return;

					IParameter param = null;
					// Channel 1 writes the node ID as decimal text.
					if (bySDOChannel == 1)
					{
						//Write NodeID to connector parameter
						if (canConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
						{
							param = canConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID);
							param.Value = usNodeId.ToString();
						}
					}
					else
					{
						if (canConnector.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH) &&
							canConnector.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG))
						{
							param = canConnector.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH);
							if (param != null)
							{
								//convert from external representation (iec) to code (e.g to Port-Path)
								converterFromIec.GetInteger(param.Value, ref objOut, ref typeOut);
								// The stored length is IEC text; it is converted to an integer
								// before the array is read.
								iLength = Convert.ToInt32(objOut);
							}

							// A zero or missing length leaves byNodeIds null, so no channel is
							// written.
							if (iLength > 0)
							{
								//get sdo channels

								//on error byNodeIds is null
								param = canConnector.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIG);
								if (param != null)
								{
									// Returns null on error, and then nothing is written.
									byNodeIds = ConvertHelper.ConvertStringToArray(param.Value, iLength);
								}
							}
						}

						//Write NodeID to connector parameter
						if (byNodeIds != null && bySDOChannel <= (iLength+1))
						{
							// Channel 2 maps to array slot 0. Example: channel 3 with length 4
							// passes 3 <= 5 and writes slot 1; channel 6 fails the bound.
							byNodeIds[bySDOChannel-2] = (byte)usNodeId;
							// The whole array is converted back to text and stored again.
							canConnector.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIG).Value = ConvertHelper.ConvertArrayToString(byNodeIds);
						}
					}
				}

				// Checked independently of the remote case; for a manager the SDO channel is
				// ignored and CAN_CANMANAGERNODEID is written.
				if (deviceToModify.DeviceIdentification.Type == CANConstants.CANOPEN_MANAGER)
				{
					//get the can remote connector and adjust the can node id
					canConnector = CANHelper.GetCANManagerConnector(deviceToModify);
					if (canConnector == null)
						return;

					//get the CAN node Id
					if (canConnector.HostParameterSet.Contains(CANConstants.CAN_CANMANAGERNODEID))
						canConnector.HostParameterSet.GetParameter(CANConstants.CAN_CANMANAGERNODEID).Value = usNodeId.ToString();
				}
			}
		}

		/// <summary>
		/// Save parameters 
		/// </summary>
		private void SavePDOParameter(IDeviceObject deviceToModify, PDO pdo)
		{
			// adjust the generic and actual cob-id
			if (deviceToModify != null)
			{
				// Hexadecimal display mode, so the actual COB-ID is stored as hex DWORD text.
				IConverterToIEC converterToIec = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
				// Only the remote device connector is used; devices without one are left
				// unchanged.
				IConnector canConnector = CANHelper.GetRemoteDeviceConnector(deviceToModify);
				if (canConnector != null && canConnector.HostParameterSet.Count > 0)
				{
					//get index of the parameter
					long lParaIndex = ((long)pdo.uiPDOIndex) << 12;

					//Write modified Generic CobID to connector parameter
					if (canConnector.HostParameterSet.Contains(lParaIndex + 0x01))
					{
						// The generic COB-ID is stored as a quoted string literal.
						canConnector.HostParameterSet.GetParameter(lParaIndex + 0x01).Value = "'" + pdo.stGenericCobID + "'";
					}

					//Write modified ActualCobID to connector parameter
					if (canConnector.HostParameterSet.Contains(lParaIndex))
					{
						IParameter para = canConnector.HostParameterSet.GetParameter(lParaIndex);
						if (para != null)
						{
							// Only the COB-ID sub-element of the PDO parameter is replaced.
							String value = converterToIec.GetInteger(pdo.pdodata.uiCobID, TypeClass.DWord);
							para.SubElements[CANConstants.CAN_PARAMETER_PDO_COBID].Value = value;
						}
					}
				}
			}
		}


		/// <summary>
		/// Column 1 holds the node ID; edits in other columns are ignored.
		/// </summary>
		private void _parametersTreeDoubleNodeId_AfterEditAccepted(object sender, TreeTableViewEditEventArgs e)
		{
			if (e.ColumnIndex == 1)
			{
				// All changes of this edit form one compound undo action, ended in finally even on
				// failure.
				IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(_managerDevice.MetaObject.ProjectHandle);
				try
				{
					undoMgr.BeginCompoundAction(this.Name);
					// The device is chosen by the name in the edited row.
					DoubleNodeIdNodeBase node = e.Node.View.GetModelNode(e.Node) as DoubleNodeIdNodeBase;

					//device name same as root node name ? = parameter can directly be set on manager device
					String stDeviceNameInModel = node.DeviceName;
					UInt16 usNodeId = node.NodeID;

					// get the editor of the device 
					bool editorWasOpen = false;
					IEditor[] editors = SystemInstances.Engine.EditorManager.GetEditors();
					IDeviceEditorFrame editor = null;

					Guid editorSubGuid = Guid.Empty;
					IMetaObjectStub subObjectToModify = null;

					// The manager itself can hold the clashing node ID; a sub-object with the same
					// name found below replaces this match.
					if (_managerDevice.MetaObject.Name == stDeviceNameInModel)
					{
						editorSubGuid = _managerDevice.MetaObject.ObjectGuid;
					}
					//find the editor for the device object of interest
					foreach (Guid objectGuid in _managerDevice.MetaObject.SubObjectGuids)
					{
						subObjectToModify = SystemInstances.ObjectMgr.GetMetaObjectStub(_managerDevice.MetaObject.ProjectHandle, objectGuid);
						if (subObjectToModify != null && subObjectToModify.Name == stDeviceNameInModel)
						{
							editorSubGuid = subObjectToModify.ObjectGuid;
							break;
						}
					}

					foreach (IEditor ed in editors)
					{
						//we have an editor for the child object
						if (ed.ObjectGuid == editorSubGuid)
						{
							editor = ed as IDeviceEditorFrame;
							if (editor == null)
								break;

							editorWasOpen = true;
							break;
						}
					}

					// Without an open editor the device is checked out and committed here, or
					// released in the catch.
					if (editorWasOpen == false)
					{
						// editor is not open
						// try to change parameter

						if (subObjectToModify != null)
						{
							IMetaObject toModify = null;

							try
							{
								toModify = SystemInstances.ObjectMgr.GetObjectToModify(_managerDevice.MetaObject.ProjectHandle, editorSubGuid);
								if (toModify != null && toModify.Object is IDeviceObject)
								{
									//modify the CAN ENSA object
									IDeviceObject deviceToModify = toModify.Object as IDeviceObject;
									// SDO channel rows go through SaveNodeIDParameter; heartbeat
									// rows change the producer node ID only when its parameters
									// can be read.
									if (node is DoubleSDOChannelID)
									{
										SaveNodeIDParameter(deviceToModify, usNodeId, (node as DoubleSDOChannelID).SDOChannel);
									}
									else if (node is DoubleHeartbeatID)
									{
										HeartbeatProducingParameter data;
										CANConfigurationManager config = new CANConfigurationManager();

										if (config.ReadHeartbeatProducingParameter(deviceToModify, out data))
										{
											config.SetHeartbeatProducerNodeID(deviceToModify, usNodeId);
										}
									}
									//save the modified device
									SystemInstances.ObjectMgr.SetObject(toModify, true, null);
								}
							}
							catch
							{
								// Releases the checked-out object without committing.
								if (toModify != null && toModify.IsToModify == true)
									SystemInstances.ObjectMgr.SetObject(toModify, false, null);
							}
						}
					}
					else
					{
						// editor is open
						// change parameter
						IDeviceObject deviceToModify = editor.GetDeviceObject(true);
						// Same two cases as above, applied to the editor's device object.
						if (node is DoubleSDOChannelID)
						{
							SaveNodeIDParameter(deviceToModify, usNodeId, (node as DoubleSDOChannelID).SDOChannel);
						}
						else if (node is DoubleHeartbeatID)
						{
							HeartbeatProducingParameter data;
							CANConfigurationManager config = new CANConfigurationManager();

							if (config.ReadHeartbeatProducingParameter(deviceToModify, out data))
							{
								config.SetHeartbeatProducerNodeID(deviceToModify, usNodeId);
							}
						}

						//save the modified device
						editor.Editor.Save(true);
						// Reload lets the editor show the saved values.
						editor.Editor.Reload();

						// FillAllList must check the saved manager, so the field is refreshed from
						// the editor.
						if (deviceToModify.DeviceIdentification.Type == CANConstants.CANOPEN_MANAGER)
							_managerDevice = editor.GetDeviceObject(false);
					}
				}
				finally
				{
					undoMgr.EndCompoundAction();
				}
				// The list is rebuilt after the undo action ends, whether or not the save
				// succeeded.
				FillAllList();
			}
		}

		/// <summary>
		/// Any accepted edit in the COB-ID table saves that row's PDO, with the values set by the
		/// model, to the device named in column 0.
		/// </summary>
		private void _parametersTreeWrongCobId_AfterEditAccepted(object sender, TreeTableViewEditEventArgs e)
		{
			try
			{
               string strDeviceName = e.Node.CellValues[0] as String;
               WrongCobIdNode node = _parametersTreeWrongCobId.GetModelNode(e.Node) as WrongCobIdNode;
               if (node != null)
               {
                  List<PDO> pdo = new List<PDO>();
                  pdo.Add(node.NodeData);
                  SavePDOParameter(strDeviceName, pdo);
               }
			}
			catch
			{
			}
			FillAllList();
		}

		/// <summary>
		/// Applies every suggested COB-ID in one undo action and saves each device once for each
		/// run of adjacent rows.
		/// </summary>
		private void _btAllSuggested_Click(object sender, EventArgs e)
		{
			try
			{
				// FillAllList sees this cursor and leaves resetting it to the finally block below.
				Cursor.Current = Cursors.WaitCursor;
				List<PDO> pdolist = new List<PDO>();
				string lastDeviceName = string.Empty;
				string deviceName = string.Empty;
				IConverterToIEC converterToIec = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
				IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(_managerDevice.MetaObject.ProjectHandle);
				try
				{
					undoMgr.BeginCompoundAction(this.Name);
					foreach (TreeTableViewNode node in _parametersTreeWrongCobId.Nodes)
					{
						WrongCobIdNode treenode = _parametersTreeWrongCobId.GetModelNode(node) as WrongCobIdNode;
						if (treenode != null)
						{
							deviceName = node.CellValues[0] as string;
							// Both the actual COB-ID and its generic IEC text are set to the
							// suggestion.
							treenode.NodeData.pdodata.uiCobID = treenode.NodeData.uiSuggestedCobID;
							treenode.NodeData.stGenericCobID = converterToIec.GetInteger(treenode.NodeData.uiSuggestedCobID, TypeClass.UDInt);

							// pdolist device have to be saved, list have to be cleared

							if (lastDeviceName != deviceName && pdolist.Count > 0)
							{
								SavePDOParameter(lastDeviceName, pdolist);
								pdolist.Clear();
							}
							pdolist.Add(treenode.NodeData);
							lastDeviceName = deviceName;
						}
					}
					// Saves the final run; deviceName equals lastDeviceName at this point.
					if (pdolist.Count > 0) SavePDOParameter(deviceName, pdolist);
				}
				finally
				{
					undoMgr.EndCompoundAction();
				}
				// Refill before the cursor is reset; rows still in conflict remain.
				FillAllList();
			}
			finally
			{
				// Reset unconditionally, because this handler set the wait cursor.
				Cursor.Current = Cursors.Default;
			}
		}
		#endregion

		#region WINDOWS FORM DESIGNER

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed</param>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is disposed here; the controls are disposed by
			// base.Dispose.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: resources supply the texts and positions, and the Click,
		/// AfterEditAccepted and Shown handlers are wired here. Both tree models stay null until
		/// the form is shown.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(COBIDConflictsForm));
			this._btClose = new System.Windows.Forms.Button();
			this._parametersTreeDoubleNodeId = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._grpDoubleNodeId = new System.Windows.Forms.GroupBox();
			this._grpWrongCobId = new System.Windows.Forms.GroupBox();
			this._btAllSuggested = new System.Windows.Forms.Button();
			this._parametersTreeWrongCobId = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.label1 = new System.Windows.Forms.Label();
			this._grpDoubleNodeId.SuspendLayout();
			this._grpWrongCobId.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// _btClose
			// 
			resources.ApplyResources(this._btClose, "_btClose");
			this._btClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btClose.Name = "_btClose";
			this._btClose.UseVisualStyleBackColor = true;
			this._btClose.Click += new System.EventHandler(this._btClose_Click);
			// 
			// _parametersTreeDoubleNodeId
			// 
			resources.ApplyResources(this._parametersTreeDoubleNodeId, "_parametersTreeDoubleNodeId");
			this._parametersTreeDoubleNodeId.BackColor = System.Drawing.SystemColors.Window;
			this._parametersTreeDoubleNodeId.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._parametersTreeDoubleNodeId.DoNotShrinkColumnsAutomatically = false;
			this._parametersTreeDoubleNodeId.ForceFocusOnClick = false;
			this._parametersTreeDoubleNodeId.GridLines = true;
			this._parametersTreeDoubleNodeId.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._parametersTreeDoubleNodeId.HideSelection = false;
			this._parametersTreeDoubleNodeId.ImmediateEdit = true;
			this._parametersTreeDoubleNodeId.Indent = 20;
			this._parametersTreeDoubleNodeId.KeepColumnWidthsAdjusted = false;
			this._parametersTreeDoubleNodeId.Model = null;
			this._parametersTreeDoubleNodeId.MultiSelect = false;
			this._parametersTreeDoubleNodeId.Name = "_parametersTreeDoubleNodeId";
			this._parametersTreeDoubleNodeId.OpenEditOnDblClk = true;
			this._parametersTreeDoubleNodeId.ReadOnly = false;
			this._parametersTreeDoubleNodeId.Scrollable = true;
			this._parametersTreeDoubleNodeId.ShowLines = true;
			this._parametersTreeDoubleNodeId.ShowPlusMinus = true;
			this._parametersTreeDoubleNodeId.ShowRootLines = true;
			this._parametersTreeDoubleNodeId.AfterEditAccepted += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this._parametersTreeDoubleNodeId_AfterEditAccepted);
			// 
			// _grpDoubleNodeId
			// 
			this._grpDoubleNodeId.Controls.Add(this._parametersTreeDoubleNodeId);
			resources.ApplyResources(this._grpDoubleNodeId, "_grpDoubleNodeId");
			this._grpDoubleNodeId.Name = "_grpDoubleNodeId";
			this._grpDoubleNodeId.TabStop = false;
			// 
			// _grpWrongCobId
			// 
			this._grpWrongCobId.Controls.Add(this._btAllSuggested);
			this._grpWrongCobId.Controls.Add(this._parametersTreeWrongCobId);
			resources.ApplyResources(this._grpWrongCobId, "_grpWrongCobId");
			this._grpWrongCobId.Name = "_grpWrongCobId";
			this._grpWrongCobId.TabStop = false;
			// 
			// _btAllSuggested
			// 
			resources.ApplyResources(this._btAllSuggested, "_btAllSuggested");
			this._btAllSuggested.Name = "_btAllSuggested";
			this._btAllSuggested.UseVisualStyleBackColor = true;
			this._btAllSuggested.Click += new System.EventHandler(this._btAllSuggested_Click);
			// 
			// _parametersTreeWrongCobId
			// 
			resources.ApplyResources(this._parametersTreeWrongCobId, "_parametersTreeWrongCobId");
			this._parametersTreeWrongCobId.BackColor = System.Drawing.SystemColors.Window;
			this._parametersTreeWrongCobId.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._parametersTreeWrongCobId.DoNotShrinkColumnsAutomatically = false;
			this._parametersTreeWrongCobId.ForceFocusOnClick = false;
			this._parametersTreeWrongCobId.GridLines = true;
			this._parametersTreeWrongCobId.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._parametersTreeWrongCobId.HideSelection = false;
			this._parametersTreeWrongCobId.ImmediateEdit = true;
			this._parametersTreeWrongCobId.Indent = 20;
			this._parametersTreeWrongCobId.KeepColumnWidthsAdjusted = false;
			this._parametersTreeWrongCobId.Model = null;
			this._parametersTreeWrongCobId.MultiSelect = false;
			this._parametersTreeWrongCobId.Name = "_parametersTreeWrongCobId";
			this._parametersTreeWrongCobId.OpenEditOnDblClk = true;
			this._parametersTreeWrongCobId.ReadOnly = false;
			this._parametersTreeWrongCobId.Scrollable = true;
			this._parametersTreeWrongCobId.ShowLines = true;
			this._parametersTreeWrongCobId.ShowPlusMinus = true;
			this._parametersTreeWrongCobId.ShowRootLines = true;
			this._parametersTreeWrongCobId.AfterEditAccepted += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this._parametersTreeWrongCobId_AfterEditAccepted);
			// 
			// splitContainer1
			// 
			resources.ApplyResources(this.splitContainer1, "splitContainer1");
			this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this._grpDoubleNodeId);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this._grpWrongCobId);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// COBIDConflictsForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this._btClose);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "COBIDConflictsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Shown += new System.EventHandler(this.CheckAndFixForm_Shown);
			this._grpDoubleNodeId.ResumeLayout(false);
			this._grpWrongCobId.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
