using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Text;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.VisualElem.Trace;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.VisualElem.Trace.TableModel;
using PELTELOR.ElreVia.VisualElem.Trace.Appearance;
using PELTELOR.ElreVia.VisualElem.Trace.Record;
using PELTELOR.ElreVia.VisualElem.Trace.Variable;
using PELTELOR.ElreVia.VisualElem.Trace.Objects;
using Controls = PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisualElem.Trace
{
	/// <summary>
	/// Holder and executor of the business logic of a trace configuration dialog
	/// </summary>
	internal sealed class TraceConfigDialogController : ITraceConfigDialogViewListener 
	{
		
		/// <summary>
		/// Component IDs for the binary archive writer and reader used for clipboard data.
		/// </summary>
		private static readonly Guid GUID_BINARY_ARCHIVE_WRITER = new Guid(0x09f6e846, 0x4a4c, 0x42b7, 0xa1, 0x8a, 0xfc, 0x6b, 0x59, 0x10, 0x81, 0xd8);
		private static readonly Guid GUID_BINARY_ARCHIVE_READER = new Guid(0xfc219efa, 0xad09, 0x425e, 0x9f, 0x61, 0xdd, 0x7d, 0x29, 0x12, 0x45, 0xd0);


		#region Attributes
		private ITraceConfigDialogModelListener _traceConfigDialogModelListener;
		private int _iProjectHandle;
		private Guid _gdApplication;
		private Guid _gdVisualization;
		private ITraceMgrPacket _traceMgrPacketOriginal;
		private ITraceMgrPacket _traceMgrPacketWorkingCopy;
		private RecordSetTreeTableModel _recordSetTreeTableModel;
		private RecordSettingsControlController _recordSettingsControlController;
		private VariableSettingsControlController _variableSettingsControlController;
		private ICollection<IVisualizationStyleEntry> _styleColors = null;
		private IVisualizationStyle _visualizationStyle = null;
		private ITraceNode _currSelection;
		/// <summary>
		/// Kept for CheckEnablePopupMenuEntries, which gets no count of its own.
		/// </summary>
		private int _iSelectedNodesCount = 0;
		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="traceConfigDialogModelListener">The trace confg. dialog models listener</param>
		/// <param name="iProjectHandle">Project handle</param>
		/// <param name="gdApplication">Application GUID</param>
		/// <param name="gdVisualization">Visualization GUID</param>
		/// <param name="traceMgrPacketOriginal">The originating trace data packet</param>
		internal TraceConfigDialogController(ITraceConfigDialogModelListener traceConfigDialogModelListener, int iProjectHandle, Guid gdApplication, Guid gdVisualization, ITraceMgrPacket traceMgrPacketOriginal)
		{
			_traceConfigDialogModelListener = traceConfigDialogModelListener; 
			_iProjectHandle = iProjectHandle;
			_gdApplication = gdApplication;
			_gdVisualization = gdVisualization;
			_traceMgrPacketOriginal = traceMgrPacketOriginal;

			// Edits go to this working copy only. The original packet changes only when
			// SaveChanges runs, so closing the dialog without saving leaves it untouched.
			_traceMgrPacketWorkingCopy = TraceMgrPacket.CreateInstance();
			CopyTo(_traceMgrPacketOriginal, _traceMgrPacketWorkingCopy);

			string sError = null;
			_styleColors = Utils.GetStyleColors(iProjectHandle, gdVisualization, out sError);
			_visualizationStyle = Utils.GetVisualizationStyle(iProjectHandle, gdVisualization, out sError);
		}
		/// <summary>
		/// Initializes the dialog after creation
		/// </summary>
		/// <param name="recordSettingsControlViewListener">Expected instance of type RecordSettingsControlController</param>
		/// <param name="variableSettingsControlViewListener">Expected instance of type VariableSettingsControlController</param>
		public void Initialize(IRecordSettingsControlViewListener recordSettingsControlViewListener, IVariableSettingsControlViewListener variableSettingsControlViewListener)
		{
			// Both listeners must be these concrete controller types. The asserts fire only in
			// debug builds.
			_recordSettingsControlController = recordSettingsControlViewListener as RecordSettingsControlController;
			Debug.Assert(null != _recordSettingsControlController, "TraceConfigDialogController: Initialize needs RecordSettingsControlController instance");
			_variableSettingsControlController = variableSettingsControlViewListener as VariableSettingsControlController;
			Debug.Assert(null != _variableSettingsControlController, "TraceConfigDialogController: Initialize needs VariableSettingsControlController instance");

			// The record settings control must work on the same working copy the tree is built
			// from.
			_recordSettingsControlController.Initialize(_traceMgrPacketWorkingCopy);
			// Copying a configuration replaces the working copy's contents, so the tree is rebuilt
			// from scratch.
			_recordSettingsControlController.ConfigurationCopied += OnTraceConfigCopied;
			CreateTableModel();

			IObjectManagerUtilities3 objectManagerUtilities = ComponentManager.Singleton.CreateInstance(Utils.GUID_OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities3;
			IMetaObjectStub pMoStub = null;
			try
			{
				// An application GUID that no longer resolves disables the dialog, and the trace
				// component check is skipped.
				pMoStub = objectManagerUtilities.FindOwningObject(_iProjectHandle, _gdApplication, typeof(IDeviceObject));
			}
			catch (InvalidObjectGuidException)
			{
				_traceConfigDialogModelListener.ShowErrorMessage(Strings.InvalidApplicationConfigured_Error);
				_traceConfigDialogModelListener.SetDialogUsable(false);
				return;
			}

			bool bTraceComponentAvailable = false;
			if (null != pMoStub)
			{
				IMetaObject pMoDevice = SystemInstances.ObjectMgr.GetObjectToRead(_iProjectHandle, pMoStub.ObjectGuid);
				IDeviceObject deviceObject = pMoDevice.Object as IDeviceObject;
				ITargetSettingsList targetSettingsList = SystemInstances.TargetSettingsMgr.Settings;
				ITargetSettings targetSettings = targetSettingsList.GetTargetSettingsById(deviceObject.DeviceIdentification);
				// The device's target settings must have "trace\\tracemanager" set to true. A
				// missing entry or missing target settings count as no trace support.
				bTraceComponentAvailable = null != targetSettings && targetSettings.GetBoolValue("trace\\tracemanager", false);
			}
			// A null owning-object stub also ends up here, since the flag stays false.
			if (!bTraceComponentAvailable)
			{
				_traceConfigDialogModelListener.ShowErrorMessage(Strings.DeviceNoTraceComponent);
			}
			_traceConfigDialogModelListener.SetDialogUsable(bTraceComponentAvailable);
		}
		/// <summary>
		/// Copies current working copy back to originating trace data packet
		/// </summary>
		public void SaveChanges()
		{
			// Variables are rebuilt by CopyTo, so the original shares no variable objects with the
			// working copy after saving.
			CopyTo(_traceMgrPacketWorkingCopy, _traceMgrPacketOriginal);
		}
		/// <summary>
		/// Receives the model change event when the selection of the currently selected node(s) changes
		/// </summary>
		/// <param name="selectedNode">The currently selected node</param>
		/// <param name="iSelectedNodesCount">The number of currently selected nodes</param>
		public void TraceNodeSelected(ITraceNode selectedNode, int iSelectedNodesCount)
		{
			//Update the variable settings control according to the currently selected node...
			_currSelection = selectedNode;
			_iSelectedNodesCount = iSelectedNodesCount;
			_traceConfigDialogModelListener.TraceNodeSelected(selectedNode);
			bool bAddEnabled = false, bDeleteEnabled = false;
			// Add and Delete are enabled only for exactly one selected node. Records can never be
			// deleted.
			if (1 == iSelectedNodesCount && null != selectedNode)
			{
				if (selectedNode.IsRecord())
				{
					bAddEnabled = true;
				}
				else
				{
					bAddEnabled = true;
					bDeleteEnabled = true;
					VariableNode variableNode = selectedNode as VariableNode;
					// Only a variable re-initializes the settings control. Selecting a record
					// leaves its previous content in place.
					_variableSettingsControlController.Initialize(variableNode);
				}
			}
			_traceConfigDialogModelListener.SetEnabled(EditorPosition.AddVariable, bAddEnabled);
			_traceConfigDialogModelListener.SetEnabled(EditorPosition.DeleteVariable, bDeleteEnabled);
		}
		/// <summary>
		/// Adding a variable node
		/// </summary>
		/// <param name="copiedVariableNode">The copied variable node from clipboard or null if this method is called from button add variable</param>
		public void AddVariable(VariableNode copiedVariableNode)
		{
			if (null != _currSelection)
			{
				// With a record selected the index stays -1. With a variable selected it is that
				// variable's position in its parent.
				int index = -1;
				RecordNode parentRecordNode = null;
				if (_currSelection.IsRecord())
				{
					parentRecordNode = _currSelection as RecordNode;
				}
				else
				{
					index = _currSelection.Parent.GetIndex(_currSelection);
					parentRecordNode = _currSelection.Parent as RecordNode;
				}
				VariableNode node = null;
				ITraceMgrVariable variable = null;
				if (null == copiedVariableNode)
				{
					variable = new TraceMgrVariable();
					// A new variable gets the first palette colour its siblings do not use, plus a
					// named style colour derived from it. Pasted variables skip this step.
					variable.GraphColor = GetUniqueColor(parentRecordNode).ToArgb();
					((TraceMgrVariable)variable).GraphStyleColor = _variableSettingsControlController.DeriveNamedStyleColor(null, variable.GraphColor);
					node = new VariableNode(variable, parentRecordNode, _recordSetTreeTableModel, _styleColors, _visualizationStyle);
				}
				else
				{
					// A duplicate is inserted rather than the clipboard node, so the same content
					// can be pasted more than once.
					node = copiedVariableNode.Duplicate(true) as VariableNode;
					node.Parent = parentRecordNode;
					variable = node.Variable;
				}
				_traceMgrPacketWorkingCopy.AddVariable(variable);
				_variableSettingsControlController.Initialize(node);

				_recordSetTreeTableModel.AddVariableNode(parentRecordNode, node, index);
				// Reselecting the new node refreshes the settings control and the Add/Delete
				// enable state.
				_traceConfigDialogModelListener.SetTableModel(_recordSetTreeTableModel, node);
				TraceNodeSelected(node, 1);
			}
		}
		/// <summary>
		/// Deleting the currently selected variable
		/// </summary>
		public void DeleteVariable()
		{
			if (null != _currSelection && !_currSelection.IsRecord())
			{
				ITraceNode node = null;
				RecordNode parent = _currSelection.Parent as RecordNode;
				if (null != parent)
				{
					// The neighbour is picked before removal, while indices still hold. With 3
					// children, deleting index 0 or 1 selects the next one and deleting index 2
					// selects index 1. Deleting an only child selects the record.
					int oldpos = parent.GetIndex(_currSelection);
					int count = parent.ChildCount;
					if (oldpos < count - 1)
					{
						//take next node behind this one
						node = parent.GetChild(oldpos + 1) as ITraceNode;
					}
					else if (0 < oldpos)
					{
						//or if removing last node take previous node
						node = parent.GetChild(oldpos - 1) as ITraceNode;
					}
					else // only one entry left - take it
					{
						node = parent;
					}
				}
				VariableNode variableNode = _currSelection as VariableNode;
				// The variable leaves both the packet and the tree model, keeping them in step as
				// AddVariable does.
				_traceMgrPacketWorkingCopy.RemoveVariable(variableNode.Variable);
				_recordSetTreeTableModel.RemoveNode(_currSelection);
				_traceConfigDialogModelListener.SetTableModel(_recordSetTreeTableModel, node);
			}
		}
		/// <summary>
		/// Enables the entries of the popup menu depending of current state
		/// </summary>
		public void EnablePopupMenuEntries()
		{
			bool bAddVariableEnabled = false;
			bool bCutEnabled = false;
			bool bCopyEnabled = false;
			bool bPasteEnabled = false;
			bool bDeleteVariableEnabled = false;

			CheckEnablePopupMenuEntries(out bAddVariableEnabled, out bCutEnabled, out bCopyEnabled, out bPasteEnabled, out bDeleteVariableEnabled);

			_traceConfigDialogModelListener.SetEnabled(EditorPosition.AddVariable, bAddVariableEnabled);
			_traceConfigDialogModelListener.SetEnabled(EditorPosition.CutVariable, bCutEnabled);
			_traceConfigDialogModelListener.SetEnabled(EditorPosition.CopyVariable, bCopyEnabled);
			_traceConfigDialogModelListener.SetEnabled(EditorPosition.PasteVariable, bPasteEnabled);
			_traceConfigDialogModelListener.SetEnabled(EditorPosition.DeleteVariable, bDeleteVariableEnabled);
		}
		/// <summary>
		/// Cutting a variable node
		/// </summary>
		public void CutVariable()
		{
			if (null == _currSelection || _currSelection.IsRecord())
				return;

			VariableNode variableNode = _currSelection as VariableNode;
			// Cut is a copy followed by a delete. The clipboard holds a duplicate, not the removed
			// node.
			CopyToClipboard(new TraceClipboardData(variableNode.Duplicate(false)));
			DeleteVariable();
		}
		/// <summary>
		/// Copying a variable node
		/// </summary>
		public void CopyVariable()
		{
			if (null == _currSelection || _currSelection.IsRecord())
				return;

			VariableNode variableNode = _currSelection as VariableNode;
			CopyToClipboard(new TraceClipboardData(variableNode.Duplicate(false)));
		}
		/// <summary>
		/// Pasting a variable node
		/// </summary>
		public void PasteVariable()
		{
			VariableNode variableNode = GetFromClipboard();
			if (null != variableNode && !variableNode.IsRecord())
			{
				AddVariable(variableNode);
			}
		}
		/// <summary>
		/// Evaluating hot keys inside of tree table view
		/// </summary>
		/// <param name="keyCode">The pressed key</param>
		/// <param name="bControlPressed">Whether the control key is held down</param>
		public void TreeTableViewKeyDown(Keys keyCode, bool bControlPressed)
		{
			bool bAddVariableEnabled = false;
			bool bCutEnabled = false;
			bool bCopyEnabled = false;
			bool bPasteEnabled = false;
			bool bDeleteVariableEnabled = false;

			// Hot keys use the same rules as the popup menu, so a key never does what the menu
			// would refuse.
			CheckEnablePopupMenuEntries(out bAddVariableEnabled, out bCutEnabled, out bCopyEnabled, out bPasteEnabled, out bDeleteVariableEnabled);

			switch (keyCode)
			{
				case Keys.X:
					if (bControlPressed && bCutEnabled) // STRG .+ X
					{
						CutVariable();
					}
					break;
				case Keys.C:
					if (bControlPressed && bCopyEnabled) // STRG .+ C
					{
						CopyVariable();
					}
					break;
				case Keys.V:
					if (bControlPressed && bPasteEnabled) // STRG .+ V
					{
						PasteVariable();
					}
					break;
				case Keys.Delete:
					// Delete works without Control, unlike cut, copy and paste.
					if (bDeleteVariableEnabled)
					{
						DeleteVariable();
					}
					break;
			}
		}
		/// <summary>
		/// Provide the specific URL for the online help
		/// </summary>
		/// <returns>The help topic for the current selection or null</returns>
		public string GetOnlineHelpUrl()
		{
			string strHelpUrl = null;
			if (_currSelection is VariableNode)
			{
				strHelpUrl = "core_Visualization.chm::/visu_trace_configuration_variable_settings.htm";
			}
			else if(_currSelection is RecordNode)
			{
				strHelpUrl = "core_Visualization.chm::/visu_trace_configuration_record_settings.htm";
			}
			return strHelpUrl;
		}

		/// <summary>
		/// Check which popup menu entries must be enabled and 
		/// get enabled state
		/// </summary>
		private void CheckEnablePopupMenuEntries(out bool bAddVariableEnabled, out bool bCutEnabled, out bool bCopyEnabled, out bool bPasteEnabled, out bool bDeleteVariableEnabled)
		{
			bAddVariableEnabled = false;
			bCutEnabled = false;
			bCopyEnabled = false;
			bPasteEnabled = false;
			bDeleteVariableEnabled = false;

			ITraceNode node = _currSelection;
			if (null == node)
			{
				bAddVariableEnabled = false;
				bCutEnabled = false;
				bCopyEnabled = false;
				bPasteEnabled = false;
				bDeleteVariableEnabled = false;
				return;
			}

			// Selecting several nodes disables every entry, including Add and Paste.
			if (1 == _iSelectedNodesCount)
			{
				bAddVariableEnabled = true;
				if (!node.IsRecord())
				{
					bCutEnabled = true;
					bCopyEnabled = true;
					bDeleteVariableEnabled = true;
				}
				else
				{
					bCutEnabled = false;
					bCopyEnabled = false;
					bDeleteVariableEnabled = false;
				}
				// The clipboard is read each time the check runs, so Paste reflects content copied
				// elsewhere meanwhile.
				VariableNode copyNode = GetFromClipboard();
				bPasteEnabled = (null != copyNode && !copyNode.IsRecord());
			}
		}
		/// <summary>
		/// Create a table model for the tree table view initialized with data of trace packet working copy
		/// </summary>
		private void CreateTableModel()
		{
			// This replaces any earlier model, and selection resets to the record node.
			this._recordSetTreeTableModel = new RecordSetTreeTableModel(_traceMgrPacketWorkingCopy);

			RecordNode recordNode = _recordSetTreeTableModel.RecordNode;
			ITraceMgrVariable[] traceVariables = _traceMgrPacketWorkingCopy.Variables;
			for (int index = 0; index < traceVariables.Length; index++)
			{
				recordNode.AddChild(new VariableNode(traceVariables[index], recordNode, _recordSetTreeTableModel,
					_styleColors, _visualizationStyle));
			}
			
			this._traceConfigDialogModelListener.SetTableModel(_recordSetTreeTableModel, recordNode);
			TraceNodeSelected(recordNode, 1);
		}
		/// <summary>
		/// The Event from RecordSettingsControl when traceconfig was copied
		/// </summary>
		private void OnTraceConfigCopied(object sender, EventArgs args)
		{
			CreateTableModel();
		}

		#region Helper methods
		/// <summary>
		/// Copies data from source to target (of type ITraceMgrPacket)
		/// </summary>
		internal static void CopyTo(ITraceMgrPacket source, ITraceMgrPacket target)
		{
			AppearanceSettingsDialogController.CopyTo(source.Appearance, target.Appearance);
			target.BufferEntries = source.BufferEntries;
			target.BufferPerVariable = source.BufferPerVariable;
			target.Comment = source.Comment;
			target.Condition = source.Condition;
			target.EveryNCycles = source.EveryNCycles;
			target.PacketFlags = source.PacketFlags;
			target.PacketName = source.PacketName;
			target.PostTriggerSamples = source.PostTriggerSamples;
			target.TaskName = source.TaskName;
			target.TriggerEdge = source.TriggerEdge;
			target.TriggerLevel = source.TriggerLevel;
			target.TriggerVariable = source.TriggerVariable;

			//Variables completely copied
			ITraceMgrVariable[] originalVars = source.Variables;
			int iCount = originalVars.Length;
			ITraceMgrVariable[] targetVars = new ITraceMgrVariable[iCount];
			for (int index = 0; index < iCount; index++)
			{
				targetVars[index] = new TraceMgrVariable();
				VariableSettingsControlController.CopyTo(originalVars[index], targetVars[index]);
			}
			target.Variables = targetVars;

            // AdditionalRuntimeBufferForNMilliseconds is copied only when both packets implement
            // ITraceMgrPacket2. Otherwise the target keeps its own value.
            ITraceMgrPacket2 tmpV2source = source as ITraceMgrPacket2;
            ITraceMgrPacket2 tmpV2target = target as ITraceMgrPacket2;
            if (null != tmpV2source && null != tmpV2target)
            {
                tmpV2target.AdditionalRuntimeBufferForNMilliseconds = tmpV2source.AdditionalRuntimeBufferForNMilliseconds;
            }
		}
		/// <summary>
		/// When variable nodes are inserted new they get a unique color, 
		/// so that they are distinguishable
		/// </summary>
		/// <param name="recordNode">The record tree node</param>
		/// <returns>A unique color, different from all already used color</returns>
		internal static Color GetUniqueColor(RecordNode recordNode)
		{
			// Blue is returned when all 21 palette colours are already taken. Matching is by ARGB
			// value, so a sibling with a custom colour of equal value also blocks that entry.
			// Example: children using Blue and Gray give Green.
			Color uniqueColor = Color.Blue;
			foreach (Color color in s_colorTable)
			{
				bool bFound = false;
				for (int index = 0; recordNode.ChildCount > index; index++)
				{
					// Every child of the record is treated as a VariableNode.
					VariableNode node = recordNode.GetChild(index) as VariableNode;
					int colorValue = node.Variable.GraphColor;
					if (colorValue == color.ToArgb())
					{
						bFound = true;
						break;
					}
				}
				if (!bFound)
				{
					uniqueColor = color;
					break;
				}
			}
			return uniqueColor;
		}
		#endregion
		//Candidate named colors for new variables, in order of preference
		private static Color[] s_colorTable = new Color[]
			{
				Color.Blue,
				Color.Green,
				Color.Brown,
				Color.Gray,
				Color.SkyBlue,
				Color.Tomato,
				Color.Yellow,
				Color.LawnGreen,
				Color.Cyan,
				Color.Gold,
				Color.Violet,
				Color.Olive,
				Color.CadetBlue,
				Color.Fuchsia,
				Color.Orange,
				Color.Lime,
				Color.DarkKhaki,
				Color.DeepSkyBlue,
				Color.MediumSpringGreen,
				Color.HotPink,
				Color.LightCoral
			};

		/// <summary>
		/// Copies data to clipboard as format traceVariable
		/// </summary>
		/// <param name="clipboardData">The data to put on the clipboard</param>
		private void CopyToClipboard(TraceClipboardData clipboardData)
		{
			// If the writer component cannot be created, nothing is copied and no error is shown.
			IArchiveWriter archiveWriter = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(GUID_BINARY_ARCHIVE_WRITER); 
			if (null != archiveWriter)
			{
				MemoryStream stream = new MemoryStream();
				archiveWriter.Initialize(stream, Encoding.Unicode);
				archiveWriter.Save(clipboardData);
				stream.Close();
				// GetBuffer still works after Close. It returns the whole internal array, which
				// can be longer than the data written.
				byte[] buffer = stream.GetBuffer();
				DataObject newdata = new DataObject(clipboardData.Format, buffer);
				// With copy set to true the clipboard keeps the data after this application exits.
				Clipboard.SetDataObject(newdata, true);
			}
		}
		/// <summary>
		/// Gets from clipboard a TraceVariable datatype as VariableNode
		/// </summary>
		/// <returns>The variable node from the clipboard or null</returns>
		private VariableNode GetFromClipboard()
		{
			VariableNode copyNode = null;
			ITraceNode copyTraceNode = null;
			TraceClipboardData clipboardData = null;
			IDataObject dataObject = Clipboard.GetDataObject();
			byte[] buffer = null;
			if (null != dataObject)
			{
				// Paste only finds data stored under the name "TraceVariable". CopyToClipboard
				// stores under clipboardData.Format, so the two must agree.
				buffer = dataObject.GetData("TraceVariable") as byte[];
			}
			if (null != buffer)
			{
				MemoryStream stream = new MemoryStream(buffer);
				IArchiveReader archiveReader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(GUID_BINARY_ARCHIVE_READER); 
				if (null != archiveReader)
				{
					archiveReader.Initialize(stream);
					clipboardData = archiveReader.Load() as TraceClipboardData;
				}
			}
			if (null != clipboardData)
			{
				copyTraceNode = clipboardData.TraceNode;
			}
			if (null != copyTraceNode)
			{
				copyNode = copyTraceNode as VariableNode;
				if (null != copyNode)
				{
					// The node is bound to this dialog's model, style colours and current
					// selection, whatever dialog put it on the clipboard.
					copyNode.OwningModel = _recordSetTreeTableModel;
					copyNode.StyleColors = _styleColors;
					copyNode.VisualizationStyle = _visualizationStyle;
					if (null != _currSelection)
					{
						if (_currSelection.IsRecord())
						{
							copyNode.Parent = _currSelection;
						}
						else
						{
							copyNode.Parent = _currSelection.Parent;
						}
					}
				}
			}
			return copyNode;
		}
	}
}
