/*
 * Wraps a sub-editor view given to Initialize inside an info-bar panel and presents it as a
 * transition editor. Selection, marking, commands, printing, find/replace, breakpoint and
 * online-mode calls are forwarded to that view. Initialize has to run first: until then most
 * members throw ApplicationException, and the icon getters return null. SetObject records the
 * project handle and object GUID. GetObjectToRead, GetObjectToModify, Save and Reload share one
 * cached meta object, and Save writes it back and then clears it. Setting OnlineState shows the
 * instance path in the panel header, and clicking that header opens an editor view for the same
 * object.
 */
#region Using directives
using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.POUEditor;

using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.TransitionObject;

#endregion

namespace PELTELOR.ElreVia.TransitionEditor
{
	/// <summary>
	/// Acts as both view and editor, because Control and Editor both return this instance; the
	/// sub-editor's own editor is called only where it is a different object.
	/// </summary>
	[TypeGuid("{8BA0AB49-7356-4680-9A53-1440E4791B04}")]
	public class TransitionEditor : UserControl, PELTELOR.ElreVia.TransitionEditor.ITransitionEditor, IEditorView, IView, IEditor, IHasOnlineMode3, IHasOnlineMode2, IHasOnlineMode, IPrintableEx, IGenericInterfaceExtensionProvider, IEditorBasedFindReplace, INotifyOnVisibilityChanged, IHasModifiableBreakpoints, ISupportsMultiSelection
	{
		#region Fields

		/// <summary>
		/// Component type that the constructor asks ComponentManager to create; the result receives
		/// the generic event calls.
		/// </summary>
		private static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");

		/// <summary>
		/// Set by Initialize and null before that; the guarded members check it and throw
		/// ApplicationException while it is null.
		/// </summary>
		private IEditorView _implementationEditorView;

		/// <summary>
		/// Together with _objectGuid, identifies the edited object; both are set by SetObject and
		/// stay 0 and Guid.Empty before that call.
		/// </summary>
		private int _nProjectHandle;
		private Guid _objectGuid;
		/// <summary>
		/// Cached object shared by the read, modify and save members; it may hold a read copy or a
		/// modifiable object, and SetObject, Reload and Save reset it to null.
		/// </summary>
		private IMetaObject _metaObject;
		/// <summary>
		/// Last value assigned through OnlineState; Equals and GetHashCode include it, so the same
		/// object opened offline and online gives two unequal editors.
		/// </summary>
		private OnlineState _onlineState;

		/// <summary>
		/// Stays null if creating the component failed; RaiseEvent, AttachToEvent and
		/// DetachFromEvent then throw NotImplementedException.
		/// </summary>
		private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;

		/// <summary>
		/// Hosts the sub-editor's control as its content, and shows the instance path in its header
		/// while the editor is online.
		/// </summary>
		private InfoBarControl _basePanel = new InfoBarControl();

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs an instance.
		/// </summary>
		public TransitionEditor()
		{
			// Any exception from creating or casting the component is swallowed, so the
			// constructor still succeeds and only the event members fail later.
			try
			{
				_baseGenericInterfaceExtensionProvider = (IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER);
			}
			catch
			{
			}
		}

		#endregion

		#region Extended 'Object' members implementation

		public override bool Equals(object obj)
		{
			TransitionEditor otherEditor = obj as TransitionEditor;
			// Two editors are equal only when the project handle, object GUID and online state all
			// match; any other object, including null, is unequal.
			return otherEditor != null && _nProjectHandle == otherEditor._nProjectHandle && _objectGuid == otherEditor._objectGuid && _onlineState.Equals(otherEditor._onlineState);
		}

		public override int GetHashCode()
		{
			// Combines with XOR the same three values that Equals compares, so equal editors
			// always produce the same hash.
			return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode() ^ _onlineState.GetHashCode();
		}

		#endregion

		#region 'IEditor' implementation

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		/// <param name="implementationEditorView">Implementation of actual sub-editor used as <b>Transition</b> editor.</param>
		public void Initialize(IEditorView implementationEditorView)
		{
			// Validate argument
			if(implementationEditorView == null)
			{
				throw new ArgumentNullException("implementationEditorView");
			}
			// The sub-editor needs both parts: its control is hosted in the panel, and its editor
			// receives SetObject, Save and Reload.
			if(implementationEditorView.Control == null)
			{
				throw new ArgumentException("The control of the sub-editor view is null.");
			}
			if(implementationEditorView.Editor == null)
			{
				throw new ArgumentException("The editor of the sub-editor view is null.");
			}
			else
			{/*nothing*/}

			_implementationEditorView = implementationEditorView;
			// Fill docking makes the hosted control take the panel's whole content area.
			_implementationEditorView.Control.Dock = DockStyle.Fill;

			// add editor view to info bar control
			_basePanel.HeaderVisible = false;
			_basePanel.ContentControl = implementationEditorView.Control;
			_basePanel.Dock = DockStyle.Fill;
			// Removing the handler before adding it keeps one subscription, even when Initialize
			// runs more than once.
			_basePanel.HeaderClick -= new EventHandler(OnBasePanelHeaderClick);
			_basePanel.HeaderClick += new EventHandler(OnBasePanelHeaderClick);
			// Clearing first ensures that a repeated Initialize leaves the panel as the only child
			// control.
			this.Controls.Clear();
			this.Controls.Add(_basePanel);
		}

		public IEditorView ImplementationEditorView
		{
			get
			{
				return _implementationEditorView;
			}
		}

		public void Select(long nPosition, int nLength)
		{
			// Validate state
			if(_implementationEditorView == null)
			{
				throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
			}
			else
			{/*nothing*/}

			_implementationEditorView.Select(nPosition, nLength);
		}

        /// <summary>
        /// The range list is passed, together with the sub-editor view, to MultiSelectionHelper,
        /// which performs the selection.
        /// </summary>
        public void Select(IEnumerable<SourceRange> selection)
        {
            MultiSelectionHelper.Select(_implementationEditorView, selection);
        }

		public void UnmarkAll(object tag)
		{
			// Validate state
			if(_implementationEditorView == null)
			{
				throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
			}
			else
			{/*nothing*/}

			_implementationEditorView.UnmarkAll(tag);
		}

		/// <summary>
		/// Returns this wrapper rather than the sub-editor's editor, so callers save, reload and
		/// read the object identity through this class.
		/// </summary>
		public IEditor Editor
		{
			get
			{
				return this;
			}
		}

		public void Mark(long nPosition, int nLength, object tag)
		{
			// Validate state
			if(_implementationEditorView == null)
			{
				throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
			}
			else
			{/*nothing*/}

			_implementationEditorView.Mark(nPosition, nLength, tag);
		}

		public void GetSelection(out long nPosition, out int nLength)
		{
			// Validate state
			if(_implementationEditorView == null)
			{
				throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
			}
			else
			{/*nothing*/}

			_implementationEditorView.GetSelection(out nPosition, out nLength);
		}

        public IEnumerable<SourceRange> GetSelection()
        {
            return MultiSelectionHelper.GetSelection(_implementationEditorView);
        }

		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			// Validate state
			if(_implementationEditorView == null)
			{
				throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
			}
			else
			{/*nothing*/}
	
			return _implementationEditorView.CanExecuteStandardCommand(commandGuid);
		}

		#endregion
	
		#region 'IView' implementation

		public Control Control
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Reports only the sub-editor's control as a pane, not the info-bar panel that contains
		/// it.
		/// </summary>
		public Control[] Panes
		{
			get
			{
				// Validate state
				if(_implementationEditorView == null)
				{
					throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
				}
				else
				{/*nothing*/}

				return new Control[] { _implementationEditorView.Control };
			}
		}

		public Icon LargeIcon
		{
			get
			{
				if(_implementationEditorView == null)
				{
					return null;
				}
				else
				{
					return _implementationEditorView.LargeIcon;
				}
			}
		}
	
		/// <summary>
		/// Builds "Parent.Name" when the object stub has a parent GUID, and otherwise only the
		/// name; for example, a transition T1 whose parent is named P gives "P.T1".
		/// </summary>
		public string Caption
		{
			get
			{
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
				Debug.Assert(metaObjectStub != null);
				
				if(metaObjectStub.ParentObjectGuid != Guid.Empty)
				{
					IMetaObjectStub parentMetaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, metaObjectStub.ParentObjectGuid);
					Debug.Assert(parentMetaObjectStub != null);
					return String.Format("{0}.{1}", parentMetaObjectStub.Name, metaObjectStub.Name);
				}
				else
				{
					return metaObjectStub.Name;
				}
			}
		}

		public string Description
		{
			get
			{
				// Puts the full object name on the first line and the online-state text from
				// StringHelper on the second, separated by CR LF.
				return String.Format("{0}\r\n{1}", SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid), StringHelper.GetOnlineStateString(_onlineState.OnlineApplication, _onlineState.InstancePath));
			}
		}

		public PELTELOR.ElreVia.Core.Views.DockingPosition DefaultDockingPosition
		{
			get
			{
				// Tabbed is both the default position and, as PossibleDockingPositions shows, the
				// only allowed one.
				return DockingPosition.Tabbed;
			}
		}
		
		public void ExecuteStandardCommand(Guid commandGuid)
		{
			// Validate state
			if(_implementationEditorView == null)
			{
				throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
			}
			else
			{/*nothing*/}

			_implementationEditorView.ExecuteStandardCommand(commandGuid);
		}

		public Icon SmallIcon
		{
			get
			{
				if(_implementationEditorView == null)
				{
					return null;
				}
				else
				{
					return _implementationEditorView.SmallIcon;
				}
			}
		}

		public PELTELOR.ElreVia.Core.Views.DockingPosition PossibleDockingPositions
		{
			get
			{
				return DockingPosition.Tabbed;
			}
		}

		#endregion

		#region 'ITransitionEditor' implementation

		public IMetaObject GetObjectToRead()
		{
			// Loads the object only when nothing is cached; if GetObjectToModify has already
			// filled the cache, that modifiable object is returned instead of a read copy.
			if(_metaObject == null)
			{
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
			}
			return _metaObject;
		}

		public void Reload()
		{
			// Validate state
			if(_implementationEditorView == null || _implementationEditorView.Editor == null)
			{
				throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
			}
			else
			{/*nothing*/}

			// Reload only drops the cache, so the next read or modify call fetches the object
			// again from the object manager.
			_metaObject = null;
			// Skipping the call when the sub-editor's editor is this instance prevents endless
			// recursion into this same method; SetObject and Save use the same check.
			if(_implementationEditorView.Editor != this)
			{
				_implementationEditorView.Editor.Reload();
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			// The handle, GUID and cache change before the state check below, so they are updated
			// even when the call then throws because no sub-editor is set.
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_metaObject = null;

			// Validate state
			if(_implementationEditorView == null || _implementationEditorView.Editor == null)
			{
				throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
			}
			else
			{/*nothing*/}

			if(_implementationEditorView.Editor != this)
			{
				_implementationEditorView.Editor.SetObject(nProjectHandle, objectGuid);
			}
		}

		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
		}

		public void Save(bool bCommit)
		{
			// Validate state
			if(_implementationEditorView == null || _implementationEditorView.Editor == null)
			{
				throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
			}
			else
			{/*nothing*/}

			// Does nothing unless the cache holds a modifiable object, that is, unless
			// GetObjectToModify ran after the last SetObject, Reload or Save.
			if(_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
			{
				if(_implementationEditorView.Editor != this)
				{
					// The sub-editor saves first; the object manager then stores the cached object
					// with this editor as its editor argument, and the cache is cleared.
					_implementationEditorView.Editor.Save(bCommit);
				}
				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this.Editor);
				_metaObject = null;
			}
		}

		public IMetaObject GetObjectToModify()
		{
			try
			{
				// A cached object is reused only if it is already modifiable; a cached read copy
				// is replaced by a modifiable one.
				if(_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
				{
					return _metaObject;
				}
				else
				{
					_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
					return _metaObject;
				}
			}
			catch
			{
				// Any failure returns null; because the assignment never completes, the previous
				// cache is left as it was.
				return null;
			}
		}

		public int ComparePositions(long nPosition1, long nPosition2)
		{
			// Validate state
			if(_implementationEditorView == null)
			{
				throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
			}
			else
			{/*nothing*/}
			
			return _implementationEditorView.ComparePositions(nPosition1, nPosition2);
		}

		public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
		{
			if(uiServices == null)
			{
				throw new ArgumentNullException("uiServices");
			}
			else
			{/*nothing*/}

			// Goes through Editor, which is this instance, so the handle and GUID are the ones
			// last given to SetObject.
			return uiServices.SelectOnlineState(this.Editor.ProjectHandle, this.Editor.ObjectGuid, out onlineState);
		}

		public OnlineState OnlineState
		{
			set
			{
				// Validate arguments and state
				if(_implementationEditorView == null || _implementationEditorView.Editor == null)
				{
					throw new ApplicationException("The sub-editor of this transition editor instance has not been set yet.");
				}
				else
				{/*nothing*/}

				// Set BasePanel caption
				if(value.OnlineApplication == Guid.Empty)
				{
					_basePanel.HeaderVisible = false;
				}
				else
				{
					_basePanel.HeaderText = value.InstancePath;
					_basePanel.HeaderVisible = true;
				}

				// Set implementation view's online state if it has one
				if(_implementationEditorView is IHasOnlineMode)
				{
					((IHasOnlineMode)_implementationEditorView).OnlineState = value;
				}

				// Remember in member and update the owning frame's caption
				_onlineState = value;
				// The field is assigned before the frame is asked to update the caption, so
				// Description and Equals already reflect the new state.
				SystemInstances.Engine.Frame.UpdateCaption(this);
			}
			get
			{
				return _onlineState;
			}
		}

		#endregion

		#region Event handling

		private void OnBasePanelHeaderClick(object sender, EventArgs e)
		{
			// The header is visible only while the editor is online, so this asks the frame to
			// open an editor view for the same object stub.
			IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
			Debug.Assert(metaObjectStub != null);
			SystemInstances.Engine.Frame.OpenEditorView(metaObjectStub, Guid.Empty, null);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			if(_basePanel != null)
			{
				// Unsubscribing when the handle is destroyed removes the panel's reference to this
				// handler; a later Initialize subscribes it again.
				_basePanel.HeaderClick -= new EventHandler(OnBasePanelHeaderClick);
			}
		}
		#endregion

		#region IPrintableEx implementation

		public IPrintPainterEx CreatePrintPainter(long nPosition, int nLength)
		{
			// Prefers the IPrintable painter, wrapped to fit IPrintPainterEx, and falls back to
			// the sub-editor's own IPrintableEx. Returns null when the sub-editor supports neither
			// interface or is not set.
			IPrintable printable = _implementationEditorView as IPrintable;
			if(printable != null)
			{
				return new PrintPainterWrapper(printable.CreatePrintPainter(nPosition, nLength));
			}
			else
			{
				IPrintableEx printableEx = _implementationEditorView as IPrintableEx;
				return printableEx != null ? printableEx.CreatePrintPainter(nPosition, nLength) : null;
			}
		}
		#endregion

		#region IGenericInterfaceExtensionProvider implementation

		public void RaiseEvent(string stEvent, XmlDocument eventData)
		{
			// Forwards to the base provider created in the constructor; the same pattern is used
			// for attaching and detaching.
			if(_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		public void AttachToEvent(string stEvent, GenericEventDelegate callback)
		{
			if(_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
		{
			if(_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		public bool IsFunctionAvailable(string stFunction)
		{
			if(stFunction == null)
			{
				throw new ArgumentNullException("stFunction");
			}
			else
			{/*nothing*/}
			
			// Only "UndoableReplace" is offered, and the name must match exactly, including case.
			switch(stFunction)
			{
				case "UndoableReplace" :
					return true;
				default :
					return false;
			}
		}

		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			if(stFunction == null)
			{
				throw new ArgumentNullException("stFunction");
			}
			else
			{/*nothing*/}

			if(functionData == null)
			{
				throw new ArgumentNullException("functionData");
			}
			else
			{/*nothing*/}
	
			// The reply is always a document with root "Output". An unknown function name leaves
			// it empty; otherwise it holds "true" or "false" written by XmlConvert.
			XmlDocument output = new XmlDocument();
			output.AppendChild(output.CreateElement("Output"));
			switch(stFunction)
			{
				case "UndoableReplace" :
					// Expects root children nPosition, nLength and stReplacement. For example, 10,
					// 3 and "x" replace 3 characters at position 10. A missing child throws
					// NullReferenceException, and non-numeric text throws FormatException.
					long nPosition = long.Parse(functionData.DocumentElement["nPosition"].InnerText);
					int nLength = int.Parse(functionData.DocumentElement["nLength"].InnerText);
					string stReplacement = functionData.DocumentElement["stReplacement"].InnerText;
					output.DocumentElement.InnerText = XmlConvert.ToString(this.UndoableReplace(nPosition, nLength, stReplacement));
					break;
				default :
					break;
			}
			return output;
		}


		#region IEditorBasedFindReplace implementation

		public bool UndoableReplace(long nPosition, int nLength, string stReplacement)
		{
			// First tries the sub-editor view's own IEditorBasedFindReplace. If that interface is
			// missing or returns false, the call goes through the sub-editor's editor via the
			// generic function route. Returns false when no sub-editor is set or when neither
			// route replaces.
			bool bReplaced = false;
			if(_implementationEditorView != null)
			{
				IEditorBasedFindReplace implementationEditorBasedFindReplace = _implementationEditorView as IEditorBasedFindReplace;
				if(implementationEditorBasedFindReplace != null)
				{
					bReplaced = implementationEditorBasedFindReplace.UndoableReplace(nPosition, nLength, stReplacement);
				}
				if(!bReplaced)
				{
					IGenericInterfaceExtensionProvider genericInterfaceExtensionProvider = _implementationEditorView.Editor as IGenericInterfaceExtensionProvider;
					if(genericInterfaceExtensionProvider != null)
					{
						if(genericInterfaceExtensionProvider.IsFunctionAvailable("UndoableReplace"))
						{
							// Builds the same Input layout that CallFunction parses: one child
							// element each for position, length and replacement text.
							XmlDocument stfInput = new XmlDocument();
							stfInput.AppendChild(stfInput.CreateElement("Input"));
							
							stfInput.DocumentElement.AppendChild(stfInput.CreateElement("nPosition"));
							stfInput.DocumentElement["nPosition"].InnerText = nPosition.ToString();

							stfInput.DocumentElement.AppendChild(stfInput.CreateElement("nLength"));
							stfInput.DocumentElement["nLength"].InnerText = nLength.ToString();

							stfInput.DocumentElement.AppendChild(stfInput.CreateElement("stReplacement"));
							stfInput.DocumentElement["stReplacement"].InnerText = stReplacement;
						
							XmlDocument stfOutput = genericInterfaceExtensionProvider.CallFunction("UndoableReplace", stfInput);
							// A null reply counts as not replaced; otherwise the root text must
							// parse as a boolean such as "true", or bool.Parse throws.
							bReplaced = stfOutput != null && bool.Parse(stfOutput.DocumentElement.InnerText);
						}
						else
						{/*nothing*/}
					}
					else
					{/*nothing*/}
				}
			}
			else
			{/*nothing*/}

			return bReplaced;
		}

		#endregion

		#endregion

		#region IHasOnlineMode3 implementation

		public bool FlowControlEnabled
		{
			get
			{
				// Reports false, and ignores assignments, when the sub-editor does not implement
				// IHasOnlineMode3.
				return _implementationEditorView is IHasOnlineMode3 && ((IHasOnlineMode3)_implementationEditorView).FlowControlEnabled;
			}
			set
			{
				if(_implementationEditorView is IHasOnlineMode3)
				{
					((IHasOnlineMode3)_implementationEditorView).FlowControlEnabled = value;
				}
			}
		}


		#endregion

		#region INotifyOnVisibilityChanged implementation
		public void OnVisibilityChanged(bool bVisible)
		{
			// Both visibility members forward only to a sub-editor that implements
			// INotifyOnVisibilityChanged; otherwise they do nothing.
			if(_implementationEditorView is INotifyOnVisibilityChanged)
			{
				((INotifyOnVisibilityChanged)_implementationEditorView).OnVisibilityChanged(bVisible);
			}
		}

		public void EnableVisibilityChangeNotification()
		{
			if(_implementationEditorView is INotifyOnVisibilityChanged)
			{
				((INotifyOnVisibilityChanged)_implementationEditorView).EnableVisibilityChangeNotification();
			}
		}
		#endregion

		#region IHasModifiableBreakpoints implementation

		public bool NotifyOnly()
		{
			return false;
		}

		public long ModifyPositionForBreakpoint(long nPosition)
		{
			long nModifiedPosition = nPosition;
			// The sub-editor may move the breakpoint position; without breakpoint support the
			// position is returned unchanged.
			if(_implementationEditorView is IHasModifiableBreakpoints)
			{
				nModifiedPosition = ((IHasModifiableBreakpoints)_implementationEditorView).ModifyPositionForBreakpoint(nPosition);
			}
			else
			{/*nothing*/}
			return nModifiedPosition;
		}

		public void SelectPositionForBreakpoint(long nPosition, int nLength)
		{
			if(_implementationEditorView is IHasModifiableBreakpoints)
			{
				((IHasModifiableBreakpoints)_implementationEditorView).SelectPositionForBreakpoint(nPosition, nLength);
			}
			else
			{
				// Falls back to the plain single-range Select, which throws ApplicationException
				// if no sub-editor is set.
				this.Select(nPosition, nLength);
			}
		}

		#endregion

		#region InitializeComponent

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// TransitionEditor
			// 
			this.Name = "TransitionEditor";
			this.ResumeLayout(false);
		}
		
		#endregion
	}

	/// <summary>
	/// <see cref="IPrintPainterEx"/> impelmenting wrapper for <see cref="IPrintPainter"/>.
	/// </summary>
	internal class PrintPainterWrapper : IPrintPainterEx
	{
		/// <summary>
		/// Painter checked for null in the constructor, so PrintPage never calls through a null
		/// reference.
		/// </summary>
		private IPrintPainter _pp;

		/// <summary>
		/// Initializes an instance of <see cref="PrintPainterWrapper"/>.
		/// </summary>
		/// <param name="pp"><see cref="IPrintPainter"/> instance to be wrapped.</param>
		public PrintPainterWrapper(IPrintPainter pp)
		{
			if(pp == null)
			{
				throw new ArgumentNullException("pp");
			}
			else
			{/*nothing*/}
			_pp = pp;
		}

		public bool PrintPage(IPrintContext ctx, out int nConsumedHeight)
		{
			// Splits the context into the graphics object and page rectangle that the wrapped
			// painter takes; the consumed height and the return value come directly from that
			// painter.
			return _pp.PrintPage(ctx.Graphics, ctx.ThisPageRect, out nConsumedHeight);
		}
	}
}
