/*
 * Edits which signatures and types a symbol configuration object selects, shown in a tree table
 * backed by a POU model and a type model. The object is fetched lazily through GetObjectToRead and
 * GetObjectToModify and cached in _metaObject, or taken from a parent editor when this instance is
 * embedded. An embedded instance is marked by ParentVariableNode and hides its toolbar and hint
 * controls. Check-box clicks go through an undoable action on the POU model. Save clears the
 * object's selection collections and refills them from both models before handing the object to
 * the object manager. Show flags move both ways between the view menu items and OptionsHelper.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.ItemSelectionEditor;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.SymbolConfigObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
	[AssociatedOnlineHelpTopic("ELREVIA.chm::/core_symbolconfigeditor_editor_home.htm")]
	[TypeGuid("{51C1A7B8-ABB5-4EF6-815A-11F97496307F}")]
	public class SymbolConfigEditor : 
		UserControl,
		IEditor,
		IEditorView,
		IView
	{
		#region Constructor/Destructor etc.

		/// <summary>
		/// Only the toolbar renderer is set here; the models are created later, by Initialize or by
		/// InitializeIfNecessary.
		/// </summary>
		public SymbolConfigEditor()
		{
			InitializeComponent();
			this._topToolStrip.Renderer = new ProfessionalToolStripRenderer();
		}

		/// <summary>
		/// Reapplies the show flags when another editor or the options change any of the three
		/// flags; other property names are ignored.
		/// </summary>
		void OptionsHelper_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals(OptionsHelper.SHOW_ALL) || e.PropertyName.Equals(OptionsHelper.SHOW_LIBRARIES) || e.PropertyName.Equals(OptionsHelper.SHOW_ATTRIBUTE_EXPORTED))
			{
				_pouModel.SetShowFlags(OptionsHelper.ShowLibraries, OptionsHelper.ShowAll, OptionsHelper.ShowAttributeExported);
				RefreshViewButtons();
			}
		}

		/// <summary>
		/// The unsubscribe uses the same ParentVariableNode condition as the subscribe in
		/// InitializeIfNecessary, so only top-level editors detach from OptionsHelper.
		/// </summary>
		void SymbolConfigEditor_Disposed(object sender, EventArgs e)
		{
			_pouModel.Dispose();
			_typeModel.Dispose();
			if (ParentVariableNode is null)
			{
				OptionsHelper.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OptionsHelper_PropertyChanged);
			}
		}
		#endregion

		#region Event handling

		/// <summary>
		/// Shows the refresh hint while the language model is out of date, then relayouts so the
		/// docked controls move.
		/// </summary>
		private void _model_UpToDateChanged(bool bUpToDate)
		{
			if (bUpToDate)
			{
				_lblRefreshHint.Hide();
			}
			else
			{
				_lblRefreshHint.Show();
			}
			PerformLayout();
		}

		void ModelCompileContextErrorMessageChanged(string stErrorMessage)
		{
			// A null message becomes an empty label text, and the label is hidden for both null
			// and empty.
			_compileContextErrorMessageLabel.Text = stErrorMessage ?? "";
			if (string.IsNullOrEmpty(stErrorMessage))
			{
				_compileContextErrorMessageLabel.Hide();
			}
			else
			{
				_compileContextErrorMessageLabel.Show();
			}
			PerformLayout();
		}
		#endregion

		#region Initialization

		/// <summary>
		/// When non-null, this editor is embedded: OnLoad hides its toolbar and hints, and it never
		/// subscribes to OptionsHelper.
		/// </summary>
		internal SymbolConfigVariableTreeTableNode ParentVariableNode;

		/// <summary>
		/// When set, object access and Save are forwarded to this editor instead of the object
		/// manager.
		/// </summary>
		internal SymbolConfigEditor _parentEditor;

		/// <summary>
		/// Setup for an embedded editor that shares models handed in by the caller. Setting
		/// _bInitialized first makes the later InitializeIfNecessary from OnLoad a no-op. Disposed
		/// is not hooked here, so this instance does not dispose the models it was given.
		/// </summary>
		internal void Initialize(SymbolConfigTypeEditorModel model, SymbolConfigTypeTreeModel typeTreeModel, SymbolConfigEditor parentEditor)
		{
			this._bInitialized = true;
			this._parentEditor = parentEditor;
			this._pouModel = model;
			this._treeTableView.Model = this._pouModel;
			this._typeModel = typeTreeModel;
			this._pouModel.UpToDateChanged += new Action<bool>(this._model_UpToDateChanged);
			this._pouModel.CompileContextErrorMessageChanged += new Action<string>(ModelCompileContextErrorMessageChanged);
		
			// The handle and guid come from the type model's meta object, so Equals, Caption and
			// Description work on the same object as the parent.
			_nProjectHandle = typeTreeModel.MetaObject.ProjectHandle;
			_objectGuid = typeTreeModel.MetaObject.ObjectGuid;
			GetObjectToRead();
			UpdateVisibility();
		}

		/// <summary>
		/// In design mode no models exist, so everything after the base call is skipped.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (DesignMode)
			{
				return;
			}
			InitializeIfNecessary();
			SuspendLayout();
			if (ParentVariableNode is null)
			{
				_treeTableView.BeginUpdate();
				// The POU model follows the persisted options, while the type model always shows
				// everything.
				_pouModel.SetShowFlags(OptionsHelper.ShowLibraries, OptionsHelper.ShowAll, OptionsHelper.ShowAttributeExported);
				_typeModel.SetShowFlags(true, true, true);
				RefreshViewButtons();
				_treeTableView.EndUpdate();
				// The comments-export menu item appears only when the object implements
				// ISymbolConfigObject5. Setting Checked afterwards raises CheckedChanged, but the
				// handler returns early because the value already matches the object.
				var symbolConfigObject = GetSymbolConfigObject(false) as ISymbolConfigObject5;
				_includeCommentsDuringExportToolStripMenuItem.Visible = (symbolConfigObject is not null);
				if (symbolConfigObject is not null)
				{
					_includeCommentsDuringExportToolStripMenuItem.Checked = symbolConfigObject.ExportCommentsInXML;
				}
			}
			else
			{
				// An embedded editor shows all symbols and hides every toolbar and hint control.
				_pouModel.SetShowFlags(true, true, true);
				_typeModel.SetShowFlags(true, true, true);
				_viewToolStripButton.Visible = false;
				_compileContextErrorMessageLabel.Visible = false;
				_lblDownloadHint.Visible = false;
				_settingsToolStripDropDownButton1.Visible = false;
				_downloadToolStripButton.Visible = false;
				_lblRefreshHint.Visible = false;
				_topToolStrip.Visible = false;
			}
			ResumeLayout();
		}

		/// <summary>
		/// Creates the models this editor owns and wires their events once; later calls, and calls
		/// after Initialize, return at once.
		/// </summary>
		private void InitializeIfNecessary()
		{
			if (_bInitialized)
			{
				return;
			}

			this._typeModel = new SymbolConfigTypeTreeModel(this);
			this._pouModel = new SymbolConfigPouTreeModel(this, this._treeTableView);
			this._treeTableView.Model = this._pouModel;
			Disposed += new EventHandler(SymbolConfigEditor_Disposed);
			this._pouModel.UpToDateChanged += new Action<bool>(this._model_UpToDateChanged);
			this._pouModel.CompileContextErrorMessageChanged += new Action<string>(ModelCompileContextErrorMessageChanged);

			if (ParentVariableNode is null)
			{
				OptionsHelper.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OptionsHelper_PropertyChanged);
			}
			this._bInitialized = true;
		}

        #endregion


		#region IEditor implementation
		
		/// <summary>
		/// The control itself serves as both view and editor.
		/// </summary>
		public IEditor Editor
		{
			get { return this; }
		}

		/// <summary>
		/// Marking, selection and position comparison have no meaning for this tree editor, so
		/// these members do nothing or return zero.
		/// </summary>
		public void Mark(long nPosition, int nLength, object tag)
		{
			
		}

		public void UnmarkAll(object tag)
		{
		}

		public void Select(long nPosition, int nLength)
		{
			
		}

		public void GetSelection(out long nPosition, out int nLength)
		{
			nPosition = 0;
			nLength = 0;
		}

		public int ComparePositions(long nPosition1, long nPosition2)
		{
			return 0;
		}

		#endregion

		#region IView implementation

		public Control Control
		{
			get { return this; }
		}

		/// <summary>
		/// No extra panes are provided.
		/// </summary>
		public Control[] Panes
		{
			get { return null; }
		}

		/// <summary>
		/// Reading the caption may load and cache the object through GetObjectToRead. A localized
		/// display name wins; otherwise the stub's name is used, which is also the path taken when
		/// the guid is empty.
		/// </summary>
		public string Caption
		{
			get
			{
				if (DesignMode)
				{
					return "SymbolConfigEditor";
				}

				if (_objectGuid != Guid.Empty)
				{
					IHasLocalizedDisplayName hasLocalizedDisplayName = GetObjectToRead().Object as IHasLocalizedDisplayName;
					if (hasLocalizedDisplayName is not null)
						return hasLocalizedDisplayName.LocalizedDisplayName;
				}
				return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name;
			}
		}

		public string Description
		{
			get 
			{ 
				if (DesignMode)
				{
					return "SymbolConfigEditor";
				}
				return SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid); 
			}
		}

		public Icon SmallIcon
		{
			get { return CommonIcons.SmallSymbolConfigIcon; }
		}

		public Icon LargeIcon
		{
			get { return CommonIcons.LargeSymbolConfigIcon; }
		}

		#endregion

		#region Implemented by subclasses
		public bool CanExecuteStandardCommand(System.Guid commandGuid)
		{
			if (commandGuid.Equals(Common.GUID_EDITUNDO))
			{
				return _pouModel.UndoManager.CanUndo;
			}
			else if (commandGuid.Equals(Common.GUID_EDITREDO))
			{
				return _pouModel.UndoManager.CanRedo;
			}
			return false;
		}

		public void ExecuteStandardCommand(System.Guid commandGuid)
		{
			if (commandGuid.Equals(Common.GUID_EDITUNDO))
			{
				_pouModel.UndoManager.Undo();
			}
			if (commandGuid.Equals(Common.GUID_EDITREDO))
			{
				_pouModel.UndoManager.Redo();
			}
		}

		/// <summary>
		/// The editor can only float, never dock.
		/// </summary>
		public DockingPosition DefaultDockingPosition
		{
			get { return DockingPosition.Float; }
		}

		public DockingPosition PossibleDockingPositions
		{
			get { return DockingPosition.Float; }
		}


		/// <summary>
		/// Identify the edited object; set by Initialize or SetObject and compared in Equals.
		/// </summary>
		int _nProjectHandle;
		Guid _objectGuid;
		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		/// <summary>
		/// Dropping the cached object and clearing both models before storing the new identity
		/// makes the following GetObjectToRead fetch the new object rather than the old one.
		/// </summary>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			InitializeIfNecessary();
			_metaObject = null;
			_pouModel.Clear();
			_typeModel.Clear();
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			GetObjectToRead();
			UpdateVisibility();
		}

		/// <summary>
		/// The type model is reloaded only when there is no parent editor; BeginUpdate and
		/// EndUpdate bracket the reload even if it throws.
		/// </summary>
		public void Reload()
		{
			try
			{
				_treeTableView.BeginUpdate();
				if (this._parentEditor is null)
				{
					this._typeModel.Reload();
				}
				this._pouModel.Reload();
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		/// <summary>
		/// An embedded editor forwards the save to its parent and drops its cached reference so the
		/// next access fetches again through the parent.
		/// </summary>
		public void Save(bool bCommit)
		{
			if (_parentEditor is not null)
			{
				_parentEditor.Save(bCommit);
				_metaObject = null;
				return;
			}
			// Nothing happens unless a modifiable object is held. SetObject is called for both
			// commit and non-commit, and the cache is cleared afterwards so the next read fetches
			// a fresh object.
			if (_metaObject is not null && _metaObject.IsToModify)
			{
				if (bCommit)
				{
					var symbolConfig = (ISymbolConfigObject)_metaObject.Object;
					// Clearing first means entries no longer selected in the models disappear
					// instead of staying alongside the rewritten ones.
					symbolConfig.SelectedSignatures.Clear();
					symbolConfig.SelectedTypes.Clear();
					_pouModel.WriteTo(symbolConfig.SelectedSignatures, symbolConfig);
					_typeModel.WriteTo(symbolConfig.SelectedTypes, symbolConfig);
				}	
				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
				_metaObject = null;
			}
		}

		/// <summary>
		/// Cached object, either read-only or modifiable; null until first fetched and again after
		/// Save or SetObject.
		/// </summary>
		IMetaObject _metaObject;
		SymbolConfigEditorBaseModel _pouModel;
		SymbolConfigTypeTreeModel _typeModel;

		/// <summary>
		/// Returns the cached object if one exists, which may already be the modifiable one. Each
		/// new fetch also refreshes download-button visibility.
		/// </summary>
		public IMetaObject GetObjectToRead()
		{
			if (this._metaObject is null)
			{
				if (this._parentEditor is not null)
				{
					_metaObject = this._parentEditor.GetObjectToRead();
				}
				else
				{
					_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
				}
				Debug.Assert(_metaObject is not null);
				UpdateVisibility();
			}
			return this._metaObject;
		}

		/// <summary>
		/// Set by Initialize or InitializeIfNecessary so the models are created at most once.
		/// </summary>
		private bool _bInitialized = false;

		/// <summary>
		/// Replaces a read-only cached object with a modifiable one. Any exception yields null,
		/// which the check-box handler treats as a reason to do nothing.
		/// </summary>
		public IMetaObject GetObjectToModify()
		{
			try
			{
				if (_metaObject is null || !_metaObject.IsToModify)
				{
					if (this._parentEditor is not null)
					{
						_metaObject = this._parentEditor.GetObjectToModify();
					}
					else
					{
						_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
					}
					Debug.Assert(_metaObject is not null);
					UpdateVisibility();
				}
				return _metaObject;
			}
			catch
			{
				return null;
			}
			
		}

		/// <summary>
		/// Two editors are equal when they address the same object in the same project; GetHashCode
		/// combines the same two values with XOR, so equal editors hash alike.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as SymbolConfigEditor;
			return other is not null && _nProjectHandle == other._nProjectHandle && _objectGuid == other._objectGuid;
		}

		public override int GetHashCode()
		{
			return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode();
		}

		#endregion
		
		/// <summary>
		/// The download button is shown only for an ISymbolConfigObject3 that is not within an
		/// application. The download hint takes its place when the toolbar is visible and the
		/// button is not. Without an object, the hint is shown and the button hidden.
		/// </summary>
		private void UpdateVisibility()
		{
			if (this._metaObject is not null)
			{
				var symbolConfig = this._metaObject.Object as ISymbolConfigObject3;
				_downloadToolStripButton.Visible = symbolConfig is not null && !symbolConfig.SymbolConfigWithinApplication;
				_lblDownloadHint.Visible = _topToolStrip.Visible && !_downloadToolStripButton.Visible;
			}
			else
			{
				_lblDownloadHint.Visible = true;
				_downloadToolStripButton.Visible = false;
			}
			this.PerformLayout();
		}

		/// <summary>
		/// Walks up from the item collecting names until it reaches a StructuringItem or the root,
		/// then prefixes them with the application name, for example "App" plus items "fb" and "x"
		/// gives "App.fb.x". Empty is returned when the application name is empty or the walk ends
		/// at the symbolic-types structuring item.
		/// </summary>
		private string DeriveInstancePath(IItem item)
		{
			string appName = this.ApplicationName;
			if (appName == string.Empty)
			{
				return string.Empty;
			}
			LStringBuilder sb = new LStringBuilder();
			sb.Append(appName);
			IItem parent = item;
			LList<string> listStringsBackwards = new LList<string>();
			while (parent != null && !(parent is StructuringItem))
			{
				listStringsBackwards.Add(parent.Name);
				parent = parent.Parent;
			}
			if ((parent is StructuringItem) && (parent.Name == Strings.SymbolicTypes))
			{
				return string.Empty;
			}
			listStringsBackwards.Reverse();
			foreach (string name in listStringsBackwards)
				sb.AppendFormat(".{0}", name);
			return sb.ToString();
		}

		/// <summary>
		/// Name of the object's parent in the object tree; empty when the edited object no longer
		/// exists.
		/// </summary>
		private string ApplicationName
		{
			get
			{
				if (!SystemInstances.ObjectMgr.ExistsObject(_nProjectHandle, _objectGuid))
				{
					return string.Empty;
				}
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, mos.ParentObjectGuid);
				return mos.Name;
			}
		}

		/// <summary>
		/// Returns null when no object could be fetched. The cast throws if the object is not an
		/// ISymbolConfigObject.
		/// </summary>
		internal ISymbolConfigObject GetSymbolConfigObject(bool bToModify)
		{
			IMetaObject metaObj = null;
			if (bToModify)
			{
				metaObj = GetObjectToModify();
			}
			else
			{
				metaObj = GetObjectToRead();
			}
			if (metaObj is null)
			{
				return null;
			}
			return (ISymbolConfigObject)metaObj.Object;
		}

        #region Toolbar handling
        
		/// <summary>
		/// Requires the parent application to be logged in and its language model up to date. A
		/// download happens only when the configuration itself is out of date; otherwise the user
		/// is told nothing changed. Any exception ends in one generic error prompt.
		/// </summary>
		private void _bDownloadConfig_Click(object sender, EventArgs e)
		{
			try
			{
				IObjectManager objMgr = SystemInstances.ObjectMgr;
				IOnlineManager onlineMgr = SystemInstances.OnlineMgr;
				ILanguageModelManager langModelMgr = SystemInstances.LanguageModelMgr;
				IMetaObject metaObj = this.GetObjectToRead();
				IOnlineApplicationObject2 onlineApplObj = metaObj.Object as IOnlineApplicationObject2;

				IOnlineApplication onlineAppl = onlineMgr.GetApplication(onlineApplObj.ParentApplicationGuid);
				if (onlineAppl is null || !onlineAppl.IsLoggedIn)
				{
					SystemInstances.Engine.MessageService.Prompt(Strings.ErrText_AppNotOnline, PromptChoice.OK, PromptResult.OK);
					return;
				}

				bool bTestParam = false;
				if (!langModelMgr.IsUpToDate(onlineApplObj.ParentApplicationGuid, out bTestParam))
				{
					SystemInstances.Engine.MessageService.Prompt(Strings.ErrText_AppNotUpToDate, PromptChoice.OK, PromptResult.OK);
					return;
				}
				if (!langModelMgr.IsUpToDate(_objectGuid, out bTestParam))
				{
					// The result is unused; the call only makes sure the object is loaded and
					// cached.
					this.GetSymbolConfigObject(false);
					IOnlineApplication onlineConfiguration = onlineMgr.GetApplication(_objectGuid);
					if (onlineConfiguration is not null)
					{
						// A login made here is undone in the finally block, so a failing download
						// does not leave the configuration logged in.
						bool bLoggedInHere = false;
						if (!onlineConfiguration.IsLoggedIn)
						{
							onlineConfiguration.Login(false);
							bLoggedInHere = true;
						}
						try
						{
							onlineConfiguration.Download(false);
						}
						finally
						{
							if (bLoggedInHere)
							{
								onlineConfiguration.Logout();
							}
						}
					}
				}
				else
				{
					SystemInstances.Engine.MessageService.Prompt(Strings.ErrText_SymbolConfigNoChange, PromptChoice.OK, PromptResult.OK);
				}
			}
			catch (Exception)
			{
				SystemInstances.Engine.MessageService.Prompt(Strings.ErrText_Exception, PromptChoice.OK, PromptResult.OK);
			}
		}
		/// <summary>
		/// Returns early when the menu state already matches the object, which keeps the
		/// programmatic Checked assignment in OnLoad from creating an undo step.
		/// </summary>
		private void _cbEnableCommentsInXML_CheckedChanged(object sender, EventArgs e)
		{
			bool foundValue = false;
			var oc = GetSymbolConfigObject(false) as ISymbolConfigObject5;
			if (oc is not null)
			{
				foundValue = oc.ExportCommentsInXML;
			}
			var checkValue = _includeCommentsDuringExportToolStripMenuItem.Checked;
			if (checkValue == foundValue)
			{
				return;
			}
			PerformSetExportXmlCommentsOperation hlp = new PerformSetExportXmlCommentsOperation(this, checkValue, foundValue);
			try
			{
				// Redo applies the change first; only when it succeeds is the operation added to
				// the undo stack.
				hlp.Redo();
				this.PouModel.UndoManager.AddAction(hlp);
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		/// <summary>
		/// Compiles the parent of the symbol configuration; GetObjectToRead has just filled
		/// _metaObject, which supplies that parent guid.
		/// </summary>
		private void _BuildToolStripButton_Click(object sender, EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				IMetaObject metaObj = GetObjectToRead();
				if (metaObj is not null)
				{
					SystemInstances.LanguageModelMgr.Compile(_metaObject.ParentObjectGuid);
				}
			}
			catch (Exception ex)
			{
				Common.ErrorMessage(ex);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

        #endregion
		/// <summary>
		/// Setting Checked raises the CheckedChanged handlers below, which write the same values
		/// back to OptionsHelper and the model.
		/// </summary>
		private void RefreshViewButtons()
		{
			_showUnconfiguredFromProjectToolStripButton.Checked = _pouModel.ShowUnusedFromProject;
			_showWithLibsToolStripMenuItem.Checked = _pouModel.ShowUnusedFromLibs;
			_symbolsExportedViaAttributeToolStripMenuItem.Checked = _pouModel.ShowAttributeExported;
		}

		/// <summary>
		/// Clicks are ignored unless they use the left button and the language model is up to date,
		/// so checks cannot change on stale data.
		/// </summary>
		private void OnTreeTableViewMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			if (!_pouModel.LanguageModelUpToDate)
			{
				return;
			}
			var nodeMouseDown = _treeTableView.GetNodeAt(e.X, e.Y);
			var abstractNode = _treeTableView.GetModelNode(nodeMouseDown) as AbstractSymbolConfigTreeTableNode;
			if (abstractNode is null)
			{
				return;
			}

			if (abstractNode.CheckBoxEnabled)
			{
				// The check box is taken as the first 20 pixels of the first column's hit area;
				// with bounds starting at X = 40, clicks from 40 to 59 count.
				Rectangle nodeRect = nodeMouseDown.GetBounds(0, CellBoundsPortion.HitArea);
				Rectangle checkBoxRect = new Rectangle(nodeRect.X, nodeRect.Y, 20, nodeRect.Height);
				if (checkBoxRect.Contains(e.X, e.Y))
				{
					try
					{
						_treeTableView.BeginUpdate();
						this.Cursor = Cursors.WaitCursor;
						// Without a modifiable object the click is dropped; the finally block
						// still restores the cursor and ends the update.
						if (GetObjectToModify() is null)
						{
							return;
						}

						// The clicked node decides the new state. If that node is part of the
						// selection, the state goes to every selected node; otherwise only to the
						// clicked one.
						var newCheckState = abstractNode.HandleCheckBoxClick();
						LList<AbstractSymbolConfigTreeTableNode> selectedNodes = new LList<AbstractSymbolConfigTreeTableNode>();
						if (nodeMouseDown.Selected)
						{
							foreach (TreeTableViewNode node in _treeTableView.SelectedNodes)
							{
								var absNode = _treeTableView.GetModelNode(node) as AbstractSymbolConfigTreeTableNode;
								if (absNode is not null)
								{
									selectedNodes.Add(absNode);
								}
							}
						}
						else
						{
							selectedNodes.Add(abstractNode);
						}
						_pouModel.SetCheckStateAction(selectedNodes, newCheckState);
					}
					catch (Exception ex)
					{
						Common.ErrorMessage(ex);
					}
					finally
					{
						Cursor = Cursors.Default;
						_treeTableView.EndUpdate();
					}
				}				
			}
			if (abstractNode is SymbolConfigVariableTreeTableNode)
			{
				SymbolConfigVariableTreeTableNode symConfigNode = abstractNode as SymbolConfigVariableTreeTableNode;
				// Clicking inside the type column of a variable whose type has details opens the
				// type editor dialog.
				if (symConfigNode.TypeHasDetails)
				{
					// Check for mouse cursor inside the type display cell
					Rectangle rectTypeCell = nodeMouseDown.GetBounds(SymbolConfigEditorBaseModel.TypeInfoColumnIndex, CellBoundsPortion.HitArea);
					if (rectTypeCell.Contains(e.X, e.Y))
					{
						// The dialog works on this editor's type model, and only an OK result
						// writes its changes back into that model.
						using var editor = new SymbolConfigTypeEditor(symConfigNode, this.TypeModel, this);
						if (editor.ShowDialog(this) == DialogResult.OK)
						{
							editor.SaveResultToTypeTreeModel();
						}
					}
				}
			}
		}

		#region Properties

		internal SymbolConfigEditorBaseModel PouModel
		{
			get { return this._pouModel; }
		}

		internal SymbolConfigTypeTreeModel TypeModel
		{
			get { return this._typeModel; }
		}

		internal TreeTableView TreeTableView
		{
			get { return _treeTableView; }
		}
		#endregion

		#region Design Code
		/// <summary>
		/// Each view option is persisted to OptionsHelper first, then all three flags are reapplied
		/// to the POU model.
		/// </summary>
		private void _showUnconfiguredFromProjectToolStripButton_CheckedChanged(object sender, EventArgs e)
		{
			OptionsHelper.ShowAll = _showUnconfiguredFromProjectToolStripButton.Checked;
			_pouModel.SetShowFlags(OptionsHelper.ShowLibraries, OptionsHelper.ShowAll, OptionsHelper.ShowAttributeExported);
		}

		private void _showWithLibsToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
		{
			OptionsHelper.ShowLibraries = _showWithLibsToolStripMenuItem.Checked;
			_pouModel.SetShowFlags(OptionsHelper.ShowLibraries, OptionsHelper.ShowAll, OptionsHelper.ShowAttributeExported);
		}

		private void _symbolsExportedViaAttributeToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
		{
			OptionsHelper.ShowAttributeExported = _symbolsExportedViaAttributeToolStripMenuItem.Checked;
			_pouModel.SetShowFlags(OptionsHelper.ShowLibraries, OptionsHelper.ShowAll, OptionsHelper.ShowAttributeExported);
		}

		internal void ExpandAll()
		{
			_treeTableView.ExpandAll();
		}
		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components = null;
		private Label _lblDownloadHint;
		private Button _lblRefreshHint;
		private TreeTableView _treeTableView;
		private ToolStrip _topToolStrip;
		private ToolStripButton _downloadToolStripButton;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripDropDownButton _viewToolStripButton;
		private ToolStripMenuItem _showWithLibsToolStripMenuItem;
		private ToolStripMenuItem _showUnconfiguredFromProjectToolStripButton;
		private ToolStripDropDownButton _settingsToolStripDropDownButton1;
		internal ToolStripMenuItem _includeCommentsDuringExportToolStripMenuItem;
		internal Button _compileContextErrorMessageLabel;
		private ToolStripButton _BuildToolStripButton;
		private ToolStripMenuItem _symbolsExportedViaAttributeToolStripMenuItem;

		/// <summary>
		/// Disposes the designer components; the models are disposed by the Disposed handler
		/// instead.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. CheckOnClick on the menu items makes a click toggle Checked and raise
		/// the CheckedChanged handlers. MouseDown on the tree table drives both check-box toggling
		/// and the type editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymbolConfigEditor));
			this._lblRefreshHint = new Button();
			this._lblDownloadHint = new Label();
			this._treeTableView = new TreeTableView();
			this._topToolStrip = new ToolStrip();
			this._viewToolStripButton = new ToolStripDropDownButton();
			this._showUnconfiguredFromProjectToolStripButton = new ToolStripMenuItem();
			this._showWithLibsToolStripMenuItem = new ToolStripMenuItem();
			this._symbolsExportedViaAttributeToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this._BuildToolStripButton = new ToolStripButton();
			this._downloadToolStripButton = new ToolStripButton();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this._settingsToolStripDropDownButton1 = new ToolStripDropDownButton();
			this._includeCommentsDuringExportToolStripMenuItem = new ToolStripMenuItem();
			this._compileContextErrorMessageLabel = new Button();
			this._topToolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// _lblRefreshHint
			// 
			resources.ApplyResources(this._lblRefreshHint, "_lblRefreshHint");
			this._lblRefreshHint.BackColor = SystemColors.Control;
			this._lblRefreshHint.FlatAppearance.BorderSize = 0;
			this._lblRefreshHint.Image = Strings.Warning;
			this._lblRefreshHint.Name = "_lblRefreshHint";
			this._lblRefreshHint.UseVisualStyleBackColor = false;
			// 
			// _lblDownloadHint
			// 
			resources.ApplyResources(this._lblDownloadHint, "_lblDownloadHint");
			this._lblDownloadHint.Name = "_lblDownloadHint";
			// 
			// _treeTableView
			// 
			((Control)this._treeTableView).BackColor = SystemColors.Window;
			this._treeTableView.BorderStyle = BorderStyle.Fixed3D;
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.ForceFocusOnClick = true;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = true;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = true;
			((Control)this._treeTableView).Name = "_treeTableView";
			this._treeTableView.NoSearchStrings = false;
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = true;
			this._treeTableView.ShowPlusMinus = true;
			this._treeTableView.ShowRootLines = true;
			this._treeTableView.ToggleOnDblClk = false;
			((Control)this._treeTableView).MouseDown += new MouseEventHandler(this.OnTreeTableViewMouseDown);
			// 
			// _topToolStrip
			// 
			this._topToolStrip.Items.AddRange(new ToolStripItem[] {
				this._viewToolStripButton,
				this.toolStripSeparator1,
				this._BuildToolStripButton,
				this._downloadToolStripButton,
				this.toolStripSeparator2,
				this._settingsToolStripDropDownButton1});
			resources.ApplyResources(this._topToolStrip, "_topToolStrip");
			this._topToolStrip.Name = "_topToolStrip";
			// 
			// _viewToolStripButton
			// 
			this._viewToolStripButton.DropDownItems.AddRange(new ToolStripItem[] {
				this._showUnconfiguredFromProjectToolStripButton,
				this._showWithLibsToolStripMenuItem,
				this._symbolsExportedViaAttributeToolStripMenuItem});
			this._viewToolStripButton.Image = Strings.ShowAll;
			resources.ApplyResources(this._viewToolStripButton, "_viewToolStripButton");
			this._viewToolStripButton.Name = "_viewToolStripButton";
			// 
			// _showUnconfiguredFromProjectToolStripButton
			// 
			this._showUnconfiguredFromProjectToolStripButton.CheckOnClick = true;
			this._showUnconfiguredFromProjectToolStripButton.Image = Strings.Checkbox_Indeterminate;
			this._showUnconfiguredFromProjectToolStripButton.Name = "_showUnconfiguredFromProjectToolStripButton";
			resources.ApplyResources(this._showUnconfiguredFromProjectToolStripButton, "_showUnconfiguredFromProjectToolStripButton");
			this._showUnconfiguredFromProjectToolStripButton.CheckedChanged += new EventHandler(this._showUnconfiguredFromProjectToolStripButton_CheckedChanged);
			// 
			// _showWithLibsToolStripMenuItem
			// 
			this._showWithLibsToolStripMenuItem.CheckOnClick = true;
			this._showWithLibsToolStripMenuItem.Image = Strings.LibManEditorSmall;
			this._showWithLibsToolStripMenuItem.Name = "_showWithLibsToolStripMenuItem";
			resources.ApplyResources(this._showWithLibsToolStripMenuItem, "_showWithLibsToolStripMenuItem");
			this._showWithLibsToolStripMenuItem.CheckedChanged += new EventHandler(this._showWithLibsToolStripMenuItem_CheckedChanged);
			// 
			// _symbolsExportedViaAttributeToolStripMenuItem
			// 
			this._symbolsExportedViaAttributeToolStripMenuItem.CheckOnClick = true;
			this._symbolsExportedViaAttributeToolStripMenuItem.Image = Strings.Attribute;
			this._symbolsExportedViaAttributeToolStripMenuItem.Name = "_symbolsExportedViaAttributeToolStripMenuItem";
			resources.ApplyResources(this._symbolsExportedViaAttributeToolStripMenuItem, "_symbolsExportedViaAttributeToolStripMenuItem");
			this._symbolsExportedViaAttributeToolStripMenuItem.CheckedChanged += new EventHandler(this._symbolsExportedViaAttributeToolStripMenuItem_CheckedChanged);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// _BuildToolStripButton
			// 
			this._BuildToolStripButton.Image = Strings.Build;
			resources.ApplyResources(this._BuildToolStripButton, "_BuildToolStripButton");
			this._BuildToolStripButton.Name = "_BuildToolStripButton";
			this._BuildToolStripButton.Click += new EventHandler(this._BuildToolStripButton_Click);
			// 
			// _downloadToolStripButton
			// 
			this._downloadToolStripButton.Image = Strings.Download;
			resources.ApplyResources(this._downloadToolStripButton, "_downloadToolStripButton");
			this._downloadToolStripButton.Name = "_downloadToolStripButton";
			this._downloadToolStripButton.Click += new EventHandler(this._bDownloadConfig_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// _settingsToolStripDropDownButton1
			// 
			this._settingsToolStripDropDownButton1.DropDownItems.AddRange(new ToolStripItem[] {
				this._includeCommentsDuringExportToolStripMenuItem});
			this._settingsToolStripDropDownButton1.Image = Strings.PropertiesSmall;
			resources.ApplyResources(this._settingsToolStripDropDownButton1, "_settingsToolStripDropDownButton1");
			this._settingsToolStripDropDownButton1.Name = "_settingsToolStripDropDownButton1";
			// 
			// _includeCommentsDuringExportToolStripMenuItem
			// 
			this._includeCommentsDuringExportToolStripMenuItem.AutoToolTip = true;
			this._includeCommentsDuringExportToolStripMenuItem.CheckOnClick = true;
			this._includeCommentsDuringExportToolStripMenuItem.Image = Strings.XmlComment;
			this._includeCommentsDuringExportToolStripMenuItem.Name = "_includeCommentsDuringExportToolStripMenuItem";
			resources.ApplyResources(this._includeCommentsDuringExportToolStripMenuItem, "_includeCommentsDuringExportToolStripMenuItem");
			this._includeCommentsDuringExportToolStripMenuItem.CheckedChanged += new EventHandler(this._cbEnableCommentsInXML_CheckedChanged);
			// 
			// _compileContextErrorMessageLabel
			// 
			this._compileContextErrorMessageLabel.AutoEllipsis = true;
			resources.ApplyResources(this._compileContextErrorMessageLabel, "_compileContextErrorMessageLabel");
			this._compileContextErrorMessageLabel.BackColor = SystemColors.Control;
			this._compileContextErrorMessageLabel.Cursor = Cursors.Default;
			this._compileContextErrorMessageLabel.FlatAppearance.BorderSize = 0;
			this._compileContextErrorMessageLabel.Image = Strings.Warning;
			this._compileContextErrorMessageLabel.Name = "_compileContextErrorMessageLabel";
			this._compileContextErrorMessageLabel.UseVisualStyleBackColor = false;
			// 
			// SymbolConfigEditor
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this._treeTableView);
			this.Controls.Add(this._lblDownloadHint);
			this.Controls.Add(this._lblRefreshHint);
			this.Controls.Add(this._compileContextErrorMessageLabel);
			this.Controls.Add(this._topToolStrip);
			this.Name = "SymbolConfigEditor";
			this._topToolStrip.ResumeLayout(false);
			this._topToolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
