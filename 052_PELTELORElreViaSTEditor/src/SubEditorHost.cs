/*
 * Combines two editor views in one document control, inside an info bar that shows the instance
 * path when online. An optional declaration editor sits in the upper split panel, and the
 * implementation view, handed in through Initialize, sits in the lower one. Focus decides which
 * view takes the selection and the standard commands, and moving focus from the declaration to the
 * implementation saves the editor. The host caches one meta object, fetched for reading or
 * modifying on demand. Save, Reload and SetObject drop it and forward to both views, calling the
 * implementation's editor only when that editor is not the host itself.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.STEditor
{
	/// <summary>
	/// The editor of an object below a POU (method, action): its declaration in an IEC text editor
	/// above (where it has one), the sub editor of its implementation below, as the property accessor
	/// editor does; online, an instance bar above both.
	/// </summary>
	public abstract class SubEditorHost : UserControl, IEditorView, IHasOnlineMode
	{
		/// <summary>
		/// Same value as Common.GUID_IECTEXTEDITOR.
		/// </summary>
		static readonly Guid GUID_IECTEXTEDITOR = new Guid("{92EABB95-1C9A-4b26-9012-3D9E8A470BE5}");

		InfoBarControl _infoBarControl;
		SplitContainerEx _splitContainer;
		IIECTextEditor _interfaceEditorView;
		IEditorView _implementationEditorView;
		int _nProjectHandle;
		Guid _objectGuid;
		/// <summary>
		/// Cached object, either the read copy or the modifiable one; null means the next access
		/// fetches it again.
		/// </summary>
		IMetaObject _metaObject;
		/// <summary>
		/// True after the declaration control gains focus, false after the implementation control
		/// does; it picks ActiveView and triggers the save on switching.
		/// </summary>
		bool _bInterfaceActive;

		/// <summary>With a provider the declaration is shown above the implementation; without, the implementation alone.</summary>
		protected SubEditorHost(ITextDocumentProvider declarationProvider)
		{
			_splitContainer = new SplitContainerEx();
			_splitContainer.Orientation = Orientation.Horizontal;
			_splitContainer.SplitterWidth = 6;
			_splitContainer.Dock = DockStyle.Fill;
			_infoBarControl = new InfoBarControl { Dock = DockStyle.Fill, HeaderVisible = false, ContentControl = _splitContainer };
			Controls.Add(_infoBarControl);

			if (declarationProvider != null)
			{
				_interfaceEditorView = (IIECTextEditor)ComponentManager.Singleton.CreateInstance(GUID_IECTEXTEDITOR);
				Debug.Assert(_interfaceEditorView != null);
				// The host itself is passed first, and monitoring is off for the declaration.
				_interfaceEditorView.Initialize(this, null, null, declarationProvider, MonitoringMode.Off, false);
				_interfaceEditorView.Control.Dock = DockStyle.Fill;
				_interfaceEditorView.Control.Enter += delegate { _bInterfaceActive = true; };
				_splitContainer.Panel1.Controls.Add(_interfaceEditorView.Control);
			}
			else
				_splitContainer.Panel1Collapsed = true;
		}

		public void Initialize(IEditorView implementationEditorView)
		{
			// Initialize has to run before Panes is read or, without a declaration, before
			// ComparePositions, since both use the implementation view unchecked.
			if (implementationEditorView == null)
				throw new ArgumentNullException("implementationEditorView");
			_implementationEditorView = implementationEditorView;
			_implementationEditorView.Control.Dock = DockStyle.Fill;
			// Subscribing to Enter here is what lets focus leaving the declaration trigger the
			// save in OnImplementationControlEnter.
			_implementationEditorView.Control.Enter += new EventHandler(OnImplementationControlEnter);
			_splitContainer.Panel2.Controls.Add(_implementationEditorView.Control);
		}

		public IEditorView InterfaceEditorView
		{
			get { return _interfaceEditorView; }
		}

		public IEditorView ImplementationEditorView
		{
			get { return _implementationEditorView; }
		}

		/// <summary>The view that has (or last had) the focus.</summary>
		IEditorView ActiveView
		{
			// Without an implementation view this falls back to the declaration view, so it is
			// null only when both views are missing.
			get { return _bInterfaceActive || _implementationEditorView == null ? _interfaceEditorView : _implementationEditorView; }
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			// The splitter is placed once, at the first layout with a real height, so later
			// layouts keep the user's position. A height of 500 gives a distance of 150, the
			// declaration taking 30 percent.
			if (!_bSplitterPlaced && _interfaceEditorView != null && _splitContainer.Height > 0)
			{
				_bSplitterPlaced = true;
				_splitContainer.SplitterDistance = (int)(0.3 * _splitContainer.Height);
			}
		}
		bool _bSplitterPlaced;

		/// <summary>Moving from the declaration into the implementation saves the editor first.</summary>
		void OnImplementationControlEnter(object sender, EventArgs e)
		{
			if (_bInterfaceActive)
			{
				try
				{
					// Any exception from saving is swallowed so the focus change still completes.
					SystemInstances.Engine.EditorManager.SaveEditor(this, true);
				}
				catch
				{
				}
			}
			_bInterfaceActive = false;
		}

		#region IEditorView Members

		public IEditor Editor
		{
			get { return this; }
		}

		public void Select(long nPosition, int nLength)
		{
			if (_interfaceEditorView != null)
				_interfaceEditorView.Select(nPosition, nLength);
			if (_implementationEditorView != null)
				_implementationEditorView.Select(nPosition, nLength);
		}

		public void Mark(long nPosition, int nLength, object tag)
		{
			if (_interfaceEditorView != null)
				_interfaceEditorView.Mark(nPosition, nLength, tag);
			if (_implementationEditorView != null)
				_implementationEditorView.Mark(nPosition, nLength, tag);
		}

		public void UnmarkAll(object tag)
		{
			if (_interfaceEditorView != null)
				_interfaceEditorView.UnmarkAll(tag);
			if (_implementationEditorView != null)
				_implementationEditorView.UnmarkAll(tag);
		}

		public void GetSelection(out long nPosition, out int nLength)
		{
			// With no active view the result is position -1 and length 0.
			nPosition = -1;
			nLength = 0;
			if (ActiveView != null)
				ActiveView.GetSelection(out nPosition, out nLength);
		}

		/// <summary>Positions in the declaration come before those in the implementation.</summary>
		public int ComparePositions(long nPosition1, long nPosition2)
		{
			if (_interfaceEditorView == null)
				return _implementationEditorView.ComparePositions(nPosition1, nPosition2);
			// A position counts as implementation when the implementation object gives text for
			// it. Pairs from different sides are ordered by side alone, so declaration against
			// implementation gives -1. Pairs on one side go to that side's view.
			bool bInImplementation1 = GetImplementation().GetPositionText(nPosition1) != null;
			bool bInImplementation2 = GetImplementation().GetPositionText(nPosition2) != null;
			if (bInImplementation1 != bInImplementation2)
				return bInImplementation1 ? 1 : -1;
			return (bInImplementation1 ? _implementationEditorView : _interfaceEditorView).ComparePositions(nPosition1, nPosition2);
		}

		/// <summary>The implementation of the edited object.</summary>
		protected abstract ImplementationObject.IImplementationObject GetImplementation();

		#endregion

		#region IView Members

		public Control Control
		{
			get { return this; }
		}

		public Control[] Panes
		{
			get
			{
				// One pane without a declaration; otherwise the declaration comes first, then the
				// implementation.
				if (_interfaceEditorView == null)
					return new Control[] { _implementationEditorView.Control };
				return new Control[] { _interfaceEditorView.Control, _implementationEditorView.Control };
			}
		}

		public Icon SmallIcon
		{
			get { return _implementationEditorView != null ? _implementationEditorView.SmallIcon : null; }
		}

		public Icon LargeIcon
		{
			get { return _implementationEditorView != null ? _implementationEditorView.LargeIcon : null; }
		}

		/// <summary>The object's name after its parent's, e.g. "FB1.M1".</summary>
		public string Caption
		{
			get
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
				// A top-level object shows only its own name.
				if (mos.ParentObjectGuid == Guid.Empty)
					return mos.Name;
				return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, mos.ParentObjectGuid).Name + "." + mos.Name;
			}
		}

		public string Description
		{
			get { return SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid); }
		}

		public DockingPosition DefaultDockingPosition
		{
			get { return DockingPosition.Document; }
		}

		public DockingPosition PossibleDockingPositions
		{
			get { return DockingPosition.Document; }
		}

		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			return ActiveView != null && ActiveView.CanExecuteStandardCommand(commandGuid);
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if (ActiveView != null)
				ActiveView.ExecuteStandardCommand(commandGuid);
		}

		#endregion

		#region IEditor Members

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			// Dropping the cache makes the next read fetch the new object.
			_metaObject = null;
			if (_interfaceEditorView != null)
				_interfaceEditorView.SetObject(nProjectHandle, objectGuid);
			// The check keeps the host from calling SetObject on itself when the implementation
			// view reports the host as its editor.
			if (_implementationEditorView != null && _implementationEditorView.Editor != this)
				_implementationEditorView.Editor.SetObject(nProjectHandle, objectGuid);
		}

		public IMetaObject GetObjectToRead()
		{
			if (_metaObject == null)
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
			return _metaObject;
		}

		public IMetaObject GetObjectToModify()
		{
			try
			{
				// A cached read copy is replaced by a modifiable one; if fetching fails, null is
				// returned instead of an exception.
				if (_metaObject == null || !SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
					_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
				return _metaObject;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>Writes a modified object back to the object manager; a read-only one is not stored.</summary>
		public void Save(bool bCommit)
		{
			// Both views save first, then the cached object goes to the object manager, and the
			// cache is cleared so the next access fetches it again.
			if (_metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
			{
				if (_interfaceEditorView != null)
					_interfaceEditorView.Save(bCommit);
				if (_implementationEditorView != null && _implementationEditorView.Editor != this)
					_implementationEditorView.Editor.Save(bCommit);
				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
				_metaObject = null;
			}
		}

		public void Reload()
		{
			_metaObject = null;
			if (_interfaceEditorView != null)
				_interfaceEditorView.Reload();
			if (_implementationEditorView != null && _implementationEditorView.Editor != this)
				_implementationEditorView.Editor.Reload();
		}

		#endregion

		#region IHasOnlineMode Members

		public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
		{
			// The choice of online state is left to the UI services for this project and object.
			return uiServices.SelectOnlineState(_nProjectHandle, _objectGuid, out onlineState);
		}

		OnlineState _onlineState;
		/// <summary>As the POU editor: the instance bar shows the instance path online, both views get the state.</summary>
		public OnlineState OnlineState
		{
			get { return _onlineState; }
			set
			{
				_infoBarControl.HeaderText = value.InstancePath;
				// The bar header is shown only when the state names an online application.
				_infoBarControl.HeaderVisible = value.OnlineApplication != Guid.Empty;
				if (_interfaceEditorView is IHasOnlineMode)
					((IHasOnlineMode)_interfaceEditorView).OnlineState = value;
				if (_implementationEditorView is IHasOnlineMode)
					((IHasOnlineMode)_implementationEditorView).OnlineState = value;
				// The state is stored after both views have received it.
				_onlineState = value;
			}
		}

		#endregion
	}
}
