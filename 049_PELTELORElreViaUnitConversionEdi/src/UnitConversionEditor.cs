using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.UnitConversionEditor.ConditionSettingControls;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
	/// <summary>
	/// The main control for the conversion editor.
	/// </summary>
	public class UnitConversionEditor : System.Windows.Forms.UserControl, IEditorView, IConversionTypeControlHost
	{
		/// <summary>
		/// The metaobject
		/// </summary>
		private IMetaObject _metaObject = null;

		/// <summary>
		/// The handle of the current project.
		/// </summary>
		private int _nProjectHandle = -1;

		/// <summary>
		/// The guid of the edited unit conversion object
		/// </summary>
		private Guid _objectGuid = Guid.Empty;

		/// <summary>
		/// The model of the table.
		/// </summary>
		private ConversionTableModel _model = null;

		/// <summary>
		/// The component manager
		/// </summary>
		private IUndoManager _undoMgr = (IUndoManager)ComponentManager.Singleton.CreateInstance(new Guid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}"));

		/// <summary>
		/// true if the focus is in the maintable, false if focus is in the conversion details view.
		/// </summary>
		private bool _bFocusInMainTTV = false;

		/// <summary>
		/// Dictionary to store factories for different convertion types provided by another plugins.
		/// </summary>
		private Hashtable _htConversionTypeFactories = new Hashtable();

		/// <summary>
		/// Dictionary to store conversion types provided by another plugins.
		/// </summary>
		private Hashtable _htConversionTypes = new Hashtable();

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="UnitConversionEditor"/> class.
		/// <remarks>
		/// Initializes the table for conversions with this custom component.
		/// </remarks>
		/// </summary>
		public UnitConversionEditor()
		{
			// The model is created in DoReloadTable, so the table stays empty until Reload.
			InitializeComponent();
			
		}

		/// <summary>
		/// Gets the handle of the current project.
		/// </summary>
		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		/// <summary>
		/// Gets the guid of the edited unit conversion object.
		/// </summary>
		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		/// <summary>
		/// Reload function.
		/// </summary>
		public void Reload()
		{
			// Fetches the meta object only when none is cached, then rebuilds the model and the
			// view.
			GetObjectToRead();
			DoReloadTable();
		}

		#endregion

		#region IEditorView Members
		/// <summary>
		/// Set the current project handle and guid for the object to edit.
		/// </summary>
		/// <param name="nProjectHandle">The project handle for the object to edit.</param>
		/// <param name="objectGuid">The object guid for the object to edit.</param>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			// Only stores the target; nothing is loaded until Reload.
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
		}

		/// <summary>
		/// Sets all changes done in the table permanently into the object of the current unit conversion object.
		/// </summary>
		/// <param name="bCommit"><b>true</b> if it should commit.</param>
		public void Save(bool bCommit)
		{
			// Only a meta object held for modification is written back. Clearing the cache
			// afterwards makes the next access fetch it again.
			if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
			{
				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this.Editor);
				_metaObject = null;
			}
		}
		
		/// <summary>
		/// Returns the metaobject in read-only mode.
		/// </summary>
		/// <returns></returns>
		public IMetaObject GetObjectToRead()
		{
			// The meta object is cached. Once it is fetched for modification, the same instance is
			// also returned here until Save clears it.
			if (_metaObject == null)
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
			return _metaObject;
		}

		/// <summary>
		/// Returns the metaobject in read-write mode.
		/// </summary>
		/// <returns></returns>
		public IMetaObject GetObjectToModify()
		{
			try
			{
				if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
					return _metaObject;

				// Any failure to get write access is swallowed and gives null, which callers treat
				// as "cannot modify".
				_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
				return _metaObject;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Return the editor.
		/// Is this in this stand-alone case this object.
		/// </summary>
		public IEditor Editor
		{
			get { return this; }
		}

		/// <summary>
		/// Mark a text line.
		/// </summary>
		/// <param name="nPosition">Positoin.</param>
		/// <param name="nLength">Length in chars.</param>
		/// <param name="tag">Mark.</param>
		public void Mark(long nPosition, int nLength, object tag)
		{
			//not needed for this editor.
		}

		/// <summary>
		/// Unmark all text.
		/// </summary>
		/// <param name="tag">Mark.</param>
		public void UnmarkAll(object tag)
		{
			//not needed for this editor.
		}

		/// <summary>
		/// Select a specified source text block.
		/// </summary>
		/// <param name="nPosition">Start position.</param>
		/// <param name="nLength">Length in chars.</param>
		/// <remarks>
		/// <code>
		///		nPosition < 0 means no selection.
		///		nLength == 0 means update pairing only.
		/// </code>
		/// </remarks>
		public void Select(long nPosition, int nLength)
		{
			IUnitConversionObject unitConversionObject = GetConversionObject(false);
			if (unitConversionObject == null)
				return;

			try
			{
				_ttvConversions.BeginUpdate();

				// This return sits inside the try, so the finally still ends the update started
				// above. Positions at or below zero and zero lengths leave the selection
				// unchanged.
				if(nPosition <= 0 || nLength == 0)
					return;

				long lPositionType;
				short nPositionErrorNumber;
				PositionHelper.SplitPosition(nPosition, out lPositionType, out nPositionErrorNumber);
				IUnitConversionSourcePosition sPos = (IUnitConversionSourcePosition)ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos);
				// sPos decodes from this value the conversion id and whether the position lies in
				// the type control or in the condition setting.
				sPos.Position = lPositionType;
				
				int iConversionID = sPos.ConversionId;
				if(iConversionID < 0)
					return;

				ConversionTableNode node = _model.GetNodeByConversionId(iConversionID);
				// If no row holds the conversion id, the empty node is focused instead.
				if(node == null)
					node = _model.GetEmptyNode();

				if(node != null)
				{
					TreeTableViewNode viewNode = _ttvConversions.GetViewNode(node);

					if(viewNode != null)
					{
						_ttvConversions.Focus();
						_ttvConversions.DeselectAll();
						viewNode.Selected = true;
						viewNode.Focus(0);
						// A position in the type part reaches the type control only when the
						// conversion's type implements IConversionTypeUsesErrorPosition and a type
						// control is shown.
						if(sPos.ConversionType)
						{
							if(node.Conversion.ConversionType is IConversionTypeUsesErrorPosition)
							{
								IConversionTypeUsesErrorPosition typeExt = node.Conversion.ConversionType as IConversionTypeUsesErrorPosition;
								Control cControl = GetCurrentTypeControlControl();

								if(cControl != null)
									typeExt.Select(cControl, sPos.InfoEntry);
							}
						}
						else if(sPos.ConditionSetting)
						{
							// InfoEntry is the sub-index of the condition field;
							// SelectConditionValue acts only on 1 and 2.
							SelectConditionValue(node.Conversion.ConversionCondition, (int)sPos.InfoEntry);
						}
					}
				}
			}
			finally
			{
				_ttvConversions.EndUpdate();
			}
		}

		/// <summary>
		/// Returns the selection range
		/// </summary>
		/// <param name="lPosition">Start position.</param>
		/// <param name="nLength">Length in characters.</param>
		/// <remarks>
		/// <code>
		///		lPosition == -1 means no selection available.
		///		nLength == 0 means no selection available.
		/// </code>
		/// </remarks>
		public void GetSelection(out long lPosition, out int nLength)
		{
			// A position is produced only when exactly one row is selected; no rows or several
			// rows give -1. The length is 0 on every path.
			if(_ttvConversions.SelectedNodes.Count == 1)
			{
				TreeTableViewNode[] selectedNodes = new TreeTableViewNode[_ttvConversions.SelectedNodes.Count];
				_ttvConversions.SelectedNodes.CopyTo(selectedNodes, 0);
				TreeTableViewNode firstSelectedNode = selectedNodes[0];

				ConversionTableNode selectedConversion = (ConversionTableNode)_ttvConversions.GetModelNode(firstSelectedNode);

				// only set position if no row selected in purpose to position on first conversion in main editor
				lPosition = -1;
				nLength = 0;
				if(selectedConversion != null)
				{
					IUnitConversionSourcePosition sPos = (IUnitConversionSourcePosition)ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos);
					sPos.ConversionId = selectedConversion.Conversion.ConversionId;
					int info = 0;
					nLength = 0;
					if(selectedConversion.Conversion.ConversionType is IConversionTypeUsesErrorPosition)
					{
						IConversionTypeUsesErrorPosition typeExt = selectedConversion.Conversion.ConversionType as IConversionTypeUsesErrorPosition;
						Control currControl = GetCurrentTypeControlControl();
						if(currControl != null)
							info = typeExt.GetSelection(currControl);
						
						// -1 from the type control means it holds no selection, and the condition
						// setting is asked instead.
						if(info != -1)
							sPos.ConversionType = true;
						else
							sPos.ConversionType = false;
					}
					if(!sPos.ConversionType)
					{
						info = GetSelectionConditionValue(selectedConversion.Conversion.ConversionCondition);
						if(info != -1)
							sPos.ConditionSetting = true;
					}

					// info is cut to a short when combined, so selection values must fit in 16
					// bits. If the condition also reports -1, that -1 is combined and the position
					// still carries the conversion id.
					lPosition = PositionHelper.CombinePosition(sPos.Position, (short)info);
				}
			}
			else
			{
				lPosition = -1;
				nLength = 0;
			}
		}

		/// <summary>
		/// Compare two positions in the document.
		/// </summary>
		/// <param name="nPosition1">Position to compare.</param>
		/// <param name="nPosition2">Position to compare.</param>
		/// <returns>
		/// -1 if nPosition1 is before nPosition2 in the document or nPosition1 is something invalid.
		///  0 if nPosition1 == nPosition2
		///  1 if nPosition1 is after nPosition2 in the document or nPosition2 is something invalid.
		/// </returns>
		public int ComparePositions(long nPosition1, long nPosition2)
		{
			//not needed for this editor.
			return 0;
		}

		/// <summary>
		/// Return the editor control.
		/// Is this case this object.
		/// </summary>
		public System.Windows.Forms.Control Control
		{
			get { return this; }
		}

		/// <summary>
		/// Return all panes of the editor.
		/// </summary>
		public System.Windows.Forms.Control[] Panes
		{
			get
			{
				// The editor has no separate panes.
				return null;
			}
		}

		#endregion

		#region IEditor Members
		/// <summary>
		/// Short description.
		/// </summary>
		public string Caption
		{
			get
			{
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle,_objectGuid);
				return	stub.Name;		
			}
		}

		/// <summary>
		/// Description.
		/// </summary>
		public string Description
		{
			get
			{
				return SystemInstances.ObjectMgr.GetFullName(_nProjectHandle,_objectGuid);
			}
		}

		/// <summary>
		/// Small icon of this element.
		/// </summary>
		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.UnitConversion_Editor.ico");
			}
		}

		/// <summary>
		/// Return if the specified standard command is available.
		/// </summary>
		/// <param name="commandGuid">The standard command.</param>
		/// <returns>
		/// <b>true</b> if the command is available, <b>false</b> otherwise
		/// </returns>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			if(commandGuid == Guids.EditUndo)
				return _undoMgr.CanUndo;
			else if(commandGuid == Guids.EditRedo)
				return _undoMgr.CanRedo; 
			else if(commandGuid == Guids.EditDelete)
			{
				// Delete, copy and cut act on the table rows while the table has focus, and on the
				// shown type control otherwise. The type control decides only if its type
				// implements IConversionTypeStandardCommand.
				if (SelectedNodes.Length > 0 && _bFocusInMainTTV)
					return true;
				else if(_grSetting.Controls.Count > 0 && !_bFocusInMainTTV)
				{
					IConversionType convType = GetCurrentTypeControlType();
					if(convType is IConversionTypeStandardCommand)
					{
						Control setting = _grSetting.Controls[0];
						IConversionTypeStandardCommand convTypeCmd = convType as IConversionTypeStandardCommand;
						return convTypeCmd.CanExecuteStandardCommand(commandGuid, setting);
					}
					else return false;
				}
				else return false;
			}
			else if(commandGuid == Guids.EditCopy)
			{
				if (SelectedNodes.Length > 0 && _bFocusInMainTTV)
					return true;
				else if(_grSetting.Controls.Count > 0 && !_bFocusInMainTTV)
				{
					IConversionType convType = GetCurrentTypeControlType();
					if(convType is IConversionTypeStandardCommand)
					{
						Control setting = _grSetting.Controls[0];
						IConversionTypeStandardCommand convTypeCmd = convType as IConversionTypeStandardCommand;
						return convTypeCmd.CanExecuteStandardCommand(commandGuid, setting);
					}
					else return false;
				}
				else return false;
			}
			else if(commandGuid == Guids.EditCut)
			{
				if (SelectedNodes.Length > 0 && _bFocusInMainTTV)
					return true;
				else if(_grSetting.Controls.Count > 0 && !_bFocusInMainTTV)
				{
					IConversionType convType = GetCurrentTypeControlType();
					if(convType is IConversionTypeStandardCommand)
					{
						Control setting = _grSetting.Controls[0];
						IConversionTypeStandardCommand convTypeCmd = convType as IConversionTypeStandardCommand;
						return convTypeCmd.CanExecuteStandardCommand(commandGuid, setting);
					}
					else return false;
				}
				else return false;
			}
			else if(commandGuid == Guids.EditPaste)
			{
				// Paste does not depend on focus. Clipboard data in the "ConversionValues" format
				// always enables it; without that data the shown type control decides. A missing
				// clipboard data object disables paste.
				IDataObject iData = Clipboard.GetDataObject();
                if (iData == null)
                    return false;
                // This format name must match the one written by CopyToClipboard and read by
                // PasteFromClipboard.
                byte[] cConversionData = iData.GetData("ConversionValues") as byte[];

				if(cConversionData != null) // ConversionValues !!
					return true;
				else if(_grSetting.Controls.Count > 0)
				{
					IConversionType convType = GetCurrentTypeControlType();
					if(convType is IConversionTypeStandardCommand)
					{
						Control setting = _grSetting.Controls[0];
						IConversionTypeStandardCommand convTypeCmd = convType as IConversionTypeStandardCommand;
						return convTypeCmd.CanExecuteStandardCommand(commandGuid, setting);
					}
					else return false;
				}
				else return false;
			}
			else
				return false;
		}

		/// <summary>
		/// Execute the specified standard command.
		/// </summary>
		/// <param name="commandGuid">The standard command.</param>
		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if(commandGuid == Guids.EditDelete)
			{
				DeleteConversions();
			}
			else if(commandGuid == Guids.EditUndo)
			{
				UndoConversions();
			}
			else if(commandGuid == Guids.EditRedo)
			{
				RedoConversions();
			}
			else if(commandGuid == Guids.EditCopy)
			{
				CopyToClipboard();
			}
			else if(commandGuid == Guids.EditCut)
			{
				CutToClipboard();
			}
			else if(commandGuid == Guids.EditPaste)
			{
				PasteFromClipboard();
			}
		}
		#endregion

		#region IView Member
		/// <summary>
		/// Returns the positions where the editor might be docked on startup.
		/// </summary>
		public DockingPosition DefaultDockingPosition
		{
			get { return DockingPosition.Document;}
		}

		/// <summary>
		/// Returns the positions where the editor might be docked.
		/// </summary>
		public DockingPosition PossibleDockingPositions
		{
			get { return DockingPosition.Document;}
		}

		/// <summary>
		/// Large icon of this element.
		/// </summary>
		public Icon LargeIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.UnitConversion_EditorLarge.ico");
			}
		}
		#endregion

		#region undo/redo handling and selction utilies.

		/// <summary>
		/// Execute all editor-specific actions for an object in the undo manager.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		public void ExecuteUndoAction(IUndoableAction action)
		{
			if(action != null)
			{
				try
				{
					// The action is applied through Redo and recorded only if Redo returns. The
					// compound action is closed in the finally even when Redo throws.
					_undoMgr.BeginCompoundAction(string.Empty);
					action.Redo();
					_undoMgr.AddAction(action);
				}
				finally
				{
					_undoMgr.EndCompoundAction();
				}
			}
		}

		/// <summary>
		/// Execute all editor-specific actions for a list of objects in the undo manager.
		/// </summary>
		/// <param name="actions">The actions to execute.</param>
		public void ExecuteCompoundUndoAction(IUndoableAction[] actions)
		{
			if(actions != null)
			{
				try
				{
					// All actions share one compound action, so one undo reverts them together. If
					// an action throws, the ones before it stay applied and recorded.
					_undoMgr.BeginCompoundAction(string.Empty);
					foreach (IUndoableAction action in actions)
					{
						action.Redo();
						_undoMgr.AddAction(action);
					}
				}
				finally
				{
					_undoMgr.EndCompoundAction();
				}
			}
		}

		/// <summary>
		/// Determines whether the current object and the parameterobject are identically
		/// </summary>
		/// <param name="obj">The element which should be compared</param>
		/// <returns>true if objects are identically</returns> 
		public override bool Equals(object obj)
		{
			// Two editors are equal when they edit the same object in the same project.
			UnitConversionEditor editor = obj as UnitConversionEditor;
			return editor != null &&
				_nProjectHandle == editor._nProjectHandle &&
				_objectGuid == editor._objectGuid;
		}

		/// <summary>
		/// Serves as a hash function for a particular type, suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>A hash code for the current object.</returns>
		public override int GetHashCode()
		{
			// Built from the same two fields as Equals, so equal editors have equal hash codes.
			return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode();
		}

		#endregion IEditorView Member

		#region private Methods
		/// <summary>
		/// Delegate without parameters and return value.
		/// </summary>
		private delegate void VoidDelegate();

		/// <summary>
		/// Reloads the all values of the conversion table.
		/// </summary>
		private void DoReloadTable()
		{
            try
            {
                _ttvConversions.BeginUpdate();

                // Handlers are removed from the old model before it is dropped, so its events no
                // longer reach this editor.
                if (_model != null)
                {
                    DetachFromModel();
                    _model = null;
                    _ttvConversions.Model = null;
                }
                _model = new ConversionTableModel(this);
                // Initialize runs before the handlers are attached, so any events it raises are
                // not turned into undo actions.
                _model.Initialize();
                AttachToModel();
                _ttvConversions.Model = _model;
                HideAllConditionSettings();
                InitializeConditionSettingControls(_nProjectHandle, _objectGuid);
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
			{
				// EndUpdate has its own try, so an exception there does not leave this method.
				// Exceptions in the reload above are reported to the user.
				try
				{
					_ttvConversions.EndUpdate();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Gets the unit conversion object of the editedController.
		/// </summary>
		/// <returns>
		/// The unit conversion object.
		/// </returns>
		internal IUnitConversionObject GetConversionObject(bool bToModify)
		{
			
			IMetaObject metaObject;
			if(bToModify)
				metaObject = GetObjectToModify();
			else
				metaObject = GetObjectToRead();

			if(metaObject != null)
			{
				IUnitConversionObject conversionObject = metaObject.Object as IUnitConversionObject;
				// A meta object that does not hold an IUnitConversionObject throws instead of
				// returning null. Null is returned only when no meta object could be obtained.
				if (conversionObject == null)
					throw new ArgumentException("Wrong object type for UnitConversionObject");

				return conversionObject;
			}
			return null;
		}

		/// <summary>
		/// Execute undo action for the adding-/deleting process.
		/// </summary>
		private void UndoConversions()
		{
			// Undo and redo need write access to the object; without it nothing is undone or
			// redone.
			if(GetConversionObject(true) == null)
				return;

			try
			{
				_ttvConversions.BeginUpdate();
				_undoMgr.Undo();
			}
			finally
			{
				_ttvConversions.EndUpdate();
			}
		}

		/// <summary>
		/// Execute redo action for the adding-/deleting process.
		/// </summary>
		private void RedoConversions()
		{
			if(GetConversionObject(true) == null)
				return;

			try
			{
				_ttvConversions.BeginUpdate();
				_undoMgr.Redo();
			}
			finally
			{
				_ttvConversions.EndUpdate();
			}
		}

		/// <summary>
		/// Delete the hole selecten rows from the table and the editoroject.
		/// </summary>
		private void DeleteConversions()
		{
			IUnitConversionObject unitConversionObject = GetConversionObject(true);
			if (unitConversionObject == null)
				return;

			if (_bFocusInMainTTV)
			{
				// Only non-empty top-level rows are collected; with none there is nothing to
				// delete.
				ConversionNodeNameAndIndex[] names = SelectedConversions;
				if (names.Length == 0)
					return;

                try
                {
                    _ttvConversions.BeginUpdate();
                    PerformUndoAction(new RemoveConversionUndoAction(this, names));
                }
                finally
                {
                    _ttvConversions.EndUpdate();
                }
            }
			else
			{
				IConversionType convType = GetCurrentTypeControlType();
				if(convType is IConversionTypeStandardCommand)
				{
					// GetCurrentTypeControlType returns a type only when _grSetting holds a
					// control, so Controls[0] exists here.
					Control setting = _grSetting.Controls[0];
					IConversionTypeStandardCommand convTypeCmd = convType as IConversionTypeStandardCommand;
					convTypeCmd.ExecuteEditDelete(setting);
				}
			}
		}

		/// <summary>
		/// Copy selected converstion values and delete conversions in the editor.
		/// </summary>
		private void CutToClipboard()
		{
			if (_bFocusInMainTTV)
			{
				// CopyToClipboard reports its own errors and does not let them out, so Delete runs
				// after it in either case. Delete records the removal as its own undo action.
				CopyToClipboard();
				Delete();
			}
			else
			{
				try
				{
					this.Cursor = Cursors.WaitCursor;

					IConversionType convType = GetCurrentTypeControlType();
					if(convType is IConversionTypeStandardCommand)
					{
						Control setting = _grSetting.Controls[0];
						IConversionTypeStandardCommand convTypeCmd = convType as IConversionTypeStandardCommand;
						convTypeCmd.ExecuteCutToClipboard(setting);
					}
				}
				catch (Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.Message);
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Delete the hole selected rows from the table and the editorproject.
		/// </summary>
		private void Delete()
		{
			if (GetConversionObject(false) == null)
				return;
			
			try
			{
				_ttvConversions.BeginUpdate();

				PerformUndoAction(new RemoveConversionUndoAction(this, SelectedConversions));
			}
			finally
			{
				_ttvConversions.EndUpdate();
			}
		}

		/// <summary>
		/// Copy selected converstion values to the clipboard.
		/// </summary>
		private void CopyToClipboard()
		{
			IUnitConversionObject unitConversionObject = GetConversionObject(false);
			if (unitConversionObject == null)
				return;

			if (_bFocusInMainTTV)
			{
				try
				{
					this.Cursor = Cursors.WaitCursor;
					List<IUnitConversionBase> allConversions = new List<IUnitConversionBase>();

					ConversionNodeNameAndIndex[] selectedConversions = SelectedConversions;
					foreach (ConversionNodeNameAndIndex name in selectedConversions)
					{
						IUnitConversionBase unitConversion = unitConversionObject.GetConversion(name.Name);
						// Names that are no longer found in the object are skipped.
						if (unitConversion != null)
							allConversions.Add(unitConversion);
					}

					ClipboardDataConversionTable conversions = new ClipboardDataConversionTable(allConversions.ToArray());

					//Archive the selected conversion values to the clipboard.
					IArchiveWriter iWriter = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveWriter);

                    ChunkedMemoryStream stream = new ChunkedMemoryStream();
                    iWriter.Initialize(stream, Encoding.Unicode);
					iWriter.Save(conversions);
                    stream.Close();
					byte[] buffer = stream.ToArray();
					DataObject dataObj = new DataObject("ConversionValues", buffer);
					// Passing true keeps the data on the clipboard after the application exits.
					Clipboard.SetDataObject(dataObj, true);
				}
				catch (Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.Message);
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
			else
			{
				try
				{
					this.Cursor = Cursors.WaitCursor;

					IConversionType convType = GetCurrentTypeControlType();
					if(convType is IConversionTypeStandardCommand)
					{
						Control setting = _grSetting.Controls[0];
						IConversionTypeStandardCommand convTypeCmd = convType as IConversionTypeStandardCommand;
						convTypeCmd.ExecuteCopyToClipboard(setting);
					}
				}
				catch (Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.Message);
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Paste conversions from the clipboard into the editor and adds them to the editorproject
		/// </summary>
		private void PasteFromClipboard()
		{
			IUnitConversionObject unitConversionObject = GetConversionObject(true);
			if (unitConversionObject == null)
				return;

			try
			{
				this.Cursor = Cursors.WaitCursor;

				IDataObject iData = Clipboard.GetDataObject();
                byte[] cConversionData = null;
                if(iData != null)
                    cConversionData = iData.GetData("ConversionValues") as byte[];

				if(cConversionData != null)
				{
					if(unitConversionObject != null)
					{
						ChunkedMemoryStream memoryStream = new ChunkedMemoryStream(cConversionData);
						IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveReader);
						reader.Initialize(memoryStream);

						ClipboardDataConversionTable conversionData = reader.Load() as ClipboardDataConversionTable;
                        
						if (conversionData != null && conversionData.Conversions != null)
						{
                            try
                            {
                                // All additions of one paste form one compound action named
                                // "Paste", so a single undo removes every pasted conversion.
                                _undoMgr.BeginCompoundAction("Paste");

                                _ttvConversions.BeginUpdate();

                                int pasteIndex = -1;

                                int iSubIndex;
                                TreeTableViewNode firstNode = _ttvConversions.GetFocusedNode(out iSubIndex);
                                // Without a focused row, pasteIndex stays -1.
                                if (firstNode != null)
                                    pasteIndex = firstNode.Index;

                                IUnitConversionBase[] addConversions = conversionData.Conversions;

                                // Every pasted conversion is inserted at the same pasteIndex. If
                                // an insert puts the new row before the row already at that index,
                                // adding the conversions in reverse keeps their copied order. For
                                // example, A, B, C are reversed to C, B, A, and each is inserted
                                // at index 2, so they end up as A, B, C in rows 2 to 4. The
                                // reverse is done in place on the array read from the clipboard
                                // data.
                                Array.Reverse(addConversions);

                                bool bCongflict = false;

                                //conversions with the same name are renamed with a unique name.
                                foreach (IUnitConversionBase newConversion in addConversions)
                                {
                                    //no functionblock guid and conversion method guid. 
                                    //the conversion needs to be configured first.
                                    newConversion.ConversionFBGuid = Guid.Empty;
                                    newConversion.MethodConvertGuid = Guid.Empty;
                                    newConversion.MethodReverseGuid = Guid.Empty;

                                    // Only names already present in the object count as a
                                    // conflict.
                                    IUnitConversionBase conversionWithEqualName = unitConversionObject.GetConversion(newConversion.ConversionName);

                                    if (conversionWithEqualName != null)
                                        bCongflict = true;

                                    if (bCongflict)
                                    {
                                        bool bConversionNameConflict = true;

                                        while (bConversionNameConflict)
                                        {
                                            // "_1" is appended until no conversion of the object
                                            // has the name. So "Speed" becomes "Speed_1", and if
                                            // that exists too, "Speed_1_1".
                                            newConversion.ConversionName += "_1";

                                            IUnitConversionBase ConversionWithNameConflict = unitConversionObject.GetConversion(newConversion.ConversionName);
                                            if (ConversionWithNameConflict == null)
                                                bConversionNameConflict = false;
                                        }
                                        PerformUndoAction(new AddConversionUndoAction(this, true, newConversion, pasteIndex));
                                        // The flag is reset so that a conflict of one pasted
                                        // conversion does not rename the ones after it.
                                        bCongflict = false;
                                    }
                                    else
                                        PerformUndoAction(new AddConversionUndoAction(this, true, newConversion, pasteIndex));
                                }
                            }
                            finally
                            {
                                // The view update is ended before the compound action is closed.
                                // Both run even when an add throws, so neither stays open.
                                _ttvConversions.EndUpdate();
                                _undoMgr.EndCompoundAction();
                            }
                        }
					}
				}
				else
				{
					// Without conversion data on the clipboard, the paste goes to the shown type
					// control, whichever part has focus.
					IConversionType convType = GetCurrentTypeControlType();
					if(convType is IConversionTypeStandardCommand)
					{
						Control setting = _grSetting.Controls[0];
						IConversionTypeStandardCommand convTypeCmd = convType as IConversionTypeStandardCommand;
						convTypeCmd.ExecutePasteFromClipboard(setting);
					}	        
				}
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}


        }
        #endregion

		#region Get-/Set-Methods
		/// <summary>
		/// Gets the selectedConversionNodes in the maintable.
		/// </summary>
		/// <value>
		/// An Array of the current selected conversion nodes.
		/// </value>
		private ConversionNodeNameAndIndex[] SelectedConversions
		{
			get
			{
				TreeTableViewNode[] selectedNodes = new TreeTableViewNode[_ttvConversions.SelectedNodes.Count];
				_ttvConversions.SelectedNodes.CopyTo(selectedNodes, 0);

				List<ConversionNodeNameAndIndex> conversions = new List<ConversionNodeNameAndIndex>();
				foreach(TreeTableViewNode node in selectedNodes)
				{
					if(node.Parent == null)
					{
						ConversionTableNode conversionNode = (ConversionTableNode)_ttvConversions.GetModelNode(node);
						if(!conversionNode.IsEmpty)
							conversions.Add(new ConversionNodeNameAndIndex(conversionNode));
					}
				}
				return conversions.ToArray();
			}			
		}

		/// <summary>
		/// Gets the selected nodes
		/// </summary>
		/// <value>
		/// All selected nodes of the treetableview.
		/// </value>
		public ConversionTableNode[] SelectedNodes
		{
			get
			{
				TreeTableViewNode[] selectedNodes = new TreeTableViewNode[_ttvConversions.SelectedNodes.Count];
				_ttvConversions.SelectedNodes.CopyTo(selectedNodes, 0);

				List<ConversionTableNode> conversions = new List<ConversionTableNode>();
				foreach(TreeTableViewNode node in selectedNodes)
				{
					if(node.Parent == null)//only first stage conversions
					{
						ConversionTableNode conversionNode = (ConversionTableNode)_ttvConversions.GetModelNode(node);
						if(!conversionNode.IsEmpty)
							conversions.Add(conversionNode);
					}
				}
				return conversions.ToArray();
			}
		}

		#endregion

		#region ProjectManager-/TableView-methods

        /// <summary>
        /// Applies the action through Redo and records it only if Redo returns; the result of Redo
        /// is passed back. Unlike ExecuteUndoAction, no compound action is opened here, so callers
        /// that need one open it themselves, as the paste does.
        /// </summary>
        private object PerformUndoAction(AbstractUndoAction action)
        {
            object retVal = action.Redo();
            _undoMgr.AddAction(action);
            return retVal;
        }
		/// <summary>
		/// Execute reload of the unit-conversion table, but does not refreh the undo actions.
		/// </summary>
		private void SmartReload()
		{
			DoReloadTable();
		}

		/// <summary>
		/// Attaches the ConversionTable-Model to the mainview.
		/// </summary>
		private void AttachToModel()
		{
			_model.ConversionAdded += new ConversionEventHandler(OnConversionAdded);
			_model.ConversionChanged += new ConversionNameEventHandler(OnConversionChanged);
			_model.ConversionEmptyChanged += new ConversionEventHandler(OnEmptyConversionChanged);
			_model.ConversionDeleted += new ConversionEventHandler(OnConversionDeleted);
		}

		/// <summary>
		/// Detaches the ConversionTable-Model to the mainview.
		/// </summary>
		private void DetachFromModel()
		{
			// A new delegate for the same target and method equals the one added, so -= removes
			// the handler attached in AttachToModel.
			_model.ConversionAdded -= new ConversionEventHandler(OnConversionAdded);
			_model.ConversionChanged -= new ConversionNameEventHandler(OnConversionChanged);
			_model.ConversionEmptyChanged -= new ConversionEventHandler(OnEmptyConversionChanged);
			_model.ConversionDeleted -= new ConversionEventHandler(OnConversionDeleted);
		}

		/// <summary>
		/// Called when a conversion was deleted.
		/// </summary>
		/// <param name="node">The node with the added conversion.</param>
		private void OnConversionDeleted(ConversionTableNode node)
		{
			// Edits made in the table reach the object only through these handlers, as undo
			// actions. Without write access, the table is reloaded through the primary thread so
			// that it shows the object's state again.
			IUnitConversionObject unitConversionObject = GetConversionObject(true);
			if(unitConversionObject != null)
			{
				PerformUndoAction(new RemoveConversionUndoAction(this, new ConversionNodeNameAndIndex[]{new ConversionNodeNameAndIndex(node)}));
			}
			else
			{
				SystemInstances.Engine.InvokeInPrimaryThread(new VoidDelegate(SmartReload), new object[] { }, true);
			}
		}

		/// <summary>
		/// Called when a conversion with the empty name ("") was added.
		/// </summary>
		/// <param name="node">The node with the empty name ("").</param>
		private void OnEmptyConversionChanged(ConversionTableNode node)
		{
			IUnitConversionObject unitConversionObject = GetConversionObject(true);
			// Nothing is recorded for the empty row; only a failure to get write access triggers a
			// reload.
			if(unitConversionObject == null)
			{
				SystemInstances.Engine.InvokeInPrimaryThread(new VoidDelegate(SmartReload), new object[] { }, true);
			}
		}

		/// <summary>
		/// Called when a conversion was changed.
		/// </summary>
		/// <param name="node">The node with the changed conversion.</param>
		/// <param name="OldName">Old name of the conversion.</param>
		private void OnConversionChanged(ConversionTableNode node, string OldName)
		{
			IUnitConversionObject unitConversionObject = GetConversionObject(true);
			if(unitConversionObject != null)
			{
				PerformUndoAction(new EditConversionUndoAction(this, node, OldName));
			}
			else
			{
				SystemInstances.Engine.InvokeInPrimaryThread(new VoidDelegate(SmartReload), new object[] { }, true);
			}
		}

		/// <summary>
		/// Called when a conversion was added.
		/// </summary>
		/// <param name="node">The node with the added conversion.</param>
		private void OnConversionAdded(ConversionTableNode node)
		{
			IUnitConversionObject unitConversionObject = GetConversionObject(true);
			if (unitConversionObject != null)
			{
				PerformUndoAction(new AddConversionUndoAction(this, node));
			}
			else
			{
				SystemInstances.Engine.InvokeInPrimaryThread(new VoidDelegate(SmartReload), new object[] { }, true);
			}
		}
		
		/// <summary>
		/// Called when a conversion needs refreshing.
		/// </summary>
		/// <param name="newConversion">The conversion where the value is changed.</param>
		/// <param name="iInsertIndex">The index in the model where the conversion schould be inserted.</param>
		public void AddConversionNodeToView(IUnitConversionBase newConversion, int iInsertIndex)
		{
			_model.AddConversion(newConversion, iInsertIndex);
		}

		/// <summary>
		/// Called when a conversion is removed.
		/// </summary>
		/// <param name="name">The name of the removed conversion.</param>
		public void RemoveConversionNodeFromView(string name)
		{
			_model.RemoveConversion(name);
		}

		/// <summary>
		/// Called when a conversion needs refreshing.
		/// </summary>
		/// <param name="changedConversion">The conversion where the value is changed.</param>
		public void RefreshNode(IUnitConversionBase changedConversion)
		{
			_model.RefreshConversion(changedConversion);
		}

		/// <summary>
		/// Called when a conversion is changed.
		/// </summary>
		/// <param name="conversionName">Old conversion name of the changed conversion.</param>
		/// <param name="newName">New conversion name of the changed conversion.</param>
		public void RefreshNode(string conversionName, string newName)
		{
			_model.RefreshConversion(conversionName, newName);
		}
		
		/// <summary>
		/// Check the current row selection and converion, if not equal, row selection will be removed
		/// </summary>
		/// <param name="changedConversion"></param>
		/// <returns></returns>
		internal bool ConversionEqualNodeSelection(IUnitConversionBase changedConversion)
		{
			TreeTableViewNode firstSelectedNode = null;

			if (_ttvConversions.SelectedNodes.Count > 0)
			{
				firstSelectedNode = _ttvConversions.SelectedNodes[0];
				ConversionTableNode selectedConversion = _ttvConversions.GetModelNode(firstSelectedNode) as ConversionTableNode;

				// Only the first selected row is compared, by conversion name.
				if (selectedConversion.Conversion.ConversionName == changedConversion.ConversionName)
					return true;
			}


			return false;
		}
		
		/// <summary>
		/// TreeTableView selection change. Update the settings view by the specified conversion node.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _ttvConversions_SelectionChanged(object sender, EventArgs e)
		{
			TreeTableViewNode firstSelectedNode = null;
			if (_ttvConversions.SelectedNodes.Count == 1)
			{
				firstSelectedNode = _ttvConversions.SelectedNodes[0];
				ConversionTableNode selectedConversion = _ttvConversions.GetModelNode(firstSelectedNode) as ConversionTableNode;

				// The values of the type control that is about to be replaced are saved before the
				// control changes.
				SaveCurrentTypeControlValues();

				if (selectedConversion.IsEmpty)
				{
					ClearConversionTypeControlGroupBox();
					HideAllConditionSettings();
					return;
				}

				ShowNewTypeControlByNode(selectedConversion);

				// Conversion types that implement IConversionTypeUsesConditionSetting get no
				// condition panels.
				if (selectedConversion.Conversion.ConversionType is IConversionTypeUsesConditionSetting)
				{
					HideAllConditionSettings();
				}
				else
				{
					ShowNewConditionControlByNode(selectedConversion);
					ReloadConversionSettingValues(selectedConversion.Conversion.ConversionCondition, selectedConversion.Conversion.ConditionValue);
				}
			}
			else if(_ttvConversions.SelectedNodes.Count > 1)
			{
				// With several selected rows, neither a type control nor condition panels are
				// shown, the same as with none.
				SaveCurrentTypeControlValues();
				ClearConversionTypeControlGroupBox();
				HideAllConditionSettings();
			}
			else
			{
				SaveCurrentTypeControlValues();
				ClearConversionTypeControlGroupBox();
				HideAllConditionSettings();
			}
		}

		internal bool GuiltyLineSelectedToUpdateTheSubControls()
		{
			TreeTableViewNode firstSelectedNode = null;
			if (_ttvConversions.SelectedNodes.Count == 1)
			{	
				firstSelectedNode = _ttvConversions.SelectedNodes[0];

				ConversionTableNode selectedConversion = _ttvConversions.GetModelNode(firstSelectedNode) as ConversionTableNode;

				// Returns true only for exactly one selected row whose node is not empty.
				if(!selectedConversion.IsEmpty)
					return true;
			}
			else
			{
				return false;
			}

			return false;
		}

		/// <summary>
		/// Called when the TreeTableView looses focus
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _ttvConversions_LostFocus(object sender, EventArgs e)
		{
			// This flag routes delete, copy and cut between the table and the type control.
			_bFocusInMainTTV = false;
		}

		/// <summary>
		/// Called when the TreeTableView gets focus
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _ttvConversions_GotFocus(object sender, EventArgs e)
		{
			_bFocusInMainTTV = true;
		}
		#endregion

		#region ControlSettingsView
		/// <summary>
		/// Called when the type of conversion schould be changed in the control settings.
		/// </summary>
		/// <param name="NewType">The new type.</param>
		/// <param name="NewIndex">The index of the control setting.</param>
		/// <remarks>
		/// Occures from TypeCombobox through CoversionTable index changed.
		/// </remarks>
		public void ConversionTypeChanged(IUnitConversionBase NewType, int NewIndex)
		{
			// Saving before the swap keeps the values typed into the old control.
			SaveCurrentTypeControlValues();
			ShowNewTypeControl(NewType, NewIndex);
		}

		/// <summary>
		/// Clear all controls in the controlsetting view.
		/// </summary>
		public void ClearConversionTypeControlGroupBox()
		{
			_grSetting.Controls.Clear();
			_grSetting.Text = Strings.TypeGroupBox;
		}

		/// <summary>
		/// Saves the value of the current shown control.
		/// </summary>
		private void SaveCurrentTypeControlValues()
		{
			if (_grSetting.Controls.Count > 0)
			{
				Control currentControl = _grSetting.Controls[0];
				if (currentControl != null && currentControl.Tag is IConversionType)
				{
					IConversionType currentControlType = (IConversionType)currentControl.Tag;
					currentControlType.Save(currentControl);
				}
			}
		}

		/// <summary>
		/// Gets the give cintrol type and returns it.
		/// </summary>
		/// <returns></returns>
		internal IConversionType GetCurrentTypeControlType()
		{
			if (_grSetting.Controls.Count > 0)
			{
				Control currentControl = _grSetting.Controls[0];
				if (currentControl != null && currentControl.Tag is IConversionType)
				{
					return (IConversionType)currentControl.Tag;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the give cintrol type and returns it.
		/// </summary>
		/// <returns></returns>
		internal Control GetCurrentTypeControlControl()
		{
			if (_grSetting.Controls.Count > 0)
			{
				Control currentControl = _grSetting.Controls[0];
				return currentControl;
			}
			return null;
		}

		/// <summary>
		/// Shows the conversion setting by a given IUnitConversionBase type.
		/// </summary>
		/// <param name="NewType">The new type.</param>
		/// <param name="NewIndex">The index of the control setting.</param>
		private void ShowNewTypeControl(IUnitConversionBase NewType, int NewIndex)
		{
			_grSetting.Controls.Clear();
			if (NewType != null)
			{
				Control controlOfType = NewType.ConversionType.CreateControl(this);

				if (controlOfType != null)
				{
					// -1 means the index is looked up from the conversion type.
					if (NewIndex == -1)
						NewIndex = GetIndexByConversionType(NewType.ConversionType);
					LoadControl(controlOfType, NewType, NewIndex);
				}
			}
			else
			{
				ClearConversionTypeControlGroupBox();
			}
		}

		/// <summary>
		/// Shows the conversion setting view by the given conversion node.
		/// </summary>
		/// <param name="node">The conversionnode.</param>
		private void ShowNewTypeControlByNode(ConversionTableNode node)
		{
			_grSetting.Controls.Clear();

			int iType = node.IndexType;
			// An IndexType of -1 shows no type control.
			if (iType != -1)
			{
				IConversionType conversionType = node.Conversion.ConversionType;
				Control controlOfType = conversionType.CreateControl(this);

				if (controlOfType != null)
				{
					LoadControl(controlOfType, node.Conversion, iType);
				}
			}
			else
			{
				ClearConversionTypeControlGroupBox();
			}
		}

		/// <summary>
		/// Loads the given settings control of the given conversion to the given control setting view.
		/// </summary>
		/// <param name="NextControl">The next control.</param>
		/// <param name="conversion">The conversion.</param>
		/// <param name="index">The index.</param>
		private void LoadControl(Control NextControl, IUnitConversionBase conversion, int index)
		{
			_grSetting.Text = GetTypeNameByIndex(index);
			// The type is kept in Tag. SaveCurrentTypeControlValues and GetCurrentTypeControlType
			// read it back from there and ignore a control without it.
			NextControl.Tag = conversion.ConversionType;

			Point pPos = NextControl.Bounds.Location;
			// The control is moved 5 pixels right and 15 down inside the group box, so a control
			// at (0, 0) lands at (5, 15), below the box caption.
			pPos.X += 5;
			pPos.Y += 15;
			Rectangle bound = NextControl.Bounds;
			bound.Location = pPos;
			NextControl.Bounds = bound;

			// Values are loaded before the control is added to the group box.
			conversion.ConversionType.Load(NextControl, _nProjectHandle, _objectGuid, conversion);

			_grSetting.Controls.Add(NextControl);
		}

		/// <summary>
		/// Reloads current control setting values of the given conversion object if the conversion type does match.
		/// </summary>
		/// <param name="conv"></param>
		public void ReloadTypeControlValues(IUnitConversionBase conv)
		{
			if (_grSetting.Controls.Count > 0)
			{
				if (conv.ConversionType == null)
					ClearConversionTypeControlGroupBox();
				else
				{
					Control currentControl = _grSetting.Controls[0];
					conv.ConversionType.Update(currentControl, conv.ConversionType);
				}
				_grSetting.Update();
			}
		}

		/// <summary>
		/// Reloads current control setting values of the given conversion object if the conversion type does not match.
		/// </summary>
		/// <param name="NewType"></param>
		public void LoadConversionTypeIfChanged(IUnitConversionBase NewType)
		{
			if (_grSetting.Controls.Count > 0)
			{
				Control currentControl = _grSetting.Controls[0];
				if (currentControl.Tag.GetType() != NewType.ConversionType.GetType())
				{
					SaveCurrentTypeControlValues();
					ShowNewTypeControl(NewType, -1);
				}
			}
		}


		#endregion

		#region IConversionTypeControlHost Member

		/// <summary>
		/// Returns all plugins which implements IConversionTypeFactory . (ComponyManager plugins)
		/// </summary>
		/// <returns></returns>
		internal IConversionTypeFactory[] AllConversionTypeFactories()
		{
			SortedList lList = new SortedList();
			foreach (Guid  cTypeFactory in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IConversionTypeFactory).FullName, null))
			{
				try
				{
					IConversionTypeFactory cFactory = (IConversionTypeFactory)ComponentManager.Singleton.CreateInstance(cTypeFactory);
					// SortedList.Add throws for an Index already present, and the catch then drops
					// that factory. Of two factories with the same Index, only the first one met
					// is kept. Factories that fail to be created are skipped. The result is
					// ordered by Index.
					lList.Add(cFactory.Index, cFactory);
				}
				catch
				{ }
			}
			
			IConversionTypeFactory[] factories = new IConversionTypeFactory[lList.Count];
			lList.Values.CopyTo(factories, 0);

			//add plugins to internal hashtable and create entries in an other for conversiontypes
			foreach (IConversionTypeFactory factory in factories)
			{
				// A factory already registered under this index is kept.
				if (!_htConversionTypeFactories.ContainsKey(factory.Index))
					_htConversionTypeFactories.Add(factory.Index, factory);

				CreateEntryForConversionType(factory.Index);
			}
			return factories;
		}

		

		/// <summary>
		/// Gets the type of conversion by index. (IConversionTypeFactory)
		/// </summary>
		/// <param name="Index">The index.</param>
		/// <returns></returns>
		internal IConversionType GetConversionTypeByIndex(int Index)
		{
			// A cached instance is returned if present. Otherwise one is created and cached, or
			// null is returned when no factory has this index.
			if (_htConversionTypes.ContainsKey(Index))
				return (IConversionType)_htConversionTypes[Index];
			return CreateEntryForConversionType(Index);
		}

		/// <summary>
		/// Reloads the entry for a new conversion type instance.
		/// </summary>
		/// <param name="Index">The index.</param>
		/// <returns></returns>
		internal IConversionType CreateEntryForConversionType(int Index)
		{
			if (_htConversionTypeFactories.ContainsKey(Index))
			{
				IConversionTypeFactory factory = (IConversionTypeFactory)_htConversionTypeFactories[Index];
				// A new conversion type is created and returned on every call, but the cache keeps
				// the instance stored first. A caller of this method can therefore hold a
				// different instance than the one GetConversionTypeByIndex returns later.
				IConversionType convType = factory.CreateConversionType();
				if (!_htConversionTypes.Contains(Index))
					_htConversionTypes[Index] = convType;

				return convType;
			}
			else
				return null;
		}

		/// <summary>
		/// Gets the name of the type by index.
		/// </summary>
		/// <param name="Index">The index.</param>
		/// <returns></returns>
		internal string GetTypeNameByIndex(int Index)
		{
			// -1 and indices without a factory give an empty name.
			if (Index == -1)
				return string.Empty;

			if (_htConversionTypeFactories.ContainsKey(Index))
			{
				IConversionTypeFactory factory = (IConversionTypeFactory)_htConversionTypeFactories[Index];
				return factory.Name;
			}
			else
				return string.Empty;
		}

		/// <summary>
		/// Gets the index of the control type by given converion typeEntry
		/// </summary>
		/// <param name="convType"></param>
		/// <returns></returns>
		internal int GetIndexByConversionType(IConversionType convType)
		{
			if (convType == null)
				return -1;

			if(_htConversionTypes != null)
				foreach (DictionaryEntry entry in _htConversionTypes)
				{
					// Matches by runtime type, not by instance, so any instance of a cached type
					// maps to its index. Hashtable order is not defined, so if two indices hold
					// the same type, either one may be returned.
					if (entry.Value.GetType() == convType.GetType())
					{
						return (int)entry.Key;
					}
				}

			return -1;
		}

		/// <summary>
		/// Gets the icon by index.
		/// </summary>
		/// <param name="Index">The index.</param>
		/// <returns></returns>
		internal Icon GetIconByIndex(int Index)
		{
			// -1 and indices without a factory give no icon.
			if (Index == -1)
				return null;

			if (_htConversionTypeFactories.ContainsKey(Index))
			{
				IConversionTypeFactory factory = (IConversionTypeFactory)_htConversionTypeFactories[Index];
				return factory.SmallIcon;
			}
			else
				return null;
		}

		#endregion


        #region ConditionControlInternal

        /// <summary>
		/// Shows the conversion setting view by the given conversion node.
		/// </summary>
		/// <param name="node">The conversionnode.</param>
		private void ShowNewConditionControlByNode(ConversionTableNode node)
		{
			ConditionTypeChanged(node.Conversion.ConversionCondition);
		}

		/// <summary>
		/// shows the right input control for the actualy selected function block
		/// </summary>
		internal void LoadConditionControlIfNeeded()
		{
			TreeTableViewNode firstSelectedNode = null;
			if (_ttvConversions.SelectedNodes.Count == 1)
			{
				firstSelectedNode = _ttvConversions.SelectedNodes[0];
				ConversionTableNode selectedConversion = _ttvConversions.GetModelNode(firstSelectedNode) as ConversionTableNode;
				ConditionTypeChanged(selectedConversion.Conversion.ConversionCondition);
			}
		}

		/// <summary>
		/// Hides the condition setting all.
		/// </summary>
		public void HideAllConditionSettings()
		{
			_pCondLanguage.Hide();
			_pCondVariable.Hide();
			_labCondTrue.Hide();
		}

		/// <summary>
		/// Called when the condition for a conversion was changed.
		/// </summary>
		/// <param name="condType">Type of the conversion condition.</param>
		internal void ConditionTypeChanged(ConversionCondition condType)
		{
			// A condition other than these three leaves the panels as they are.
			if (condType == ConversionCondition.NoCondition)
			{
				_pCondLanguage.Hide();
				_pCondVariable.Hide();
				_labCondTrue.Show();
			}
			else if (condType == ConversionCondition.ConditionByLanguageIndex)
			{
				_pCondLanguage.Show();
				_pCondVariable.Hide();
				_labCondTrue.Hide();
			}
			else if (condType == ConversionCondition.ConditionByVariableValue)
			{
				_pCondLanguage.Hide();
				_pCondVariable.Show();
				_labCondTrue.Hide();
			}

			_grCondValue.Update();
		}

		/// <summary>
		/// Called when a conversion was selected.
		/// </summary>
		/// <param name="condType">Type of the conversion condition.</param>
		/// <param name="iSubIndex">Sub-Index of the selected sub condition.</param>
		internal void SelectConditionValue(ConversionCondition condType, int iSubIndex)
		{
			if (condType == ConversionCondition.ConditionByLanguageIndex)
			{
				// The language condition has one selectable field and the variable condition two;
				// other sub-indices are ignored.
				if (iSubIndex == 1)
				{
					_pCondLanguage.Select(iSubIndex);
				}
			}
			else if (condType == ConversionCondition.ConditionByVariableValue)
			{
				if (iSubIndex == 1)
				{
					_pCondVariable.SelectVar1();
				}
				else if (iSubIndex == 2)
				{
					_pCondVariable.SelectVar2();
				}
			}
		}

		/// <summary>
		/// Gets the selection condition value.
		/// </summary>
		/// <param name="condType">Type of the cond.</param>
		/// <returns></returns>
		internal int GetSelectionConditionValue(ConversionCondition condType)
		{
			// -1 means no selectable field, as for NoCondition.
			if (condType == ConversionCondition.ConditionByLanguageIndex)
			{
				return _pCondLanguage.GetSelection();

			}
			else if (condType == ConversionCondition.ConditionByVariableValue)
			{
				return _pCondVariable.GetSelection();
			}
			return -1;
		}

		#endregion

		#region ConditionControl


		/// <summary>
		/// Initializes the IntellisenseComboBox for the ConditionSetting by the given projecthandle and applicaitonguid.
		/// </summary>
		/// <param name="iProjectHandle">The projecthandle.</param>
		/// <param name="applObjectGuid">The appl unit-conversion guid.</param>
		internal void InitializeConditionSettingControls(int iProjectHandle, Guid applObjectGuid)
		{
			// This is called on every table reload, so the condition controls follow the current
			// project and object.
			_pCondVariable.InitializeIntellisenseForConditionVariables(iProjectHandle, applObjectGuid, this);
            _pCondLanguage.InitializeLanguageControl(this, iProjectHandle, applObjectGuid);
		}

		/// <summary>
		/// Reloads condition setting values of the given conversion object.
		/// </summary>
		/// <param name="conv"></param>
		public void ReloadConditionSettingControlValues(IUnitConversionBase conv)
		{
			// Only the no-condition label is shown. For other conditions the values are reloaded,
			// but panel visibility is left to ConditionTypeChanged.
			if (conv.ConversionCondition == ConversionCondition.NoCondition)
			{
				HideAllConditionSettings();
				_labCondTrue.Show();
			}
			else
			{
				ReloadConversionSettingValues(conv.ConversionCondition, conv.ConditionValue);
			}
			_grCondValue.Update();
		}

       

		/// <summary>
		/// Reloads the conversion setting values of a given condition.
		/// </summary>
		/// <param name="condition">The condition.</param>
		/// <param name="conValue">The con value.</param>
		public void ReloadConversionSettingValues(ConversionCondition condition, string conValue)
		{
			if (condition == ConversionCondition.ConditionByLanguageIndex)
			{
				_pCondLanguage.ReloadValues(conValue);
			}
			else if (condition == ConversionCondition.ConditionByVariableValue)
			{
				_pCondVariable.ReloadValues(conValue);
			}
			_grCondValue.Update();
		}

		/// <summary>
		/// Reloads the conversion setting values.
		/// </summary>
		/// <param name="conValue">The con value.</param>
		public void ReloadConversionSettingValues(string conValue)
		{
			// The values go to whichever condition panel is visible; with none visible they are
			// dropped.
			if (_pCondLanguage.Visible)
				_pCondLanguage.ReloadValues(conValue);
			else if (_pCondVariable.Visible)
				_pCondVariable.ReloadValues(conValue);

			_grCondValue.Update();
		}

        #endregion

        #region clear resources
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

#region WindowsFormsDesignerGeneratedCode
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnitConversionEditor));
            this._ttvConversions = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._grSetting = new System.Windows.Forms.GroupBox();
            this._grCondValue = new System.Windows.Forms.GroupBox();
            this._pCondVariable = new PELTELOR.ElreVia.UnitConversionEditor.ConditionSettingControls.ConditionVariableControl();
            this._pCondLanguage = new PELTELOR.ElreVia.UnitConversionEditor.ConditionSettingControls.ConditionLanguageControl();
            this._labCondTrue = new System.Windows.Forms.Label();
            this._splitContainerConversion = new System.Windows.Forms.SplitContainer();
            this._grCondValue.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._splitContainerConversion)).BeginInit();
            this._splitContainerConversion.Panel1.SuspendLayout();
            this._splitContainerConversion.Panel2.SuspendLayout();
            this._splitContainerConversion.SuspendLayout();
            this.SuspendLayout();
            // 
            // _ttvConversions
            // 
            resources.ApplyResources(this._ttvConversions, "_ttvConversions");
            this._ttvConversions.BackColor = System.Drawing.SystemColors.Window;
            this._ttvConversions.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ttvConversions.DoNotShrinkColumnsAutomatically = true;
            this._ttvConversions.ForceFocusOnClick = true;
            this._ttvConversions.GridLines = true;
            this._ttvConversions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._ttvConversions.HideSelection = false;
            this._ttvConversions.ImmediateEdit = true;
            this._ttvConversions.Indent = 20;
            this._ttvConversions.KeepColumnWidthsAdjusted = true;
            this._ttvConversions.Model = null;
            this._ttvConversions.MultiSelect = true;
            this._ttvConversions.Name = "_ttvConversions";
            this._ttvConversions.OpenEditOnDblClk = true;
            this._ttvConversions.ReadOnly = false;
            this._ttvConversions.Scrollable = true;
            this._ttvConversions.ShowLines = false;
            this._ttvConversions.ShowPlusMinus = false;
            this._ttvConversions.ShowRootLines = false;
            this._ttvConversions.ToggleOnDblClk = false;
            this._ttvConversions.SelectionChanged += new System.EventHandler(this._ttvConversions_SelectionChanged);
            this._ttvConversions.GotFocus += new System.EventHandler(this._ttvConversions_GotFocus);
            this._ttvConversions.LostFocus += new System.EventHandler(this._ttvConversions_LostFocus);
            // 
            // _grSetting
            // 
            resources.ApplyResources(this._grSetting, "_grSetting");
            this._grSetting.Name = "_grSetting";
            this._grSetting.TabStop = false;
            // 
            // _grCondValue
            // 
            this._grCondValue.Controls.Add(this._pCondVariable);
            this._grCondValue.Controls.Add(this._pCondLanguage);
            this._grCondValue.Controls.Add(this._labCondTrue);
            resources.ApplyResources(this._grCondValue, "_grCondValue");
            this._grCondValue.Name = "_grCondValue";
            this._grCondValue.TabStop = false;
            // 
            // _pCondVariable
            // 
            resources.ApplyResources(this._pCondVariable, "_pCondVariable");
            this._pCondVariable.Name = "_pCondVariable";
            this._pCondVariable.Variable1 = "";
            this._pCondVariable.Variable2 = "";
            // 
            // _pCondLanguage
            // 
            resources.ApplyResources(this._pCondLanguage, "_pCondLanguage");
            this._pCondLanguage.Name = "_pCondLanguage";
            // 
            // _labCondTrue
            // 
            resources.ApplyResources(this._labCondTrue, "_labCondTrue");
            this._labCondTrue.Name = "_labCondTrue";
            // 
            // _splitContainerConversion
            // 
            resources.ApplyResources(this._splitContainerConversion, "_splitContainerConversion");
            this._splitContainerConversion.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this._splitContainerConversion.Name = "_splitContainerConversion";
            // 
            // _splitContainerConversion.Panel1
            // 
            this._splitContainerConversion.Panel1.Controls.Add(this._ttvConversions);
            // 
            // _splitContainerConversion.Panel2
            // 
            this._splitContainerConversion.Panel2.Controls.Add(this._grSetting);
            this._splitContainerConversion.Panel2.Controls.Add(this._grCondValue);
            // 
            // UnitConversionEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._splitContainerConversion);
            this.Name = "UnitConversionEditor";
            this._grCondValue.ResumeLayout(false);
            this._grCondValue.PerformLayout();
            this._splitContainerConversion.Panel1.ResumeLayout(false);
            this._splitContainerConversion.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._splitContainerConversion)).EndInit();
            this._splitContainerConversion.ResumeLayout(false);
            this.ResumeLayout(false);
        }
#endregion

#region Members
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox _grSetting;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _ttvConversions;
        private System.Windows.Forms.GroupBox _grCondValue;
        private System.Windows.Forms.Label _labCondTrue;
        private PELTELOR.ElreVia.UnitConversionEditor.ConditionSettingControls.ConditionLanguageControl _pCondLanguage;
        private PELTELOR.ElreVia.UnitConversionEditor.ConditionSettingControls.ConditionVariableControl _pCondVariable;
        private System.Windows.Forms.SplitContainer _splitContainerConversion;
    }
    #endregion
}
