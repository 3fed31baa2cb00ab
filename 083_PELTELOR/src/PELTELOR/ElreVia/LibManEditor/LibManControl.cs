/*
 * Implements a WinForms editor for one library-manager object of a project: a tree of referenced
 * libraries on top, a contents pane below, a tool strip, and optional extension tabs. The object
 * is fetched lazily through GetObjectToRead or GetObjectToModify and cached in _metaObject, and
 * the ItemContentChanged handler follows whichever instance is cached. Edits from dialogs, the
 * clipboard and tool buttons are wrapped in undoable action objects run by ExecuteAndRecordAction;
 * those actions call back into the internal Do* methods, which change the object, update the tree
 * model and call Save. Save writes the object back and then rereads it, so after a successful save
 * the cache holds a read-only instance again. SetObject has to run before Save or Reload, because
 * it fills the extension array that both of them iterate.
 */
using PELTELOR.ElreVia.Core.Commands;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using TabControl = System.Windows.Forms.TabControl;
using TabPage = System.Windows.Forms.TabPage;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Editor control that combines the library tree, the contents pane and any extension pages,
	/// and answers the editor-view, library-editor and printing interfaces for the frame.
	/// </summary>
	[ AssociatedOnlineHelpTopic("core.libmaneditor.editor.chm::/editor_window.htm") ]
	public class LibManControl : UserControl, ILibManEditor2, IPrintable
	{
		#region Constructor

		/// <summary>
		/// InitializeComponent has to run first, because every later line uses controls it creates.
		/// The tree model is created here but is only attached to the tree in OnLoad. The contents
		/// control gets LibManItemProvider as a callback, so it pulls the single selected item on
		/// demand. The undo manager comes from the component manager by GUID and is kept for the
		/// control's lifetime.
		/// </summary>
		public LibManControl()
		{
			InitializeComponent();
			_toolStrip.Renderer = new PELTELOR.ElreVia.Controls.Common.ProfessionalToolStripRenderer();
			_libraryTreeModel = new LibraryTreeModel(this);
			_contentsControl.Initialize(true, LibManItemProvider, this);
			_undoMgr = (IUndoManager)ComponentManager.Singleton.CreateInstance(GUID_UNDOMANAGER);
			Debug.Assert(_undoMgr != null);
		} 

		#endregion

		#region Equals, GetHashCode

		/// <summary>
		/// Two editor controls are equal when they edit the same object GUID in the same project
		/// handle. The button handlers rely on this to test whether the frame's front editor view
		/// is this editor.
		/// </summary>
		public override bool Equals(object obj)
		{
			LibManControl other = obj as LibManControl;

			return other != null && ProjectHandle == other.ProjectHandle && ObjectGuid == other.ObjectGuid;
		}

		/// <summary>
		/// XOR of the two hashes keeps this consistent with Equals, which compares exactly these
		/// two values.
		/// </summary>
		public override int GetHashCode()
		{
			return ProjectHandle.GetHashCode() ^ ObjectGuid.GetHashCode();
		}
		
		#endregion

		#region IsLibraryTreeFocused

		/// <summary>
		/// ContainsFocus is also true when a child control or in-place editor of the tree holds the
		/// focus.
		/// </summary>
		public bool IsLibraryTreeFocused
		{
			get { return _libraryTree.ContainsFocus; }
		}

		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#endregion

		#region Event Handler

		#region OnLoad

		/// <summary>
		/// The repository button and its separator follow the global flag. The model is attached
		/// only once the control loads, so the tree fills here and not in the constructor.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			_repositoryButton.Visible = Common.EnableRepositoryDialog;
			_repositorySeparator.Visible = Common.EnableRepositoryDialog;
			_libraryTree.Model = _libraryTreeModel;
			// The Name column fits its libraries (under Mono it kept a fixed width that cut their names).
			_libraryTree.AdjustColumnWidth(0, true);
		}// OnLoad

		#endregion

		// Execute action and record it with undo manager. Nodes selection initiated by the action
		// will be saved and recorded too.
		// If action creates nested (child) actions they should be added and commited
		// before the action itself, so that during undo main action will be undone first and then
		// child actions that can reference the state of main action.
		private long[] ExecuteAndRecordAction(IUndoableAction action)
		{
			// Tree redraw is suspended and a compound undo action is opened for the whole step, so
			// that anything recorded while the action runs is grouped with it.
			try
			{
				_libraryTree.BeginUpdate();
				_undoMgr.BeginCompoundAction(string.Empty);
				Debug.Assert(action != null);
				// Redo performs the first execution of the action. Its result is cast with "as",
				// so any result that is not a long[] of item ids becomes null, and
				// SetSelectedNodes then simply clears the selection.
				long[] selection = action.Redo() as long[];
				// The action is registered only after Redo returns; if Redo throws, nothing is
				// recorded, but the finally block still closes the compound action and the tree
				// update.
				_undoMgr.AddAction(action);
				SetSelectedNodes(selection);
				return selection;
			}
			finally
			{
				// Closing happens in finally so an exception can't leave the undo manager inside a
				// compound action or the tree frozen.
				_undoMgr.EndCompoundAction();
				_libraryTree.EndUpdate();
			}
		}

		#region InitializeComponent

		/// <summary>
		/// Designer layout. Captions, sizes and docking come from the resource file. The tree's
		/// SelectionChanged and MouseUp events and each tool button's Click event are wired to
		/// handlers here, and the tool strip order follows the AddRange array.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibManControl));
			this._propertiesSeparator = new System.Windows.Forms.ToolStripSeparator();
			this._placeholdersSeparator = new System.Windows.Forms.ToolStripSeparator();
			this._repositorySeparator = new System.Windows.Forms.ToolStripSeparator();
			this._libraryTree = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._topPanel = new System.Windows.Forms.Panel();
			this._toolStrip = new System.Windows.Forms.ToolStrip();
			this._addButton = new System.Windows.Forms.ToolStripButton();
			this._deleteButton = new System.Windows.Forms.ToolStripButton();
			this._propertiesButton = new System.Windows.Forms.ToolStripButton();
			this._detailsButton = new System.Windows.Forms.ToolStripButton();
			this._tryToReloadButton = new System.Windows.Forms.ToolStripButton();
			this._placeholdersButton = new System.Windows.Forms.ToolStripButton();
			this._repositoryButton = new System.Windows.Forms.ToolStripButton();
			this._horzSplitter = new System.Windows.Forms.Splitter();
			this._contentsControl = new PELTELOR.ElreVia.LibManEditor.LibraryContentsControl();
			this._topPanel.SuspendLayout();
			this._toolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// _propertiesSeparator
			// 
			this._propertiesSeparator.Name = "_propertiesSeparator";
			resources.ApplyResources(this._propertiesSeparator, "_propertiesSeparator");
			// 
			// _placeholdersSeparator
			// 
			this._placeholdersSeparator.Name = "_placeholdersSeparator";
			resources.ApplyResources(this._placeholdersSeparator, "_placeholdersSeparator");
			// 
			// _repositorySeparator
			// 
			this._repositorySeparator.Name = "_repositorySeparator";
			resources.ApplyResources(this._repositorySeparator, "_repositorySeparator");
			// 
			// _libraryTree
			// 
			this._libraryTree.BackColor = System.Drawing.SystemColors.Window;
			this._libraryTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this._libraryTree, "_libraryTree");
			this._libraryTree.DoNotShrinkColumnsAutomatically = false;
			this._libraryTree.ForceFocusOnClick = false;
			this._libraryTree.GridLines = false;
			this._libraryTree.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._libraryTree.HideSelection = false;
			this._libraryTree.ImmediateEdit = false;
			this._libraryTree.Indent = 20;
			this._libraryTree.KeepColumnWidthsAdjusted = true;
			this._libraryTree.Model = null;
			this._libraryTree.MultiSelect = true;
			this._libraryTree.Name = "_libraryTree";
			this._libraryTree.OpenEditOnDblClk = false;
			this._libraryTree.ReadOnly = false;
			this._libraryTree.Scrollable = true;
			this._libraryTree.ShowLines = true;
			this._libraryTree.ShowPlusMinus = true;
			this._libraryTree.ShowRootLines = true;
			this._libraryTree.ToggleOnDblClk = false;
			this._libraryTree.SelectionChanged += new System.EventHandler(this.OnLibraryTreeSelectionChanged);
			this._libraryTree.MouseUp += new MouseEventHandler(this.OnLibraryTreeMouseUp);
			// 
			// _topPanel
			// 
			this._topPanel.Controls.Add(this._libraryTree);
			this._topPanel.Controls.Add(this._toolStrip);
			resources.ApplyResources(this._topPanel, "_topPanel");
			this._topPanel.Name = "_topPanel";
			// 
			// _toolStrip
			// 
			this._toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this._toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._addButton,
            this._deleteButton,
            this._propertiesSeparator,
            this._propertiesButton,
            this._detailsButton,
            this._tryToReloadButton,
            this._placeholdersSeparator,
            this._placeholdersButton,
            this._repositorySeparator,
            this._repositoryButton});
			resources.ApplyResources(this._toolStrip, "_toolStrip");
			this._toolStrip.Name = "_toolStrip";
			// 
			// _addButton
			// 
			this._addButton.Image = Strings.AddLibrary;
			resources.ApplyResources(this._addButton, "_addButton");
			this._addButton.Name = "_addButton";
			this._addButton.Click += new System.EventHandler(this.OnAddButtonClick);
			// 
			// _deleteButton
			// 
			this._deleteButton.Image = Strings.Delete;
			resources.ApplyResources(this._deleteButton, "_deleteButton");
			this._deleteButton.Name = "_deleteButton";
			this._deleteButton.Click += new System.EventHandler(this.OnDeleteButtonClick);
			// 
			// _propertiesButton
			// 
			this._propertiesButton.Image = Strings.Properties;
			resources.ApplyResources(this._propertiesButton, "_propertiesButton");
			this._propertiesButton.Name = "_propertiesButton";
			this._propertiesButton.Click += new System.EventHandler(this.OnPropertiesButtonClick);
			// 
			// _detailsButton
			// 
			this._detailsButton.Image = Strings.Details;
			resources.ApplyResources(this._detailsButton, "_detailsButton");
			this._detailsButton.Name = "_detailsButton";
			this._detailsButton.Click += new System.EventHandler(this.OnDetailsButtonClick);
			// 
			// _tryToReloadButton
			// 
			resources.ApplyResources(this._tryToReloadButton, "_tryToReloadButton");
			this._tryToReloadButton.Name = "_tryToReloadButton";
			this._tryToReloadButton.Click += new System.EventHandler(this.OnTryToReloadButtonClick);
			// 
			// _placeholdersButton
			// 
			this._placeholdersButton.Image = Strings.Placeholders;
			resources.ApplyResources(this._placeholdersButton, "_placeholdersButton");
			this._placeholdersButton.Name = "_placeholdersButton";
			this._placeholdersButton.Click += new System.EventHandler(this.OnPlaceholdersButtonClick);
			// 
			// _repositoryButton
			// 
			this._repositoryButton.Image = Strings.LibManEditorSmall;
			resources.ApplyResources(this._repositoryButton, "_repositoryButton");
			this._repositoryButton.Name = "_repositoryButton";
			this._repositoryButton.Click += new System.EventHandler(this.OnRepositoryButtonClick);
			// 
			// _horzSplitter
			// 
			resources.ApplyResources(this._horzSplitter, "_horzSplitter");
			this._horzSplitter.Name = "_horzSplitter";
			this._horzSplitter.TabStop = false;
			// 
			// _contentsControl
			// 
			resources.ApplyResources(this._contentsControl, "_contentsControl");
			this._contentsControl.Name = "_contentsControl";
			// 
			// LibManControl
			// 
			this.Controls.Add(this._contentsControl);
			this.Controls.Add(this._horzSplitter);
			this.Controls.Add(this._topPanel);
			resources.ApplyResources(this, "$this");
			this.Name = "LibManControl";
			this._topPanel.ResumeLayout(false);
			this._topPanel.PerformLayout();
			this._toolStrip.ResumeLayout(false);
			this._toolStrip.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
		#region ILibManEditor2 Members

		/// <summary>
		/// Returns whatever is cached, which may be the modifiable instance if one was fetched
		/// earlier. Only on an empty cache is a read copy fetched and the content-changed handler
		/// attached to it.
		/// </summary>
		public IMetaObject GetObjectToRead()
		{
			// upon read-only request, do not call IsToModify to prevent from noting changes
			if(_metaObject == null)
			{
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
				Debug.Assert(_metaObject != null);
				AttachEventHandlers((ILibManObject)_metaObject.Object);
			}
			return _metaObject;
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		/// <summary>
		/// Detaching before the cache is cleared keeps the old instance from calling back into this
		/// control. The undo history is cleared, so steps recorded before the reload can no longer
		/// be undone. Extensions reload after the tree, and the final call refreshes the tool
		/// buttons for the new state.
		/// </summary>
		public void Reload()
		{
			if(_metaObject != null)
				DetachEventHandlers((ILibManObject)_metaObject.Object);
			_metaObject = null;
			_libraryTreeModel.Reload();
			_libraryTree.AdjustColumnWidth(0, true);
			_undoMgr.Clear();
			// let extensions rely on updated library
			foreach(ILibManEditorExtension extension in _extensions)
				extension.Reload();
			OnLibraryTreeSelectionChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Switching objects detaches from the previous cached instance and empties the cache, so
		/// the next access fetches from the new handle and GUID. Extensions are created afresh on
		/// every call from the plug-in cache; any that fails to instantiate is skipped silently.
		/// </summary>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			if(_metaObject != null)
				DetachEventHandlers((ILibManObject)_metaObject.Object);
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			// initialize lazy members
			_metaObject = null;
			LList<ILibManEditorExtension> exts = new LList<ILibManEditorExtension>();
			foreach(Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ILibManEditorExtension).FullName, null))
			{
				try
				{
					ILibManEditorExtension ext = (ILibManEditorExtension)ComponentManager.Singleton.CreateInstance(guid);
					exts.Add(ext);
				}
				catch
				{ /* ignore ext and try next */ }
			}
			_extensions = exts.ToArray();
			// initialize tab pages
			LList<ILibManEditorExtensionPage> pages = new LList<ILibManEditorExtensionPage>();
			foreach(ILibManEditorExtension ext in _extensions)
			{
				// Each extension is initialized with this editor before its pages are read; an
				// extension that returns null pages contributes no tab.
				ext.Initialize(this);
				ILibManEditorExtensionPage[] extPages = ext.Pages;
				if(extPages != null)
					pages.AddRange(extPages);
			}
			// Only when at least one page exists does the layout change: the existing controls
			// move into a first "Libraries" tab and each extension page gets its own tab.
			if(pages.Count > 0)
			{
				TabControl tabs = new TabControl();
				TabPage tab = new TabPage(Strings.Libraries);
				// The null Tag is how SelectedExtensionPageIdentifier recognises the main page,
				// both when reading the selected tab and when selecting it by a null value.
				tab.Tag = null; // indicates main page
				tabs.TabPages.Add(tab);
				// RemoveAt(i--) keeps the index at 0, so each pass takes the current first
				// control. With three controls: i=0 removes the first, i becomes -1, the loop
				// increments it back to 0, and so on until Controls is empty, preserving their
				// order inside the tab.
				for(int i = 0; i < Controls.Count; i++)
				{
					Control ctrl = Controls[i];
					Controls.RemoveAt(i--);
					tab.Controls.Add(ctrl);
				}
				tabs.Dock = DockStyle.Fill;
				// After the loop Controls is empty, so the TabControl becomes Controls[0], which
				// is the position SelectedExtensionPageIdentifier inspects.
				Controls.Add(tabs);
				foreach(ILibManEditorExtensionPage page in pages)
				{
					tab = new TabPage(page.Caption);
					tab.Tag = page;
					Control extCtrl = page.Control;
					extCtrl.Dock = DockStyle.Fill;
					tab.Controls.Add(extCtrl);
					tabs.TabPages.Add(tab);
				}
			}
		}

		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		/// <summary>
		/// Extensions always save first, whether or not the library object changed. The library
		/// object is written only when a modifiable instance is cached.
		/// </summary>
		public void Save(bool bCommit)
		{
			foreach(ILibManEditorExtension ext in _extensions)
				ext.Save(bCommit);
			if(_metaObject != null && _metaObject.IsToModify)
			{
				// check if our lib manager is currently modified by IUndoManager, so that we don't save temporarily
				if(_undoMgr.InCompoundAction) return;
				// deactivate event handlers; after the set operation the lib gets reloaded (see SetObject)!
				// (otherwise eventhandlers are created for views of the old configuration!)
				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
				DetachEventHandlers((ILibManObject)_metaObject.Object);
				_metaObject = null;
				// Rereading right after SetObject leaves a fresh read-only instance with its
				// handler attached, so the next edit must fetch a modifiable one again.
				GetObjectToRead();
			}
		}
		
		/// <summary>
		/// A modifiable instance is fetched whenever the cache is empty or read-only, and the
		/// handler is moved from the old instance to the new one. Any exception is swallowed and
		/// reported as null, which is why every caller of GetLibManObject(true) checks for null.
		/// </summary>
		public IMetaObject GetObjectToModify()
		{
			try
			{
				if(_metaObject == null || !_metaObject.IsToModify) // if undo manager modifies this object, it gets a new state -> be prepared!
				{
					if(_metaObject != null)
						DetachEventHandlers((ILibManObject)_metaObject.Object);
					_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
					Debug.Assert(_metaObject != null);
					AttachEventHandlers((ILibManObject)_metaObject.Object);
				}
				return _metaObject;
			}
			catch
			{
				return null;
			}
		}
		#endregion

		#region IEditor Members
		
		public int ComparePositions(long nPosition1, long nPosition2)
		{
			// not meaningful
			return 0;
		}
		
		/// <summary>
		/// The editor has no text positions, so the selection is always reported as position -1
		/// with length 0.
		/// </summary>
		public void GetSelection(out long nPosition, out int nLength)
		{
			nPosition = -1;
			nLength = 0;
		}
		
		public void Select(long nPosition, int nLength)
		{
			// not meaningful
		}
		
		public void UnmarkAll(object tag)
		{
			// not meaningful
		}

		public IEditor Editor
		{
			get { return this; }
		}
		
		public void Mark(long nPosition, int nLength, object tag)
		{
			// not meaningful
		}

		#endregion
		#region IEditorView Members

		/// <summary>
		/// The contents control answers first; only when it declines are the library tree's own
		/// undo, redo and clipboard states consulted. Any other command GUID, including select-all,
		/// yields false.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			if (_contentsControl.CanExecuteStandardCommand(commandGuid))
				return true;

			if (commandGuid == GUID_EDITUNDO)
				return CanUndo;
			if (commandGuid == GUID_EDITREDO)
				return CanRedo;
			if (commandGuid == GUID_EDITCUT)
				return CanCut;
			if (commandGuid == GUID_EDITCOPY)
				return CanCopy;
			if (commandGuid == GUID_EDITPASTE)
				return CanPaste;
			if (commandGuid == GUID_EDITDELETE)
				return CanDelete;
			return false;
		}

		/// <summary>
		/// A new array is built on each call, with the library tree first and then the panes of the
		/// contents control.
		/// </summary>
		public Control[] Panes
		{
			get
			{
				LList<Control> panes = new LList<Control>();
				panes.Add(_libraryTree);
				panes.AddRange(_contentsControl.Panes);
				return panes.ToArray();
			}
		}
		
		public Control Control
		{
			get { return this; }
		}

		public Icon LargeIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.LibManEditor.Resources.LibManEditorLarge.ico"); }
		}

		public string Description
		{
			get { return SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid); }
		}

		/// <summary>
		/// The caption is the object's name taken from its stub, so it does not need the full
		/// object to be loaded.
		/// </summary>
		public string Caption
		{
			get { return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name; }
		}

		public DockingPosition DefaultDockingPosition
		{
			get { return DockingPosition.Document; }
		}

		/// <summary>
		/// Same order as CanExecuteStandardCommand: if the contents control handles the command,
		/// the tree commands are skipped. Unknown GUIDs do nothing.
		/// </summary>
		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if (_contentsControl.ExecuteStandardCommand(commandGuid))
				return;

			if (commandGuid == GUID_EDITUNDO)
				Undo();
			else if (commandGuid == GUID_EDITREDO)
				Redo();
			else if (commandGuid == GUID_EDITCUT)
				Cut();
			else if (commandGuid == GUID_EDITCOPY)
				Copy();
			else if (commandGuid == GUID_EDITPASTE)
				Paste();
			else if (commandGuid == GUID_EDITDELETE)
				Delete();
		}
		
		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.LibManEditor.Resources.LibManEditorSmall.ico"); }
		}

		public DockingPosition PossibleDockingPositions
		{
			get { return DockingPosition.Document; }
		}
		#endregion

		#region ILibManEditor Members

		/// <summary>
		/// The action is run and recorded through ExecuteAndRecordAction; the returned ids are
		/// those the action's first execution reported for selection.
		/// </summary>
		public long[] AddManagedLibraries(string[] libraries, string[] namespaces, bool replaceByPlaceholdersIfPossible)
		{
			IUndoableAction action = new AddManagedLibrariesAction(this, libraries, namespaces, replaceByPlaceholdersIfPossible);
			return ExecuteAndRecordAction(action);
		}

		// Called only from the AddManagedLibraryAction!
		internal long DoAddManagedLibrary(long nItemId, string stName, string stNamespace, bool bHideWhenReferencedAsDependency, bool bPublishSymbolsInContainer,
		                                  bool bQualifiedOnly, IDictionary<string, IExpression> parameterValues, bool replaceByPlaceholderIfPossible)
		{
			// A return of -1 means nothing was added: no modifiable object, a declined license
			// prompt, no way to build the item, or a duplicate. Each message is shown to the user
			// before returning.
			if(stName == null) throw new ArgumentNullException("stName");
			ILibManObject lmo = GetLibManObject(true);
			if(lmo == null) return -1;
			ILibManItem item = null;
			// In simplified mode the target settings of the enclosing device are searched for a
			// placeholder covering this library; on success the placeholder item is created and
			// stName switches to its default resolution, which is what the lookup and license
			// check below then use.
			if(Common.EnableSimplifiedLibraryHandling && replaceByPlaceholderIfPossible)
			{
				IMetaObjectStub mos = GetParentDeviceObject();
				IDeviceIdentification dev = mos != null ? GetDeviceIdentification(mos) : null;
				ITargetSettings settings = dev != null ? SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(dev) : null;
				string stPlaceholderName, stDefaultResolution;
				// Because stNamespace is an out argument, this call replaces the caller's
				// namespace on this path whether or not it returns true.
				if(Common.FindPlaceholderForLibrary(settings, stName, out stPlaceholderName, out stDefaultResolution, out stNamespace)
				   && lmo is ILibManObject3)
				{
					stName = stDefaultResolution;
					item = ((ILibManObject3)lmo).CreatePlaceholderLibManItem(stPlaceholderName, stName, nItemId);
				}
			}
			IManagedLibraryRepository repository;
			// A library missing from the repositories only produces an error message here;
			// execution continues, and an object supporting ILibManObject2 can still create the
			// item by name.
			IManagedLibrary lib = Common.ManagedLibraryMgr.FindLibrary(stName, out repository);
			if(lib == null)
			{
				string stMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ManagedLibraryNotFound");
				string stText = string.Format(stMsg, stName);
				SystemInstances.Engine.MessageService.Error(stText);
			}

			// check license
			if(lib is IManagedLibrary3)
			{
				uint licenseId, featureId;
				if(((IManagedLibrary3)lib).GetRequiredLicenseInfo(out licenseId, out featureId) && (! ((IManagedLibrary3)lib).CheckLicense()))
				{
					string stText = string.Format(Strings.LicenseRequiredPromptAdd, stName);
					if(SystemInstances.Engine.MessageService.Prompt(stText, PromptChoice.YesNo, PromptResult.Yes)
					   != PromptResult.Yes)
					{
						return -1;
					}
				}
			}

			// at this point we are sure that either the placeholder creation failed or the lib doesn't need a placeholder
			if(item == null)
			{
				if(lmo is ILibManObject2)
					item = ((ILibManObject2)lmo).CreateManagedLibManItem(stName, nItemId);
				else if(lib != null)
					item = lmo.CreateManagedLibManItem(lib);
				else
					return -1;
			}
			Debug.Assert(item != null);
			// Duplicates are judged by the object's Contains; the user gets a warning and nothing
			// changes.
			if(lmo.Contains(item))
			{
				string stMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ManagedLibraryAlreadyInserted");
				string stText = string.Format(stMsg, stName);
				SystemInstances.Engine.MessageService.Warning(stText);
				return -1;
			}
			
			// A null namespace leaves the item's own default in place.
			if(stNamespace != null)
				item.Namespace = stNamespace;
			if(item is IExtendedLibManItemAttributes)
			{
				((IExtendedLibManItemAttributes)item).HideWhenReferencedAsDependency = bHideWhenReferencedAsDependency;
				((IExtendedLibManItemAttributes)item).PublishSymbolsInContainer = bPublishSymbolsInContainer;
			}
			if(item is IExtendedLibManItemAttributes4)
			{
				((IExtendedLibManItemAttributes4)item).QualifiedOnly = bQualifiedOnly;
			}
			// Each given parameter value is written into the dictionary returned by
			// GetParameterValues, overwriting equal keys and leaving other keys untouched.
			if(parameterValues != null && item is ILibManItem3)
			{
				Dictionary<string, IExpression> modelParameters = ((ILibManItem3)item).GetParameterValues();
				foreach(KeyValuePair<string, IExpression> kvp in parameterValues)
					modelParameters[kvp.Key] = kvp.Value;
			}
			// The item goes into the object first, then the tree model shows it by id, then Save
			// runs.
			lmo.Add(item);
			_libraryTreeModel.AddItem(item.Id);
			Save(true);
			return item.Id;
		}

		/// <summary>
		/// Device properties on the stub are tried first, because they need no object load. Only
		/// without one is the object read, and a result of null means neither source gave an
		/// identification.
		/// </summary>
		private IDeviceIdentification GetDeviceIdentification(IMetaObjectStub mos)
		{
			foreach(IObjectProperty prop in mos.Properties)
			{
				if(prop is IDeviceProperty)
					return ((IDeviceProperty)prop).DeviceIdentification;
			}
			IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
			if(mo.Object is IDeviceObject5) // need to check this first, because IDeviceObject doesn't implement this interface!
				return ((IDeviceObject5)mo.Object).DeviceIdentificationNoSimulation;
			if(mo.Object is IDeviceObject)
				return ((IDeviceObject)mo.Object).DeviceIdentification;
			return null;
		}

		/// <summary>
		/// The walk starts at this editor's own object and follows ParentObjectGuid upward. The
		/// first stub whose type implements IDeviceObject is returned; reaching an empty parent
		/// GUID ends the walk with null.
		/// </summary>
		private IMetaObjectStub GetParentDeviceObject()
		{
			int nProjectHandle = ProjectHandle;
			Guid g = ObjectGuid;
			while(g != Guid.Empty)
			{
				IMetaObjectStub parent = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, g);
				Debug.Assert(parent != null);
				if(typeof(IDeviceObject).IsAssignableFrom(parent.ObjectType))
					return parent;
				g = parent.ParentObjectGuid;
			}
			return null;
		}

		public long[] AddUnmanagedLibraries(string[] paths, Guid projectConverterFactoryGuid)
		{
			IUndoableAction action = new AddUnmanagedLibrariesAction(this, paths, projectConverterFactoryGuid);
			return ExecuteAndRecordAction(action);
		}

		// Called only from the AddUmanagedLibraryAction!
		internal long DoAddUnmanagedLibrary(long nItemId, string stPath, Guid projectConverterFactoryGuid,
		                                    string stNamespace, bool bHideWhenReferencedAsDependency, bool bPublishSymbolsInContainer,
				                            bool bQualifiedOnly)
		{
			// An item id of -1 means no preset id, which takes the older creation calls without
			// one. An empty converter GUID selects a plain unmanaged item, any other GUID a
			// converted one.
			if(stPath == null) throw new ArgumentNullException("stPath");
			ILibManObject lmo = GetLibManObject(true);
			if(lmo == null) return -1;
			ILibManItem item;
			if(lmo is ILibManObject2 && nItemId != -1)
			{
				// originally, the function with itemid added layout info for them to be usable in upating, so retain this behavior
				if(projectConverterFactoryGuid == Guid.Empty)
					item = ((ILibManObject2)lmo).CreateUnmanagedLibManItem(stPath, nItemId);
				else
					item = ((ILibManObject2)lmo).CreateConvertedLibManItem(stPath, projectConverterFactoryGuid, nItemId);
			}
			else if(projectConverterFactoryGuid == Guid.Empty)
			{
				item = lmo.CreateUnmanagedLibManItem(stPath);
			}
			else
			{
				item = lmo.CreateConvertedLibManItem(stPath, projectConverterFactoryGuid);
			}
			Debug.Assert(item != null);
			// As in the managed case, a duplicate is reported as a warning and -1 is returned
			// without touching the object.
			if(lmo.Contains(item))
			{
				string stMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UnmanagedLibraryAlreadyInserted");
				string stText = string.Format(stMsg, stPath);
				SystemInstances.Engine.MessageService.Warning(stText);
				return -1;
			}
			if(stNamespace != null)
				item.Namespace = stNamespace;
			if(item is IExtendedLibManItemAttributes)
			{
				((IExtendedLibManItemAttributes)item).HideWhenReferencedAsDependency = bHideWhenReferencedAsDependency;
				((IExtendedLibManItemAttributes)item).PublishSymbolsInContainer = bPublishSymbolsInContainer;
			}
			if(item is IExtendedLibManItemAttributes4)
			{
				((IExtendedLibManItemAttributes4)item).QualifiedOnly = bQualifiedOnly;
			}
			lmo.Add(item);
			_libraryTreeModel.AddItem(item.Id);
			Save(true);
			return item.Id;
		}

		public long[] AddPlaceholderLibraries(string[] placeholderNames, string[] defaultResolutions, string[] namespaces)
		{
			IUndoableAction action = new AddPlaceholderLibrariesAction(this, placeholderNames, defaultResolutions, namespaces);
			return ExecuteAndRecordAction(action);
		}

		// Called only from the AddPlaceholderLibraryAction!
		internal long DoAddPlaceholderLibrary(long nItemId, string stPlaceholderName, string stDefaultResolution,
		                                      Guid resolverGuid, string stNamespace,
		                                      bool bHideWhenReferencedAsDependency, bool bPublishSymbolsInContainer, bool bQualifiedOnly)
		{
			// Unlike the managed path, a default resolution missing from the repositories aborts
			// with an error and -1.
			if(stPlaceholderName == null) throw new ArgumentNullException("stPlaceholderName");
			if(stDefaultResolution == null) throw new ArgumentNullException("stDefaultResolution");
			ILibManObject lmo = GetLibManObject(true);
			if(lmo == null) return -1;
			IManagedLibraryRepository repository;
			IManagedLibrary lib = Common.ManagedLibraryMgr.FindLibrary(stDefaultResolution, out repository);
			if(lib == null)
			{
				string stMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ManagedLibraryNotFound");
				string stText = string.Format(stMsg, stDefaultResolution);
				SystemInstances.Engine.MessageService.Error(stText);
				return -1;
			}
			ILibManItem item;
			// Placeholder items need ILibManObject3; older objects get an error message instead.
			if(lmo is ILibManObject3)
				item = ((ILibManObject3)lmo).CreatePlaceholderLibManItem(stPlaceholderName,
				                                                         stDefaultResolution, nItemId);
			else
			{
				string stMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PlaceholderLibrariesNotSupported");
				SystemInstances.Engine.MessageService.Error(stMsg);
				return -1;
			}
			Debug.Assert(item != null);
			// The resolver GUID is applied before the duplicate check, so Contains sees the
			// complete item.
			if(item is IPlaceholderLibManItem2)
				((IPlaceholderLibManItem2)item).ResolverGuid = resolverGuid;
			if(lmo.Contains(item))
			{
				string stMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PlaceholderLibraryAlreadyInserted");
				string stText = string.Format(stMsg, stPlaceholderName);
				SystemInstances.Engine.MessageService.Warning(stText);
				return -1;
			}
			if(stNamespace != null)
				item.Namespace = stNamespace;
			if(item is IExtendedLibManItemAttributes)
			{
				((IExtendedLibManItemAttributes)item).HideWhenReferencedAsDependency = bHideWhenReferencedAsDependency;
				((IExtendedLibManItemAttributes)item).PublishSymbolsInContainer = bPublishSymbolsInContainer;
			}
			if(item is IExtendedLibManItemAttributes4)
			{
				((IExtendedLibManItemAttributes4)item).QualifiedOnly = bQualifiedOnly;
			}
			lmo.Add(item);
			_libraryTreeModel.AddItem(item.Id);
			Save(true);
			return item.Id;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Only top-level nodes count, so selecting only dependency children leaves the command
		/// disabled. Simplified mode needs exactly one such node; the full dialog accepts several.
		/// </summary>
		public bool CanProperties
		{
			get
			{
				if(Common.EnableSimplifiedLibraryHandling)
					return SelectedTopLevelNodeCount == 1;
				else
					return SelectedTopLevelNodeCount > 0;
			}
		}

		/// <summary>
		/// Both branches show a dialog on the read-only object, and only after OK switch to a
		/// modifiable object and look items up again by id, because that instance is a different
		/// one. The outer finally returns focus to the tree on every path, early returns included.
		/// </summary>
		public void Properties()
		{
			try
			{
				if(Common.EnableSimplifiedLibraryHandling)
				{
					ILibManObject lmo = GetLibManObject(false);
					Debug.Assert(lmo != null);
					IList<LibraryTreeNode> nodes = GetSelectedTopLevelNodes();
					Debug.Assert(nodes != null);
					ILibManItem currentItem = nodes.Count == 1 ? nodes[0].Item : null;
					// Only managed items or placeholders, through their effective resolution,
					// supply a library; any other selection returns without showing the dialog.
					IManagedLibrary currentLib = currentItem is IManagedLibManItem ? ((IManagedLibManItem)currentItem).ManagedLibrary :
						currentItem is IPlaceholderLibManItem ? ((IPlaceholderLibManItem)currentItem).EffectiveResolution : null;
					if(currentLib == null) return;
					SimplePropertiesDialog dlg = new SimplePropertiesDialog();
					dlg.Initialize(currentLib.Title, currentLib.Version, currentLib.Company, currentItem.Namespace);
					if(dlg.ShowDialog(this) != DialogResult.OK) return;
					lmo = GetLibManObject(true);
					if(lmo == null) return;
					try
					{
						// All changes from this dialog are recorded inside one compound action,
						// and Save runs only after it is closed, since Save does nothing while a
						// compound action is open.
						_undoMgr.BeginCompoundAction(string.Empty);
						currentItem = lmo.Find(currentItem.Id);
						Debug.Assert(currentItem != null);
						if(currentItem.Namespace != dlg.Namespace) // no change in namespace must not be recorded! Namespace remains indeterminate after OK when unchanged
						{
							ChangeNamespaceAction namespaceAction = new ChangeNamespaceAction(this, currentItem.Id, dlg.Namespace);
							ExecuteAndRecordAction(namespaceAction);
						}
					}
					finally
					{
						_undoMgr.EndCompoundAction();
						Save(true);
					}
					return;
				}
				// The full dialog gets every selected top-level id and reports each setting as a
				// tri-state; Indeterminate means the selected items differ and the setting is left
				// alone.
				ILibManObject libManObject = GetLibManObject(false);
				Debug.Assert(libManObject != null);
				IList<LibraryTreeNode> nodesSelected = GetSelectedTopLevelNodes();
				Debug.Assert(nodesSelected != null);
				long[] itemIdsSelected = new long[nodesSelected.Count];
				for(int i = 0; i < nodesSelected.Count; i ++)
					itemIdsSelected[i] = nodesSelected[i].ItemId;
				PropertiesDialog dlg2 = new PropertiesDialog();
				dlg2.Initialize(libManObject, itemIdsSelected);
				if(dlg2.ShowDialog(this) != DialogResult.OK) return;
				libManObject = GetLibManObject(true);
				if(libManObject == null) return;
				try
				{
					_undoMgr.BeginCompoundAction(string.Empty);
					foreach(long nItemId in itemIdsSelected)
					{
						// it's safest to operate on different instances (different versions) of collection,
						// because if public update takes place we don't know what collection is now used
						ILibManItem item = libManObject.Find(nItemId);
						Debug.Assert(item != null);
						if(! string.IsNullOrEmpty(dlg2.Namespace) && item.Namespace != dlg2.Namespace)
						{
							ChangeNamespaceAction namespaceAction = new ChangeNamespaceAction(this, item.Id, dlg2.Namespace);
							ExecuteAndRecordAction(namespaceAction);
						}
						// Each visibility action carries the item's current values for the two
						// settings it does not change, so one action per changed setting leaves
						// the others as they were.
						bool bQualifiedOnly = item is IExtendedLibManItemAttributes4 && ((IExtendedLibManItemAttributes4)item).QualifiedOnly;
						if(item is IExtendedLibManItemAttributes && dlg2.HideWhenReferencedAsDependency != CheckState.Indeterminate)
						{
							ChangeVisibilityAction visibilityAction = new ChangeVisibilityAction(this, item.Id,
							                                                                     dlg2.HideWhenReferencedAsDependency == CheckState.Checked,
							                                                                     ((IExtendedLibManItemAttributes)item).PublishSymbolsInContainer, bQualifiedOnly);
							ExecuteAndRecordAction(visibilityAction);
						}
						if(item is IExtendedLibManItemAttributes && dlg2.PublishSymbolsInContainer != CheckState.Indeterminate)
						{
							ChangeVisibilityAction visibilityAction = new ChangeVisibilityAction(this, item.Id,
							                                                                     ((IExtendedLibManItemAttributes)item).HideWhenReferencedAsDependency,
							                                                                     dlg2.PublishSymbolsInContainer == CheckState.Checked, bQualifiedOnly);
							ExecuteAndRecordAction(visibilityAction);
						}
						if(item is IExtendedLibManItemAttributes && dlg2.QualifiedAccessOnly != CheckState.Indeterminate)
						{
							ChangeVisibilityAction visibilityAction = new ChangeVisibilityAction(this, item.Id,
							                                                                     ((IExtendedLibManItemAttributes)item).HideWhenReferencedAsDependency,
							                                                                     ((IExtendedLibManItemAttributes)item).PublishSymbolsInContainer,
							                                                                     dlg2.QualifiedAccessOnly == CheckState.Checked);
							ExecuteAndRecordAction(visibilityAction);
						}
						if(item is IManagedLibManItem)
						{
							string stFileName, stLibraryManager;
							AbstractVersion version;
							Common.ParseDisplayName(item.Name, out stFileName, out version, out stLibraryManager);
							if(! string.IsNullOrEmpty(dlg2.Version) && version.ToString() != dlg2.Version)
							{
								string stFileNameToReplace = string.Format("{0}, {1} ({2})", stFileName, dlg2.Version, stLibraryManager);
								ReplaceManagedLibraryAction replaceAction = new ReplaceManagedLibraryAction(this, item.Id, stFileNameToReplace);
								ExecuteAndRecordAction(replaceAction);
							}
						}
						else if(item is IPlaceholderLibManItem)
						{
							if(! string.IsNullOrEmpty(dlg2.DefaultLibrary)
							   && ((IPlaceholderLibManItem)item).DefaultResolution != dlg2.DefaultLibrary)
							{
								ChangeDefaultResolutionAction action = new ChangeDefaultResolutionAction(this, item.Id, dlg2.DefaultLibrary);
								ExecuteAndRecordAction(action);
							}
						}
					}
				}
				finally
				{
					_undoMgr.EndCompoundAction();
					Save(true);
				}
			}
			finally
			{
				_libraryTree.Focus();
				_libraryTree.Select();
			}
		}

		// Called only from the ChangeNamespaceAction!
		internal string DoChangeNamespace(long nItemId, string stNamespace)
		{
			// The previous namespace is read from the read-only instance, then the change goes to
			// the modifiable one. The old value is returned to the calling action even when no
			// modifiable object could be obtained and nothing changed.
			ILibManObject libManObject = GetLibManObject(false);
			Debug.Assert(libManObject != null);
			ILibManItem item = libManObject.Find(nItemId);
			Debug.Assert(item != null);
			string stOldNamespace = item.Namespace;
			libManObject = GetLibManObject(true);
			if(libManObject != null)
			{
				item = libManObject.Find(nItemId);
				Debug.Assert(item != null);
				item.Namespace = stNamespace;
				_libraryTreeModel.ModifyItem(item.Id);
				Save(true);
			}
			return stOldNamespace;
		}

		// Called only from the ChangeVisibilityAction!
		internal void DoChangeVisibility(long nItemId, bool bHideWhenReferencedAsDependency, bool bPublishSymbolsInContainer, bool bQualifiedOnly,
		                                 out bool bOldHideWhenReferencedAsDependency, out bool bOldPublishSymbolsInContainer, out bool bOldQualifiedOnly)
		{
			// The three old flags are returned through out parameters; when the item does not
			// support IExtendedLibManItemAttributes4, the old qualified-only flag is reported as
			// false and the new one is ignored.
			ILibManObject libManObject = GetLibManObject(false);
			Debug.Assert(libManObject != null);
			IExtendedLibManItemAttributes item = libManObject.Find(nItemId) as IExtendedLibManItemAttributes;
			Debug.Assert(item != null);
			bOldHideWhenReferencedAsDependency = item.HideWhenReferencedAsDependency;
			bOldPublishSymbolsInContainer = item.PublishSymbolsInContainer;
			IExtendedLibManItemAttributes4 itemX = item as IExtendedLibManItemAttributes4;
			bOldQualifiedOnly = false;
			if(itemX != null)
				bOldQualifiedOnly = itemX.QualifiedOnly;
			libManObject = GetLibManObject(true);
			if(libManObject != null)
			{
				item = libManObject.Find(nItemId) as IExtendedLibManItemAttributes;
				Debug.Assert(item != null);
				item.HideWhenReferencedAsDependency = bHideWhenReferencedAsDependency;
				item.PublishSymbolsInContainer = bPublishSymbolsInContainer;
				itemX = item as IExtendedLibManItemAttributes4;
				if(itemX != null)
					itemX.QualifiedOnly = bQualifiedOnly;
				Save(true);
			}
		}

		/// <summary>
		/// Returns the previous default resolution to the calling action.
		/// </summary>
		internal string DoChangeDefaultResolution(long nItemId, string stDefaultResolution)
		{
			ILibManObject libManObject = GetLibManObject(false);
			Debug.Assert(libManObject != null);
			IPlaceholderLibManItem item = libManObject.Find(nItemId) as IPlaceholderLibManItem;
			Debug.Assert(item != null);
			string stOldDefaultResolution = item.DefaultResolution;
			libManObject = GetLibManObject(true);
			if(libManObject != null)
			{
				item = libManObject.Find(nItemId) as IPlaceholderLibManItem;
				Debug.Assert(item != null);
				// The item is released before the resolution changes and loaded again afterwards,
				// so it resolves against the new default library.
				item.Release();
				item.DefaultResolution = stDefaultResolution;
				item.Load();
				_libraryTreeModel.ModifyItem(item.Id);
				Save(true);
			}
			return stOldDefaultResolution;
		}
		#endregion

		#region TryToReload

		/// <summary>
		/// Exactly one selected node is required, at any level. An item without a file reference
		/// qualifies unless it is a placeholder that needs no resolution. Otherwise the button
		/// appears only while no pre-compile context exists for the library's display name, falling
		/// back to the item name when no library object is known.
		/// </summary>
		public bool CanTryToReloadLibrary
		{
			get
			{
				LibraryTreeNode[] nodes = GetSelectedNodes();
				Debug.Assert(nodes != null);
				if(nodes.Length != 1) return false;
				if(nodes[0].Item.FileReference == null)
				{
					// placeholder libraries don't have to be found
					IPlaceholderLibManItem3 placeholder = nodes[0].Item as IPlaceholderLibManItem3;
					if(placeholder != null && placeholder.ResolutionNotRequired) return false;
					return true;
				}
				IPreCompileContext context;
				if(nodes[0].Item is IManagedLibManItem && ((IManagedLibManItem)nodes[0].Item).ManagedLibrary != null)
					context = Common.GetLibraryContext(((IManagedLibManItem)nodes[0].Item).ManagedLibrary.DisplayName);
				else if(nodes[0].Item is IPlaceholderLibManItem && ((IPlaceholderLibManItem)nodes[0].Item).EffectiveResolution != null)
					context = Common.GetLibraryContext(((IPlaceholderLibManItem)nodes[0].Item).EffectiveResolution.DisplayName);
				else
					context = Common.GetLibraryContext(nodes[0].Item.Name);
				return context == null; // no need to try to load a library, if it is already successfully loaded
			}
		}

		/// <summary>
		/// Items without a file reference are loaded, others have their file reference updated; the
		/// row and the tool buttons then refresh. Any exception is shown as an error message
		/// instead of propagating.
		/// </summary>
		public void TryToReloadLibrary()
		{
			LibraryTreeNode[] nodes = GetSelectedNodes();
			Debug.Assert(nodes != null);
			if(nodes.Length != 1) return;
			try
			{
				if(nodes[0].Item.FileReference == null)
					nodes[0].Item.Load();
				else
					nodes[0].Item.FileReference.Update();
				_libraryTreeModel.ModifyItem(nodes[0].ItemId);
				OnLibraryTreeSelectionChanged(this, EventArgs.Empty);
			}
			catch(Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}
		#endregion

		#region Delete

		private bool CanDelete
		{
			get { return SelectedTopLevelNodeCount > 0; }
		}

		/// <summary>
		/// Only top-level ids are passed on, so selected dependency children are never removed
		/// directly. The modifiable object is fetched first and nothing happens if that fails.
		/// </summary>
		private void Delete()
		{
			ILibManObject libManObject = GetLibManObject(true);
			if(libManObject == null) return;
			IList<LibraryTreeNode> nodesSelected = GetSelectedTopLevelNodes();
			Debug.Assert(nodesSelected != null);
			long[] itemIdsSelected = new long[nodesSelected.Count];
			for(int i = 0; i < nodesSelected.Count; i ++)
				itemIdsSelected[i] = nodesSelected[i].ItemId;
			RemoveLibrariesAction action = new RemoveLibrariesAction(this, itemIdsSelected);
			ExecuteAndRecordAction(action);
		}

		// Called only from the RemoveLibrariesAction!
		internal ILibManItem DoDelete(long nItemId)
		{
			ILibManObject libManObject = GetLibManObject(true);
			if(libManObject == null) return null;
			ILibManItem item = libManObject.Find(nItemId);
			if(item.SystemLibrary)
			{
				string stPrompt = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PromptRemoveSystemLibrary");
				string stText = string.Format(stPrompt, item.Name);
				if(SystemInstances.Engine.MessageService.Prompt(stText, PromptChoice.YesNo, PromptResult.No) != PromptResult.Yes)
					return null;
			}
			libManObject.Remove(nItemId);
			_libraryTreeModel.RemoveItem(nItemId);
			Save(true);
			return item;
		}
		#endregion

		#region Placeholders

		/// <summary>
		/// Enabled only when the object supports ILibManObject5 and has a placeholder redirection.
		/// </summary>
		internal bool CanPlaceholders
		{
			get
			{
				ILibManObject5 libManObject5 = GetLibManObject(false) as ILibManObject5;
				return libManObject5 != null && libManObject5.PlaceholderRedirection != null;
			}
		}

		/// <summary>
		/// Save and Reload run only when the dialog was confirmed and reports a change; the reload
		/// also clears the undo history.
		/// </summary>
		internal void Placeholders()
		{
			PlaceholderDialog2 dlg = new PlaceholderDialog2();
			dlg.Initialize(this);
			if(dlg.ShowDialog(this) == DialogResult.OK && dlg.AnythingChanged)
			{
				Save(true);
				Reload();
			}
			_libraryTree.Focus();
			_libraryTree.Select();
		}
		#endregion

		#region Details

		/// <summary>
		/// Requiring one top-level node and one node overall means the single selection must be
		/// top-level. The remaining checks match DisplayDetails, so the button is enabled exactly
		/// when that method would open the dialog.
		/// </summary>
		public bool CanDetails
		{
			get
			{
				if(SelectedTopLevelNodeCount != 1) return false;
				LibraryTreeNode[] nodes = GetSelectedNodes();
				Debug.Assert(nodes != null);
				if(nodes.Length != 1) return false;
				if(nodes[0].Item.FileReference == null) return false;
				string stDisplayName = null;
				if(nodes[0].Item is IManagedLibManItem && ((IManagedLibManItem)nodes[0].Item).ManagedLibrary != null)
					stDisplayName = ((IManagedLibManItem)nodes[0].Item).ManagedLibrary.DisplayName;
				else if(nodes[0].Item is IPlaceholderLibManItem && ((IPlaceholderLibManItem)nodes[0].Item).EffectiveResolution != null)
					stDisplayName = ((IPlaceholderLibManItem)nodes[0].Item).EffectiveResolution.DisplayName;
				if(string.IsNullOrEmpty(stDisplayName)) return false;
				IManagedLibraryRepository repository;
				IManagedLibrary lib = Common.ManagedLibraryMgr.FindLibrary(stDisplayName, out repository);
				if(lib == null || repository == null) return false;
				return true;
			}
		}
		#endregion

		#region Helpers

		/// <summary>
		/// Null is returned only when the modifiable fetch failed; for reading, the cached instance
		/// is reused.
		/// </summary>
		public ILibManObject GetLibManObject(bool bToModify)
		{
			IMetaObject mo;
			if(bToModify)
				mo = GetObjectToModify();
			else
				mo = GetObjectToRead();
			if(mo == null)
				return null;
			return (ILibManObject)mo.Object;
		}

		/// <summary>
		/// A non-null value means an extension tab is in front; null means no tabs exist or the
		/// main "Libraries" tab is selected. Setting null selects the main tab, and a value
		/// matching no page leaves the selection unchanged.
		/// </summary>
		public string SelectedExtensionPageIdentifier
		{
			get
			{
				if(Controls.Count > 0 && Controls[0] is TabControl
				   && ((TabControl)Controls[0]).SelectedTab != null
				   && ((TabControl)Controls[0]).SelectedTab.Tag is ILibManEditorExtensionPage)
					return ((ILibManEditorExtensionPage)((TabControl)Controls[0]).SelectedTab.Tag).Identifier;
				return null;
			}
			set
			{
				if(Controls.Count > 0 && Controls[0] is TabControl)
				{
					foreach(TabPage tab in ((TabControl)Controls[0]).TabPages)
					{
						if((tab.Tag is ILibManEditorExtensionPage && ((ILibManEditorExtensionPage)tab.Tag).Identifier == value)
						   || (tab.Tag == null && value == null))
						{
							((TabControl)Controls[0]).SelectedTab = tab;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// While an extension tab is in front this returns an empty array, so every selection-based
		/// command acts only when the library tree is visible. Nodes of every level are included.
		/// </summary>
		private LibraryTreeNode[] GetSelectedNodes()
		{
			if(SelectedExtensionPageIdentifier != null)
				return new LibraryTreeNode[0];
			LibraryTreeNode[] nodes = new LibraryTreeNode[_libraryTree.SelectedNodes.Count];
			for(int i = 0; i < _libraryTree.SelectedNodes.Count; i ++)
			{
				TreeTableViewNode viewNode = _libraryTree.SelectedNodes[i];
				LibraryTreeNode node = _libraryTree.GetModelNode(viewNode) as LibraryTreeNode;
				Debug.Assert(node != null);
				nodes[i] = node;
			}
			return nodes;
		}

		/// <summary>
		/// A node without a parent is a top-level library; children are left out.
		/// </summary>
		internal IList<LibraryTreeNode> GetSelectedTopLevelNodes()
		{
			LList<LibraryTreeNode> filteredNodes = new LList<LibraryTreeNode>();
			if(SelectedExtensionPageIdentifier == null)
			{
				foreach(TreeTableViewNode viewNode in _libraryTree.SelectedNodes)
				{
					LibraryTreeNode node = _libraryTree.GetModelNode(viewNode) as LibraryTreeNode;
					Debug.Assert(node != null);
					if(node.Parent == null)
						filteredNodes.Add(node);
				}
			}
			return filteredNodes;
		}

		/// <summary>
		/// Counts the same nodes GetSelectedTopLevelNodes would return, without building a list.
		/// </summary>
		private int SelectedTopLevelNodeCount
		{
			get
			{
				int nCount = 0;
				if(SelectedExtensionPageIdentifier == null)
				{
					foreach(TreeTableViewNode viewNode in _libraryTree.SelectedNodes)
					{
						LibraryTreeNode node = _libraryTree.GetModelNode(viewNode) as LibraryTreeNode;
						Debug.Assert(node != null);
						if(node.Parent == null)
							nCount ++;
					}
				}
				return nCount;
			}
		}

		/// <summary>
		/// The main tab is brought to front first so the selection is visible. Ids without a node
		/// in the model are skipped; each found node is selected, focused and scrolled into view,
		/// so the last found id ends up focused.
		/// </summary>
		private void SetSelectedNodes(long[] itemIds)
		{
			try
			{
				SelectedExtensionPageIdentifier = null;
				_libraryTree.BeginUpdate();
				ILibManObject libManObject = GetLibManObject(false);
				Debug.Assert(libManObject != null);
				_libraryTree.DeselectAll();
				if(itemIds != null)
				{
					foreach(long nItemId in itemIds)
					{
						ITreeTableNode modelNode = _libraryTreeModel.FindNode(nItemId);
						TreeTableViewNode viewNode = modelNode != null ? _libraryTree.GetViewNode(modelNode) : null;
						if(viewNode != null)
						{
							viewNode.Selected = true;
							viewNode.Focus(0);
							viewNode.EnsureVisible(0);
						}
					}
				}
			}
			finally
			{
				_libraryTree.EndUpdate();
			}
		}
		#endregion

		#region EventHandler

		/// <summary>
		/// Detaching here keeps the cached object from raising content events into a control whose
		/// handle is gone.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			if(_metaObject != null && _metaObject.Object is ILibManObject)
				DetachEventHandlers((ILibManObject)_metaObject.Object);
			base.OnHandleDestroyed(e);
		}

		private void AttachEventHandlers(ILibManObject lmo)
		{
			Debug.Assert(lmo != null);
			lmo.ItemContentChanged += OnItemContentChanged;
		}

		private void DetachEventHandlers(ILibManObject lmo)
		{
			Debug.Assert(lmo != null);
			lmo.ItemContentChanged -= OnItemContentChanged;
		}
		#endregion

		#region Fields

		/// <summary>
		/// Project handle and object GUID identify the edited object; they are set by SetObject and
		/// compared by Equals.
		/// </summary>
		private int _nProjectHandle;
		private Guid _objectGuid;
		/// <summary>
		/// Cached meta object, either read-only or modifiable; null means the next access fetches
		/// it again.
		/// </summary>
		private IMetaObject _metaObject;
		private LibraryTreeModel _libraryTreeModel;
		/// <summary>
		/// Filled by SetObject and iterated by Save and Reload.
		/// </summary>
		private ILibManEditorExtension[] _extensions;
		
		/// <summary>
		/// Created once in the constructor and shared by all recorded actions of this editor.
		/// </summary>
		private IUndoManager _undoMgr;
		private TreeTableView _libraryTree;
		private Panel _topPanel;
		private Splitter _horzSplitter;
		private LibraryContentsControl _contentsControl;
		private ToolStrip _toolStrip;
		private ToolStripButton _addButton;
		private ToolStripButton _deleteButton;
		private ToolStripButton _propertiesButton;
		private ToolStripButton _detailsButton;
		private ToolStripButton _tryToReloadButton;
		private ToolStripButton _placeholdersButton;
		private ToolStripButton _repositoryButton;
		private ToolStripSeparator _propertiesSeparator;
		private ToolStripSeparator _placeholdersSeparator;
		private ToolStripSeparator _repositorySeparator;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Fixed GUIDs identifying the standard edit commands that the command routing methods
		/// compare against.
		/// </summary>
		private static readonly Guid GUID_EDITUNDO = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
		private static readonly Guid GUID_EDITREDO = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
		private static readonly Guid GUID_EDITCUT = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
		private static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		private static readonly Guid GUID_EDITPASTE = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
		private static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
		private static readonly Guid GUID_EDITSELECTALL = new Guid("{1C36CA5E-E26D-4edc-9AB7-C7D87690C328}");
		private static readonly Guid GUID_EDITOBJECT = new Guid("{42F6ACB9-BD6E-42e7-94BB-6E2A03973B83}");
		/// <summary>
		/// Identifies the undo manager component created in the constructor.
		/// </summary>
		private static readonly Guid GUID_UNDOMANAGER = new Guid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}");
		private static readonly Guid GUID_ADDMANAGEDLIBRARY = new Guid("{4F2952DF-747F-4c91-9F8D-46F87680FAA2}");
		private static readonly Guid GUID_PROPERTIES = new Guid("{074427AB-E05A-4680-92C4-86B069AE881C}");
		/// <summary>
		/// Private clipboard format name shared by Copy, Paste and CanPaste.
		/// </summary>
		private static readonly string LIBMAN_CLIPBOARD_FORMAT = "{2BC0D0C9-9E9A-478d-8E0C-D8BD5002E134}";
		#endregion

		#region Clipboard and Commands

		#region UI State

		private bool CanUndo { get { return _undoMgr.CanUndo; } }
		private bool CanRedo { get { return _undoMgr.CanRedo; } }
		/// <summary>
		/// Cut is offered only when the selection can be both copied and deleted, so at least one
		/// top-level node must be selected.
		/// </summary>
		private bool CanCut { get { return CanCopy && CanDelete; } }
		/// <summary>
		/// Copy counts nodes at any level, unlike Delete, which counts only top-level nodes.
		/// </summary>
		private bool CanCopy { get { return SelectedExtensionPageIdentifier == null && _libraryTree.SelectedNodes.Count > 0; } }
		private bool CanPaste
		{
			get
			{
				// Only the presence of the private format is checked; the data is read in Paste.
				IDataObject dob = Clipboard.GetDataObject();
				return dob != null && dob.GetDataPresent(LIBMAN_CLIPBOARD_FORMAT);
			}
		}
		#endregion

		#region Actions

		/// <summary>
		/// Undo runs only when a modifiable object is available, and the long[] it returns becomes
		/// the new tree selection.
		/// </summary>
		private void Undo()
		{
			ILibManObject libManObject = GetLibManObject(true);
			if(libManObject != null)
			{
				try
				{
					_libraryTree.BeginUpdate();
					long[] selection = _undoMgr.Undo() as long[];
					SetSelectedNodes(selection);
				}
				finally
				{
					_libraryTree.EndUpdate();
				}
			}
		}

		private void Redo()
		{
			ILibManObject libManObject = GetLibManObject(true);
			if(libManObject != null)
			{
				try
				{
					_libraryTree.BeginUpdate();
					long[] selection = _undoMgr.Redo() as long[];
					SetSelectedNodes(selection);
				}
				finally
				{
					_libraryTree.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Copy takes every selected node while Delete removes only the top-level ones, so the
		/// clipboard can hold more items than are removed.
		/// </summary>
		private void Cut()
		{
			Copy();
			Delete();
		}

		private void Copy()
		{
			LibraryTreeNode[] nodes = GetSelectedNodes();
			Debug.Assert(nodes != null);
			ILibManItem[] items = new ILibManItem[nodes.Length];
			for(int i = 0; i < nodes.Length; i ++)
				items[i] = nodes[i].Item;
			// The selected items are serialized to bytes and put on the clipboard under the
			// private format.
			byte[] data = Common.LibManItemsToByteArray(items);
			Clipboard.SetDataObject(new DataObject(LIBMAN_CLIPBOARD_FORMAT, data));
		}

		/// <summary>
		/// All re-added libraries are recorded inside one compound action. Each item is added again
		/// by kind: managed by name without placeholder replacement, unmanaged by path, converted
		/// by path and factory GUID, placeholder by name and default resolution. The one-element
		/// namespace arrays hold null. An item matching several interfaces takes the first branch
		/// that fits.
		/// </summary>
		private void Paste()
		{
			try
			{
				_undoMgr.BeginCompoundAction(string.Empty);
				IDataObject dob = Clipboard.GetDataObject();
				byte[] data = dob != null ? dob.GetData(LIBMAN_CLIPBOARD_FORMAT) as byte[] : null;
				ILibManItem[] items = data != null ? Common.ByteArrayToLibManItems(data) : null;
				if(items != null)
				{
					foreach(ILibManItem item in items)
					{
						if(item is IManagedLibManItem)
						{
							AddManagedLibraries(new string[] { item.Name }, new string[1], false);
						}
						else if(item is IUnmanagedLibManItem)
						{
							AddUnmanagedLibraries(new string[] { ((IUnmanagedLibManItem)item).Path }, Guid.Empty);
						}
						else if(item is IConvertedLibManItem)
						{
							AddUnmanagedLibraries(new string[] { ((IConvertedLibManItem)item).Path }, ((IConvertedLibManItem)item).ProjectConverterFactoryGuid);
						}
						else if(item is IPlaceholderLibManItem)
						{
							string[] names = new string[] { item.Name };
							AddPlaceholderLibraries(names, new string[] { ((IPlaceholderLibManItem)item).DefaultResolution }, new string[1]);
						}
					}
				}
			}
			catch { /* ignore exceptions, nothing we could do */ }
			finally
			{
				_undoMgr.EndCompoundAction();
			}
		}

		/// <summary>
		/// Recomputes every tool button from the current selection and flags. It is also called
		/// after reloads and content changes, and it refills the contents navigator.
		/// </summary>
		private void OnLibraryTreeSelectionChanged(object sender, EventArgs e)
		{
			_propertiesButton.Enabled = CanProperties;
			_deleteButton.Enabled = CanDelete;
			_tryToReloadButton.Visible = CanTryToReloadLibrary;
			_repositoryButton.Visible = Common.EnableRepositoryDialog;
			_repositorySeparator.Visible = Common.EnableRepositoryDialog;
			_placeholdersButton.Visible = true;
			_placeholdersButton.Enabled = CanPlaceholders;
			_placeholdersSeparator.Visible = !Common.EnableSimplifiedLibraryHandling;
			_detailsButton.Enabled = CanDetails;
			_contentsControl.RefillNavigator(Guid.Empty);
		}

		/// <summary>
		/// Raised by the cached object for a changed item; the row is refreshed by id and the
		/// buttons recomputed.
		/// </summary>
		private void OnItemContentChanged(object sender, LibManItemEventArgs e)
		{
			_libraryTreeModel.ModifyItem(e.Item.Id);
			OnLibraryTreeSelectionChanged(this, EventArgs.Empty);
		}
		#endregion

		#region Mouse

		private void OnLibraryTreeMouseUp(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
			{
				// The context menu opens at the click point, given in the tree's own coordinates.
				SystemInstances.Engine.Frame.DisplayContextMenu(Guid.Empty, null, null, _libraryTree, new Point(e.X, e.Y));
			}
		}
		#endregion

		#endregion

		#region IPrintable Members

		/// <summary>
		/// The position and length are ignored; the whole read-only object is printed.
		/// </summary>
		public IPrintPainter CreatePrintPainter(long nPosition, int nLength)
		{
			return new LibManPrintPainter(GetLibManObject(false));
		}
		#endregion

		#region RefreshViews

		public void RefreshViews()
		{
			_contentsControl.RefreshViews();
		}

		#endregion

		#region Item property displaying

		/// <summary>
		/// Callback for the contents control: only when exactly one node is selected, at any level,
		/// is its item looked up again by id in the read-only object; otherwise null.
		/// </summary>
		private ILibManItem LibManItemProvider()
		{
			LibraryTreeNode[] nodes = GetSelectedNodes();
			if(nodes != null && nodes.Length == 1)
			{
				ILibManObject libManObject = GetLibManObject(false);
				Debug.Assert(libManObject != null);
				return libManObject.Find(nodes[0].ItemId);
			}
			else
				return null;
		}
		#endregion

		/// <summary>
		/// Opens the details dialog only for a single node with a file reference whose library is
		/// found in a repository. Any exception is shown as an error message, and focus returns to
		/// the tree in all cases.
		/// </summary>
		void DisplayDetails()
		{
			LibraryTreeNode[] nodes = GetSelectedNodes();
			Debug.Assert(nodes != null);
			if(nodes.Length == 1 && nodes[0].Item.FileReference != null)
			{
				try
				{
					string stDisplayName = null;
					if(nodes[0].Item is IManagedLibManItem && ((IManagedLibManItem)nodes[0].Item).ManagedLibrary != null)
						stDisplayName = ((IManagedLibManItem)nodes[0].Item).ManagedLibrary.DisplayName;
					else if(nodes[0].Item is IPlaceholderLibManItem && ((IPlaceholderLibManItem)nodes[0].Item).EffectiveResolution != null)
						stDisplayName = ((IPlaceholderLibManItem)nodes[0].Item).EffectiveResolution.DisplayName;
					if(! string.IsNullOrEmpty(stDisplayName))
					{
						IManagedLibraryRepository repository;
						IManagedLibrary lib = Common.ManagedLibraryMgr.FindLibrary(stDisplayName, out repository);
						if(lib != null && repository != null)
						{
							ManagedLibraryDetailsDialog dlg = new ManagedLibraryDetailsDialog();
							dlg.Initialize(lib, repository, Guid.Empty);
							dlg.ShowDialog(this);
							dlg.Dispose();
						}
					}
				}
				catch(Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
			_libraryTree.Focus();
			_libraryTree.Select();
		}
		#region ILibManEditorII

		/// <summary>
		/// The project's Id is matched against the display names of libraries in the tree, ignoring
		/// case. If a node is found it becomes the only selection and the tree gets focus; the
		/// contents control is then asked to select the object and takes focus if it succeeds.
		/// </summary>
		public void SelectObject(int projectHandle, Guid objectGuid)
		{
			IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(projectHandle);
			if(project == null) return;
			LibraryTreeNode modelNode = FindLibraryTreeNode(null, project.Id);
			if(modelNode == null) return;
			TreeTableViewNode viewNode = _libraryTree.GetViewNode(modelNode);
			if(viewNode != null)
			{
				viewNode.EnsureVisible(0);
				_libraryTree.DeselectAll();
				viewNode.Selected = true;
				viewNode.Focus(0);
				_libraryTree.Focus();
				_libraryTree.Select();
			}
			if(_contentsControl.SetSelectedObject(projectHandle, objectGuid))
			{
				_contentsControl.Focus();
				_contentsControl.Select();
			}
		}

		/// <summary>
		/// All direct children of a node are checked before any are descended into, then each child
		/// is searched recursively in order. A match under the first child is therefore returned
		/// before a shallower match under the second. A null parent starts at the model's sentinel
		/// root.
		/// </summary>
		private LibraryTreeNode FindLibraryTreeNode(LibraryTreeNode parent, string displayName)
		{
			ITreeTableNode container = parent != null ? (ITreeTableNode)parent : _libraryTreeModel.Sentinel;
			for(int i = 0; i < container.ChildCount; i ++)
			{
				LibraryTreeNode modelNode = container.GetChild(i) as LibraryTreeNode;
				ILibManItem item = modelNode != null ? modelNode.Item : null;
				IManagedLibrary lib = item is IManagedLibManItem ? ((IManagedLibManItem)item).ManagedLibrary :
					item is IPlaceholderLibManItem ? ((IPlaceholderLibManItem)item).EffectiveResolution : null;
				if(lib != null && string.Equals(lib.DisplayName, displayName, StringComparison.OrdinalIgnoreCase))
				{
					return modelNode;
				}
			}
			for(int i = 0; i < container.ChildCount; i ++)
			{
				LibraryTreeNode child = container.GetChild(i) as LibraryTreeNode;
				LibraryTreeNode modelNode = FindLibraryTreeNode(child, displayName);
				if(modelNode != null)
				{
					return modelNode;
				}
			}
			return null;
		}
		#endregion

		#region ButtonBar Handling

		/// <summary>
		/// Clicks are ignored unless this editor is the frame's front view. The standard command is
		/// preferred when the command manager supports it; otherwise the command runs directly, and
		/// a null argument array from CreateBatchArguments skips execution. The wait cursor is
		/// reset in finally.
		/// </summary>
		private void OnAddButtonClick(object sender, EventArgs e)
		{
			if(! Equals(SystemInstances.Engine.Frame.EditorViewInFront, this)) return;
			try
			{
				Cursor = Cursors.WaitCursor;
				if(SystemInstances.Engine.CommandManager is ICommandManager2)
					((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(GUID_ADDMANAGEDLIBRARY, false);
				else
				{
					AddManagedLibraryCommand cmd = new AddManagedLibraryCommand();
					string[] argv = cmd.CreateBatchArguments();
					if(argv != null) cmd.ExecuteBatch(argv);
				}
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void OnDeleteButtonClick(object sender, EventArgs e)
		{
			if(! Equals(SystemInstances.Engine.Frame.EditorViewInFront, this)) return;
			Delete();
		}

		/// <summary>
		/// Same routing as the add button, using the properties command.
		/// </summary>
		private void OnPropertiesButtonClick(object sender, EventArgs e)
		{
			if(! Equals(SystemInstances.Engine.Frame.EditorViewInFront, this)) return;
			if(SystemInstances.Engine.CommandManager is ICommandManager2)
				((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(GUID_PROPERTIES, false);
			else
			{
				PropertiesCommand cmd = new PropertiesCommand();
				string[] argv = cmd.CreateBatchArguments();
				if(argv != null) cmd.ExecuteBatch(argv);
			}
		}

		private void OnDetailsButtonClick(object sender, EventArgs e)
		{
			if(! Equals(SystemInstances.Engine.Frame.EditorViewInFront, this)) return;
			DisplayDetails();
		}

		private void OnTryToReloadButtonClick(object sender, EventArgs e)
		{
			if(! Equals(SystemInstances.Engine.Frame.EditorViewInFront, this)) return;
			TryToReloadLibrary();
		}

		private void OnPlaceholdersButtonClick(object sender, EventArgs e)
		{
			if(! Equals(SystemInstances.Engine.Frame.EditorViewInFront, this)) return;
			Placeholders();
		}

		/// <summary>
		/// Unlike the other buttons, this one does not check that this editor is in front; the
		/// dialog is modal to the main frame window and disposed afterwards.
		/// </summary>
		private void OnRepositoryButtonClick(object sender, EventArgs e)
		{
			LibraryRepositoryDialog dlg = new LibraryRepositoryDialog();
			dlg.ShowDialog(SystemInstances.FrameForm);
			dlg.Dispose();
			_libraryTree.Focus();
			_libraryTree.Select();
		}

		#endregion
	}
}
