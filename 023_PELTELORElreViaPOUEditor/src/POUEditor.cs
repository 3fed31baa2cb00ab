using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.TabularDeclarationEditor;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.POUEditor
{
	[AssociatedOnlineHelpTopic("core.frame.overview.chm::/object_pou.htm")]
	[TypeGuid("{2901B2C5-E7FE-4c1d-942A-14B41ED5B3F3}")]
	public class POUEditor : UserControl, IPOUEditor, IEditorView, IView, IEditor, IHasOnlineMode3, IHasOnlineMode2, IHasOnlineMode, IPrintableEx, IGenericInterfaceExtensionProvider, IEditorBasedFindReplace, INotifyOnVisibilityChanged, IHasModifiableBreakpoints, ISupportsMultiSelection, IViewHasMovableSplitter
	{
#region private members
		InfoBarControl _infoBarControl;
		SplitContainerEx _splitContainer;

		static private readonly Guid GUID_SWITCHABLEDECLARATIONEDITOR = new Guid("{24CB8130-E4D8-411d-82DB-ACBCDD8CDA8C}");

		ISwitchableDeclarationEditor _interfaceEditorView;
		IEditorView _implementationEditorView;
		/// <summary>
		/// A single document provider is shared by all instances.
		/// </summary>
		static ITextDocumentProvider TEXT_DOCUMENT_PROVIDER = new POUTextDocumentProvider();

		int _nProjectHandle;
		Guid _objectGuid;
		private IMetaObject _metaObject;
#endregion


#region constructor/destructor
		public POUEditor()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// create info bar
			_infoBarControl = new InfoBarControl();
			_infoBarControl.Dock = DockStyle.Fill;
			_infoBarControl.HeaderClick += new EventHandler(OnInfoBarHeaderClick);
			_infoBarControl.HeaderVisible = false;
			Controls.Add(_infoBarControl);
			
			// create split container
			_splitContainer = new SplitContainerEx();
			// With horizontal orientation the panels are stacked: Panel1 (declarations) is on top
			// and Panel2 (implementation) is below.
			_splitContainer.Orientation = Orientation.Horizontal;
			_splitContainer.SplitterWidth = 6;
			_splitContainer.Dock = DockStyle.Fill;
			_infoBarControl.ContentControl = _splitContainer;

			// create interface editor view 
			_interfaceEditorView = (ISwitchableDeclarationEditor)ComponentManager.Singleton.CreateInstance(GUID_SWITCHABLEDECLARATIONEDITOR);
			Debug.Assert(_interfaceEditorView != null);

			// Initialize has not run yet, so SmallIcon and LargeIcon are still null at this point.
			_interfaceEditorView.Initialize(this, SmallIcon, LargeIcon, TEXT_DOCUMENT_PROVIDER, UnresolvedDeclarationContext.POU);
			_interfaceEditorView.Control.Enter += new EventHandler(OnInterfaceControlEnter);
			_interfaceEditorView.Control.Dock = System.Windows.Forms.DockStyle.Fill;
			_splitContainer.Panel1.Controls.Add(_interfaceEditorView.Control);

			// If the base provider cannot be created, the field stays null. RaiseEvent,
			// AttachToEvent and DetachFromEvent then throw NotImplementedException, while
			// IsFunctionAvailable and CallFunction still work because they are handled here.
			try
			{
				_baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
			}
			catch
			{}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Both sub-views are disposed only when they implement IDisposable. The implementation
			// view may still be null here when Initialize never ran.
			if (disposing)
			{
				if (_interfaceEditorView as IDisposable != null)
					((IDisposable)_interfaceEditorView).Dispose();
				if (_implementationEditorView as IDisposable != null)
					((IDisposable)_implementationEditorView).Dispose();
			}
			base.Dispose( disposing );
		}
#endregion //constructor/destructor


#region public methods
		/// <summary>
		/// Initializes the POU editor. This must be called before a POU editor is used.
		/// </summary>
		/// <param name="implementationEditorView">The sub editor which will handle the POU source code editing.</param>
		public void Initialize(IEditorView implementationEditorView)
		{
			// Every member that forwards to the implementation view throws ApplicationException
			// until this has run. LargeIcon and SmallIcon return null instead.
			if (implementationEditorView == null)
				throw new ArgumentNullException("implementationEditorView");
			if (implementationEditorView.Control == null)
				throw new ArgumentException("The control of the sub-editor view is null.");
			if (implementationEditorView.Editor == null)
				throw new ArgumentException("The editor of the sub-editor view is null.");
			Debug.Assert(_interfaceEditorView != null);
			Debug.Assert(_interfaceEditorView.Control != null);

			_implementationEditorView = implementationEditorView;
			_implementationEditorView.Control.Enter += new EventHandler(OnImplementationControlEnter);

			// set layout
			_implementationEditorView.Control.Dock = DockStyle.Fill;

			_splitContainer.Panel2.Controls.Add(_implementationEditorView.Control);
		}

		public override bool Equals(object obj)
		{
			POUEditor editor = obj as POUEditor;
			// The online state is part of the identity, so the same object open offline and
			// online, or under two instance paths, counts as two different editors.
			return (editor != null && _nProjectHandle == editor._nProjectHandle &&
				_objectGuid == editor._objectGuid && 
				_onlineState.Equals(editor._onlineState));
		}
		public override int	GetHashCode()
		{
			// Built from the same three fields as Equals, so equal editors always get equal hash
			// codes.
			return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode() ^ _onlineState.GetHashCode();
		}
#endregion //public methods


#region events
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// The stored splitter state is restored before the handler is attached, so the restore
			// itself is not written back as a user move.
			LocalOptionsHelper.RestoreSplitContainerExState(_objectGuid, _splitContainer);
			_splitContainer.SplitterMoved += new SplitterEventHandler(OnSplitterMoved);
		}
		private void OnSplitterMoved(object sender, SplitterEventArgs e)
		{
			LocalOptionsHelper.StoreSplitContainerExState(_objectGuid, _splitContainer);
		}
#endregion //events


#region IEditorView Members
		/// <summary> 
		/// Highlights the textrange specified by nPostion and nLength.
		/// </summary>
		/// <param name="nPosition">The start of the range to be selected.</param>
		/// <param name="nLength">The length of the range which is to be selected.</param>
		/// <exception cref="ApplicationException">If no sub-editor has been given in the <see cref="POUEditor.Initialize"/> method.</exception>
		public void Select(long nPosition, int nLength)
		{
			if (_implementationEditorView == null)
				throw new ApplicationException("The sub-editor of this POU editor instance has not been set yet.");

			Debug.Assert(_interfaceEditorView != null);
			Debug.Assert(_interfaceEditorView.Control != null);

			// The same absolute position goes to both views, and each one handles the part of the
			// range that lies in its own text.
			_interfaceEditorView.Select(nPosition, nLength);
			_implementationEditorView.Select(nPosition, nLength);
		}

		public void Select(IEnumerable<SourceRange> selection)
		{
			MultiSelectionHelper.Select(_interfaceEditorView, selection);
			MultiSelectionHelper.Select(_implementationEditorView, selection);
		}

		public void UnmarkAll(object tag)
		{
			if (_implementationEditorView == null)
				throw new ApplicationException("The sub-editor of this POU editor instance has not been set yet.");

			Debug.Assert(_interfaceEditorView != null);
			Debug.Assert(_interfaceEditorView.Control != null);

			_interfaceEditorView.UnmarkAll(tag);
			_implementationEditorView.UnmarkAll(tag);
		}

		/// <summary>
		/// Gets the underlying editor, i.e. the current POU editor instance.
		/// </summary>
		public IEditor Editor
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Marks a text range with the given tag to highlight it.
		/// </summary>
		/// <param name="nPosition">Position of text range.</param>
		/// <param name="nLength">Length of text range.</param>
		/// <param name="tag">An arbitrary object used for marking.</param>
		/// <exception cref="ApplicationException">If no sub-editor has been given in the <see cref="POUEditor.Initialize"/> method.</exception>
		public void Mark(long nPosition, int nLength, object tag)
		{
			if (_implementationEditorView == null)
				throw new ApplicationException("The sub-editor of this POU editor instance has not been set yet.");

			Debug.Assert(_interfaceEditorView != null);
			Debug.Assert(_interfaceEditorView.Control != null);

			_interfaceEditorView.Mark(nPosition, nLength, tag);
			_implementationEditorView.Mark(nPosition, nLength, tag);
		}

		/// <summary>
		/// Gets the highlighted text range.
		/// </summary>
		/// <param name="nPosition">Out: The start of the highlighted text range.</param>
		/// <param name="nLength">Out: The length of the highlighted text range.</param>
		/// <exception cref="ApplicationException">If no sub-editor has been given in the <see cref="POUEditor.Initialize"/> method.</exception>
		public void GetSelection(out long nPosition, out int nLength)
		{
			if (_implementationEditorView == null)
				throw new ApplicationException("The sub-editor of this POU editor instance has not been set yet.");

			Debug.Assert(_interfaceEditorView != null);
			Debug.Assert(_interfaceEditorView.Control != null);

			if (_bInterfaceActive)
			{
				_interfaceEditorView.GetSelection(out nPosition, out nLength);
			}
			else
			{
				_implementationEditorView.GetSelection(out nPosition, out nLength);

				// in case of a function block, no POU implementation is available
				// since the active part is moved to the post implementation the selection is empty here
				// if the selection is -1 (empty) return the interface selecion
				if (nPosition == -1)
				{
					_interfaceEditorView.GetSelection(out nPosition, out nLength);
				}
			}
		}


		public IEnumerable<SourceRange> GetSelection()
		{
			if (_bInterfaceActive)
				return MultiSelectionHelper.GetSelection(_interfaceEditorView);
			else
			{
				IEnumerable<SourceRange> selection = MultiSelectionHelper.GetSelection(_implementationEditorView);

				// in case of a function block, no POU implementation is available
				// since the active part is moved to the post implementation the selection is empty here
				// if the selection is empty return the interface selection
				if (MultiSelectionHelper.IsSelectionEmpty(selection))
					return MultiSelectionHelper.GetSelection(_interfaceEditorView);

				return selection;
			}
		}

		/// <summary>
		/// Compares two textranges specified by the start positions in text. 
		/// If in interface: 'start of implementation' is always bigger than all positions in interface.
		/// </summary>
		/// <param name="nPosition1">The start position in text of the first range</param>
		/// <param name="nPosition2">The start position in text of the second range</param>
		/// <returns>
		/// Less than zero if nPosition1 &lt; nPosition2.
		/// Zero if nPosition1 == nPosition2.
		/// Greater than zero if nPosition1 &gt; nPosition2.
		/// </returns>
		/// <see cref="ComparePositions"/>
		/// <exception cref="ApplicationException">If no sub-editor has been given in the <see cref="POUEditor.Initialize"/> method.</exception>
		public int ComparePositions(long nPosition1, long nPosition2)
		{
			if (_implementationEditorView == null)
				throw new ApplicationException("The sub-editor of this POU editor instance has not been set yet.");

			Debug.Assert(_interfaceEditorView != null);

			IMetaObject pouMetaObject = GetObjectToRead();
			Debug.Assert(pouMetaObject != null);
			IPOUObject pou = pouMetaObject.Object as IPOUObject;
			Debug.Assert(pou != null);

			// A position counts as part of the implementation when the implementation has text at
			// it. Any implementation position ranks after any declaration position: if nPosition1
			// is in the implementation and nPosition2 is not, the result is 1 without asking
			// either view.
			bool bPosition1InImplementation = 
				pou.Implementation.GetPositionText(nPosition1) != null;
			bool bPosition2InImplementation = 
				pou.Implementation.GetPositionText(nPosition2) != null;
			if (bPosition1InImplementation)
				if (bPosition2InImplementation)
					return _implementationEditorView.ComparePositions(nPosition1, nPosition2);
				else
					return 1;
			else
				if (bPosition2InImplementation)
				return -1;
			else
				return _interfaceEditorView.ComparePositions(nPosition1, nPosition2);
		}

		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			if (_implementationEditorView == null)
				throw new ApplicationException("The sub-editor of this POU editor instance has not been set yet.");

			Debug.Assert(_interfaceEditorView != null);
			Debug.Assert(_interfaceEditorView.Control != null);

			if (_bInterfaceActive)
				return _interfaceEditorView.CanExecuteStandardCommand(commandGuid);
			else
				return _implementationEditorView.CanExecuteStandardCommand(commandGuid);
		}
		
		/// <summary>
		/// Gets the user control.
		/// </summary>
		public System.Windows.Forms.Control Control
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Gets the panes within this view.
		/// </summary>
		public System.Windows.Forms.Control[] Panes
		{
			get
			{
				if (_implementationEditorView == null)
					throw new ApplicationException("The sub-editor of this POU editor instance has not been set yet.");

				// The declaration pane always comes first, matching the top-to-bottom layout.
				return new Control[] { _interfaceEditorView.Control, _implementationEditorView.Control };
			}
		}
#endregion //IEditorView Members



#region IView Members

		public Icon LargeIcon
		{
			get
			{
				if (_implementationEditorView == null)
					return null;

				return _implementationEditorView.LargeIcon;
			}
		}

		/// <summary>
		/// Title of editor window, usually object name.
		/// </summary>
		public string Caption
		{
			get
			{
				return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name;
			}
		}

		/// <summary>
		/// Gets descriptive information on the view.
		/// </summary>
		public string Description
		{
			get
			{
				return string.Format("{0}\r\n{1}",
					SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid),
					StringHelper.GetOnlineStateString(_onlineState.OnlineApplication, _onlineState.InstancePath));
			}
		}

		/// <summary>
		/// Indicates the position, if the view is docked initially.
		/// </summary>
		public DockingPosition DefaultDockingPosition
		{
			get
			{
				return DockingPosition.Document;
			}
		}

		/// <summary>
		/// Executes the command given by its guid (taken from CommandManager).
		/// </summary>
		/// <exception cref="ApplicationException">If no sub-editor has been given in the <see cref="POUEditor.Initialize"/> method.</exception>
		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if (_implementationEditorView == null)
				throw new ApplicationException("The sub-editor of this POU editor instance have not been set yet.");

			Debug.Assert(_interfaceEditorView != null);
			Debug.Assert(_interfaceEditorView.Control != null);

			if (_bInterfaceActive)
				_interfaceEditorView.ExecuteStandardCommand(commandGuid);
			else
				_implementationEditorView.ExecuteStandardCommand(commandGuid);
		}

		public Icon SmallIcon
		{
			get
			{
				if (_implementationEditorView == null)
					return null;

				return _implementationEditorView.SmallIcon;
			}
		}

		/// <summary>
		/// Gets the positions where this view may be docked.
		/// </summary>
		public DockingPosition PossibleDockingPositions
		{
			get
			{
				return DockingPosition.Document; // editor tabs cannot be docked into the docking manager
			}
		}
#endregion //IView Members



#region IEditor members
		/// <summary>
		/// Gets the object to make use of. This method is typically used
		/// if the user actually wants to read.
		/// </summary>
		/// <returns> Current object (owned by document manager or project).
		/// </returns>
		public IMetaObject GetObjectToRead()
		{
			if (_metaObject == null)
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
			return _metaObject;
		}

		/// <summary>
		/// Re-reads the object from persistent storage medium.
		/// </summary>
		/// <exception cref="ApplicationException">If no sub-editor has been given in the <see cref="POUEditor.Initialize"/> method.</exception>
		public void Reload()
		{
			if (_implementationEditorView == null || _implementationEditorView.Editor == null)
				throw new ApplicationException("The sub-editor of this POU editor instance have not been set yet.");
			// Dropping the cached object makes the next GetObjectToRead fetch it again from the
			// object manager.
			_metaObject = null;

			Debug.Assert(_interfaceEditorView != null);

			_interfaceEditorView.Reload();

			if (_implementationEditorView.Editor != this) // (implementation editor is not a part of this POU editor)
				_implementationEditorView.Editor.Reload();
		}

		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		/// <summary>
		/// Binds a meta object to editor. Parameters are used as criteria for to get the object
		/// within the framework.
		/// </summary>
		/// <param name="nProjectHandle">The project handle of the meta object.</param>
		/// <param name="objectGuid">The guid of the meta object.</param>
		/// <exception cref="ApplicationException">If no sub-editor has been given in the <see cref="POUEditor.Initialize"/> method.</exception>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			// The handle, guid and cache are updated before the sub-editor check, so they already
			// hold the new object even if the check throws.
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_metaObject = null;

			if (_implementationEditorView == null || _implementationEditorView.Editor == null)
				throw new ApplicationException("The sub-editor of this POU editor instance have not been set yet.");

			Debug.Assert(_interfaceEditorView != null);

			_interfaceEditorView.SetObject(nProjectHandle, _objectGuid);

			// The sub-editor is bound only when it is a separate editor. When it is this one, the
			// fields above already bind it.
			if (_implementationEditorView.Editor != this) // (implementation editor is not a part of this POU editor)
				_implementationEditorView.Editor.SetObject(nProjectHandle, _objectGuid);
		}

		/// <summary>
		/// Get integer value that uniquely identifies project.
		/// </summary>
		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
		}

		/// <summary>
		/// Saves the object to persistent storage medium if it has been changed.
		/// </summary>
		/// <param name="bCommit">True: changes will become visible within project. This is typically
		/// used when the user wants to write back his changes. False: changes will become visible
		/// within project only after closing and opening. This is typically
		/// used when changing state during transaction handling.
		/// </param>
		/// <exception cref="ApplicationException">If no sub-editor has been given in the <see cref="POUEditor.Initialize"/> method.</exception>
		public void Save(bool bCommit)
		{
			if (_implementationEditorView == null || _implementationEditorView.Editor == null)
				throw new ApplicationException("The sub-editor of this POU editor instance have not been set yet.");

			Debug.Assert(_interfaceEditorView != null);

			_interfaceEditorView.Save(bCommit);

			// When the implementation view's editor is this POU editor, it is not saved again,
			// because that would call straight back into this method.
			if (_implementationEditorView.Editor != this) // (implementation editor is not a part of this POU editor)
				_implementationEditorView.Editor.Save(bCommit);

			// Only a modifiable copy is written back. The cache is cleared afterwards, so the next
			// read fetches the stored object again instead of the copy that was just handed over.
			if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
			{
				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, Editor);
				_metaObject = null;
			}
		}

		/// <summary>
		/// Gets object to be modified. This sets the dirty flag and the framework starts transaction handling.
		/// </summary>
		/// <returns> Current object ready to read/write. Owned by document manager or if open by project 
		/// system.</returns>
		public IMetaObject GetObjectToModify()
		{
			// Returns null instead of throwing, both when a protector vetoes the change and when
			// anything in here fails, so callers must treat null as "do not modify". Protectors
			// are asked only when the object is generateable, and the first one that sets an
			// exception on the event args stops the loop.
			try
			{
				IMetaObject metaObject = _metaObject != null ? _metaObject : SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
				if (metaObject.Object is IGenerateableObject)
				{
					MetaObjectCancelEventArgs e = new MetaObjectCancelEventArgs(metaObject);
					foreach (IGeneratedObjectProtector protector in S_PROTECTORS)
					{
						protector.CheckPermissionToModify(Editor, e);
						if (e.Exception != null)
							return null;
					}
				}
				// The cached object is reused only when it is already a modifiable copy. A read
				// copy is replaced by a fresh modifiable one, which is then cached so later calls
				// and Save use the same instance.
				if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
					return _metaObject;

				_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
				return _metaObject;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the text document view for the interface text.
		/// </summary>
		public IEditorView InterfaceEditorView
		{
			get
			{
				return _interfaceEditorView;
			}
		}

		/// <summary>
		/// Gets the text document view for the implementation text.
		/// </summary>
		public IEditorView ImplementationEditorView
		{
			get
			{
				return _implementationEditorView;
			}
		}
#endregion


#region IPrintableEx Members
	public IPrintPainterEx CreatePrintPainter(long nPosition, int nLength)
	{ 
		return new POUPrintPainter(_interfaceEditorView, _implementationEditorView, nPosition, nLength);
	}
#endregion


#region Component Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// POUEditor
			// 
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "POUEditor";
			this.Size = new System.Drawing.Size(320, 480);
			this.ResumeLayout(false);
		}

		private void OnInfoBarHeaderClick(object sender, EventArgs e)
		{
			IMetaObjectStub pouStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
			Debug.Assert(pouStub != null);

			SystemInstances.Engine.Frame.OpenEditorView(pouStub, Guid.Empty, null);
		}
#endregion



#region IOnlineUIEditor Interface

		/// <summary>
		/// Set from the Enter events of the two sub-controls. It starts false, so commands,
		/// selection and breakpoint positions go to the implementation until the declaration part
		/// gets focus.
		/// </summary>
		private bool _bInterfaceActive;
		private void OnInterfaceControlEnter(object sender, EventArgs e)
		{
			_bInterfaceActive = true;
		}

		private void OnImplementationControlEnter(object sender, EventArgs e)
		{
			// Leaving the declaration part for the code part saves the whole editor first, so
			// declaration changes are stored before the code is edited. A failing save is ignored
			// so that the focus change still goes through.
			if (_bInterfaceActive)
			{
				try
				{
					SystemInstances.Engine.EditorManager.SaveEditor(Editor, true);
				}
				catch
				{}
			}
			_bInterfaceActive = false;
		}

		/// <summary>
		/// The protector hooks are static, so every POU editor instance consults the same set.
		/// </summary>
		static private readonly HookCollection<IGeneratedObjectProtector> S_PROTECTORS
			= new HookCollection<IGeneratedObjectProtector>();

		public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
		{
			if (uiServices == null)
				throw new ArgumentNullException("uiServices");
			return uiServices.SelectOnlineState(Editor.ProjectHandle, Editor.ObjectGuid, out onlineState);
		}

		OnlineState _onlineState;
		public OnlineState OnlineState
		{
			get
			{
				return _onlineState;
			}
			set
			{
				if (_implementationEditorView == null || _implementationEditorView.Editor == null)
					throw new ApplicationException("The sub-editor of this POU editor instance has not been set yet.");

				// An empty application guid means offline: the instance path header is hidden.
				// Online, the header shows the path and a click on it opens the object.
				if (value.OnlineApplication == Guid.Empty)
				{
					_infoBarControl.HeaderVisible = false;
				}
				else
				{
					_infoBarControl.HeaderText = value.InstancePath;
					_infoBarControl.HeaderVisible = true;
				}

				// redirect the OnlineState function to sub-editors (if they support it)
				if (_interfaceEditorView as IHasOnlineMode != null)
					((IHasOnlineMode)_interfaceEditorView).OnlineState = value;
				// Sub-views that do not support online mode keep their previous state.
				if (_implementationEditorView as IHasOnlineMode != null)
					((IHasOnlineMode)_implementationEditorView).OnlineState = value;
				// backup the value in a local variable
				_onlineState = value;
				// notify frame
				SystemInstances.Engine.Frame.UpdateCaption(this);
			}
		}

#endregion


#region IGenericInterfaceExtensionProvider Members
		IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
		static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
		/// <summary>From the interface PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider</summary>
		public void RaiseEvent (string stEvent, XmlDocument eventData)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			else
			    throw new NotImplementedException ();
		}
		
		/// <summary>From the interface PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider</summary>
		public void AttachToEvent (string stEvent, GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.AttachToEvent (stEvent, callback);
			else
			    throw new NotImplementedException ();
		}
		
		/// <summary>From the interface PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider</summary>
		public void DetachFromEvent (string stEvent, GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
				_baseGenericInterfaceExtensionProvider.DetachFromEvent (stEvent, callback);
			else
			    throw new NotImplementedException ();
		}
		
		/// <summary>From the interface PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider</summary>
		public bool IsFunctionAvailable (string stFunction)
		{
			// UndoableReplace is the only function offered. Any other name returns false.
			if (stFunction == null)
				throw new ArgumentNullException ("stFunction");
			
			switch (stFunction)
			{
				case "UndoableReplace":
					return true;
				default:
					break;
			}
			return false;
		}
		
		/// <summary>From the interface PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider</summary>
		public XmlDocument CallFunction (string stFunction, XmlDocument functionData)
		{
			if (stFunction == null)
				throw new ArgumentNullException ("stFunction");
			if (functionData == null)
				throw new ArgumentNullException ("functionData");
			// The result always has an "Output" root. Unknown functions return it empty. For
			// UndoableReplace it holds "true" or "false", e.g. input nPosition 120, nLength 5,
			// stReplacement "x" gives "true" once a part accepts the replace.
			XmlDocument output = new XmlDocument ();
			output.AppendChild (output.CreateElement ("Output"));
			
			switch (stFunction)
			{
				case "UndoableReplace":
				{
					long nPosition;
					int nLength;
					string stReplacement;
					// Each child element must be present and parseable. A missing element throws
					// NullReferenceException and bad numbers throw FormatException, and both reach
					// the caller.
					nPosition = long.Parse (functionData.DocumentElement ["nPosition"].InnerText);
					nLength = int.Parse (functionData.DocumentElement ["nLength"].InnerText);
					stReplacement = functionData.DocumentElement ["stReplacement"].InnerText;
					output.DocumentElement.InnerText = XmlConvert.ToString (UndoableReplace (nPosition, nLength, stReplacement));
					break;
				}
				default:
					break;
			}
			return output;
		}
#endregion

		/// <summary>
		/// The declaration part is tried first, the implementation part second. Each part tries its
		/// direct replace before the generic function call, and the first part that reports success
		/// wins. The result is false only when no part accepts.
		/// </summary>
		public bool UndoableReplace(long nPosition, int nLength, string stReplacement)
		{
			if( _interfaceEditorView != null )
			{
				if( _interfaceEditorView is IEditorBasedFindReplace )
					if( ((IEditorBasedFindReplace)_interfaceEditorView).UndoableReplace(nPosition, nLength, stReplacement) )
						return true;

				if( _interfaceEditorView is IGenericInterfaceExtensionProvider )
					if( ((IGenericInterfaceExtensionProvider)_interfaceEditorView).IsFunctionAvailable("UndoableReplace") )
					{
						XmlDocument functionInput = new XmlDocument();

						functionInput.AppendChild(functionInput.CreateElement("Input"));

						functionInput.DocumentElement.AppendChild(functionInput.CreateElement("nPosition"));
						functionInput.DocumentElement["nPosition"].InnerText = nPosition.ToString();

						functionInput.DocumentElement.AppendChild(functionInput.CreateElement("nLength"));
						functionInput.DocumentElement["nLength"].InnerText = nLength.ToString();

						functionInput.DocumentElement.AppendChild(functionInput.CreateElement("stReplacement"));
						functionInput.DocumentElement["stReplacement"].InnerText = stReplacement;

						XmlDocument functionOutput = ((IGenericInterfaceExtensionProvider)_interfaceEditorView).CallFunction("UndoableReplace", functionInput);
						// bool.Parse accepts the "true"/"false" text written by XmlConvert in
						// CallFunction.
						if( (functionOutput != null) && bool.Parse(functionOutput.DocumentElement.InnerText) )
							return true;
					}
			}

			if( _implementationEditorView != null )
			{
				if( _implementationEditorView is IEditorBasedFindReplace )
					if( ((IEditorBasedFindReplace)_implementationEditorView).UndoableReplace(nPosition, nLength, stReplacement) )
						return true;

				// The generic call goes through the implementation view's editor here, while the
				// declaration part is asked through the view itself.
				if( _implementationEditorView.Editor is IGenericInterfaceExtensionProvider )
					if( ((IGenericInterfaceExtensionProvider)_implementationEditorView.Editor).IsFunctionAvailable("UndoableReplace") )
					{
						XmlDocument functionInput = new XmlDocument();

						functionInput.AppendChild(functionInput.CreateElement("Input"));

						functionInput.DocumentElement.AppendChild(functionInput.CreateElement("nPosition"));
						functionInput.DocumentElement["nPosition"].InnerText = nPosition.ToString();

						functionInput.DocumentElement.AppendChild(functionInput.CreateElement("nLength"));
						functionInput.DocumentElement["nLength"].InnerText = nLength.ToString();

						functionInput.DocumentElement.AppendChild(functionInput.CreateElement("stReplacement"));
						functionInput.DocumentElement["stReplacement"].InnerText = stReplacement;

						XmlDocument functionOutput = ((IGenericInterfaceExtensionProvider)_implementationEditorView.Editor).CallFunction("UndoableReplace", functionInput);
						if( (functionOutput != null) && bool.Parse(functionOutput.DocumentElement.InnerText) )
							return true;
					}
			}

			return false;
		}

		public void OnVisibilityChanged(bool bVisible)
		{
			if( _interfaceEditorView is INotifyOnVisibilityChanged )
				((INotifyOnVisibilityChanged)_interfaceEditorView).OnVisibilityChanged(bVisible);

			if( _implementationEditorView is INotifyOnVisibilityChanged )
				((INotifyOnVisibilityChanged)_implementationEditorView).OnVisibilityChanged(bVisible);
		}

		public void EnableVisibilityChangeNotification()
		{
			if( _interfaceEditorView is INotifyOnVisibilityChanged )
				((INotifyOnVisibilityChanged)_interfaceEditorView).EnableVisibilityChangeNotification();

			if( _implementationEditorView is INotifyOnVisibilityChanged )
				((INotifyOnVisibilityChanged)_implementationEditorView).EnableVisibilityChangeNotification();
		}

		public long ModifyPositionForBreakpoint(long nPosition)
		{
			long nModifiedPosition = nPosition;

			// The position is adjusted only while the code part is active. A breakpoint position
			// in the declaration part is returned unchanged.
			if (_implementationEditorView is IHasModifiableBreakpoints)
				if (!_bInterfaceActive)
					nModifiedPosition = ((IHasModifiableBreakpoints)_implementationEditorView).ModifyPositionForBreakpoint(nPosition);
			
			return nModifiedPosition;
		}

		public void SelectPositionForBreakpoint(long nPosition, int nLength)
		{
			// Views without their own breakpoint handling fall back to selecting the range in both
			// parts.
			if (_implementationEditorView is IHasModifiableBreakpoints)
				((IHasModifiableBreakpoints)_implementationEditorView).SelectPositionForBreakpoint(nPosition, nLength);
			else
				Select(nPosition, nLength);
		}


#region IOnlineUIEditor Members

		public bool FlowControlEnabled
		{
			get
			{
				return (_implementationEditorView as IHasOnlineMode3 != null && 
					((IHasOnlineMode3)_implementationEditorView).FlowControlEnabled);
			}
			set
			{
				if (_implementationEditorView as IHasOnlineMode3 != null)
					((IHasOnlineMode3)_implementationEditorView).FlowControlEnabled = value;
			}
		}

#endregion
#region INotifyOnVisibilityChanged Members

		public bool NotifyOnly()
		{	
			return false;
		}

#endregion

#region IViewHasMovableSplitter Members
		/// <summary>Current position of splitter.</summary>
		public MovableSplitterPosition MovableSplitterPosition
		{
			get 
			{
				// If both panels report minimized, Panel1Min is returned because it is checked
				// first.
				if (_splitContainer.Panel1Minimized)
					return MovableSplitterPosition.Panel1Min;
				if (_splitContainer.Panel2Minimized)
					return MovableSplitterPosition.Panel2Min;
				return MovableSplitterPosition.Normal;
			}
			set 
			{
				// Values outside the three known positions leave the splitter unchanged.
				switch (value)
				{
					case MovableSplitterPosition.Panel1Min:
						_splitContainer.MinimizePanel1();
						break;
					case MovableSplitterPosition.Panel2Min:
						_splitContainer.MinimizePanel2();
						break;
					case MovableSplitterPosition.Normal:
						_splitContainer.RestorePanels();
						break;
				}
			}
		}
#endregion
	}
}
