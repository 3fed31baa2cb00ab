using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TabularDeclarationEditor
{
	/// <summary>
	/// What the declaration is a part of: the declaration of a POU, a global variable list, a
	/// data type.
	/// </summary>
	public enum UnresolvedDeclarationContext
	{
		POU,
		GlobalContext,
		DUT
	}

	/// <summary>
	/// The declaration editor {24CB8130-E4D8-411d-82DB-ACBCDD8CDA8C} that the POU and GVL editors
	/// place above or in their views.
	/// </summary>
	public interface ISwitchableDeclarationEditor : IEditorView
	{
		/// <summary>
		/// The editor whose object holds the declaration (the view itself where it edits the object
		/// alone), its icons, where the text comes from and what the declaration is a part of.
		/// </summary>
		void Initialize(IEditor editor, Icon smallIcon, Icon largeIcon, ITextDocumentProvider textDocumentProvider, UnresolvedDeclarationContext context);
	}

	/// <summary>
	/// The declaration shown in an IEC text editor (the tabular view of the platform is not part
	/// of Program, so the editor shows the text only). Embedded in another editor, it reads and
	/// changes that editor's object, which that editor saves. Initialized with itself as editor it
	/// edits its object alone (the editor of a data type): SetObject, GetObjectToModify and Save
	/// then work on the object as the object manager holds it.
	/// </summary>
	[TypeGuid("{24CB8130-E4D8-411d-82DB-ACBCDD8CDA8C}")]
	public class SwitchableDeclarationEditor : UserControl, ISwitchableDeclarationEditor, IHasOnlineMode, IPrintable, IEditorBasedFindReplace, INotifyOnVisibilityChanged
	{
		private static readonly Guid GUID_WATCHLISTVIEW = new Guid("{267A06F9-7C19-41af-9801-40D857E7E446}");

		private readonly IECTextEditor.IECTextEditor _textEditor = new IECTextEditor.IECTextEditor();
		private IEditor _editor;
		private Icon _smallIcon;
		private Icon _largeIcon;
		private UnresolvedDeclarationContext _context;
		private int _nProjectHandle;
		private Guid _objectGuid;
		private IMetaObject _metaObject;

		public SwitchableDeclarationEditor()
		{
			_textEditor.Dock = DockStyle.Fill;
			Controls.Add(_textEditor);
		}

		public void Initialize(IEditor editor, Icon smallIcon, Icon largeIcon, ITextDocumentProvider textDocumentProvider, UnresolvedDeclarationContext context)
		{
			if (editor == null)
				throw new ArgumentNullException("editor");
			_editor = editor;
			_smallIcon = smallIcon;
			_largeIcon = largeIcon;
			_context = context;
			// Online the declaration is the platform's watch list of its variables, where that view is
			// loaded; else its text, read-only.
			MonitoringMode monitoringMode = ComponentManager.Singleton.GetPlugInType(GUID_WATCHLISTVIEW) != null ? MonitoringMode.WatchList : MonitoringMode.Edit;
			_textEditor.Initialize(this, smallIcon, largeIcon, textDocumentProvider, monitoringMode, false);
		}

		/// <summary>What the declaration is a part of.</summary>
		public UnresolvedDeclarationContext Context
		{
			get { return _context; }
		}

		/// <summary>The IEC text editor that shows the declaration.</summary>
		public IIECTextEditor TextEditor
		{
			get { return _textEditor; }
		}

		/// <summary>Whether the view edits its object alone (it is its own editor).</summary>
		private bool IsStandalone
		{
			get { return _editor == null || _editor == this; }
		}

		#region IEditor

		public Guid ObjectGuid
		{
			get { return IsStandalone ? _objectGuid : _editor.ObjectGuid; }
		}

		public int ProjectHandle
		{
			get { return IsStandalone ? _nProjectHandle : _editor.ProjectHandle; }
		}

		/// <summary>Shows the declaration of the object (embedded: of the editor's object, which that editor has taken).</summary>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_metaObject = null;
			_textEditor.Reload();
			if (IsStandalone && SystemInstances.Engine.Frame != null)
				SystemInstances.Engine.Frame.UpdateCaption(this);
		}

		public IMetaObject GetObjectToRead()
		{
			if (!IsStandalone)
				return _editor.GetObjectToRead();
			if (_metaObject == null)
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
			return _metaObject;
		}

		/// <summary>Null where the object can't be modified.</summary>
		public IMetaObject GetObjectToModify()
		{
			if (!IsStandalone)
				return _editor.GetObjectToModify();
			try
			{
				if (_metaObject == null || !SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
					_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
				return _metaObject;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>Stores the changed object where the view edits it alone; embedded, its editor stores it.</summary>
		public void Save(bool bCommit)
		{
			if (IsStandalone && _metaObject != null && SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
			{
				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
				_metaObject = null;
			}
		}

		public void Reload()
		{
			_metaObject = null;
			_textEditor.Reload();
		}

		#endregion

		#region IEditorView

		public IEditor Editor
		{
			get { return IsStandalone ? this : _editor; }
		}

		public new void Select(long nPosition, int nLength)
		{
			_textEditor.Select(nPosition, nLength);
		}

		public void Mark(long nPosition, int nLength, object tag)
		{
			_textEditor.Mark(nPosition, nLength, tag);
		}

		public void UnmarkAll(object tag)
		{
			_textEditor.UnmarkAll(tag);
		}

		public void GetSelection(out long nPosition, out int nLength)
		{
			_textEditor.GetSelection(out nPosition, out nLength);
		}

		public int ComparePositions(long nPosition1, long nPosition2)
		{
			return _textEditor.ComparePositions(nPosition1, nPosition2);
		}

		public Control Control
		{
			get { return this; }
		}

		public Control[] Panes
		{
			get { return _textEditor.Panes; }
		}

		public Icon SmallIcon
		{
			get { return _smallIcon; }
		}

		public Icon LargeIcon
		{
			get { return _largeIcon; }
		}

		/// <summary>The object's name where the view edits it alone; embedded, its editor has the caption.</summary>
		public string Caption
		{
			get
			{
				if (!IsStandalone || _objectGuid == Guid.Empty)
					return string.Empty;
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
				return mos != null ? mos.Name : string.Empty;
			}
		}

		public string Description
		{
			get
			{
				string stName = IsStandalone && _objectGuid != Guid.Empty ? SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid) : Caption;
				return string.Format("{0}\r\n{1}", stName, StringHelper.GetOnlineStateString(OnlineState.OnlineApplication, OnlineState.InstancePath));
			}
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
			return _textEditor.CanExecuteStandardCommand(commandGuid);
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
			_textEditor.ExecuteStandardCommand(commandGuid);
		}

		#endregion

		#region IHasOnlineMode

		public OnlineState OnlineState
		{
			get { return _textEditor.OnlineState; }
			set { _textEditor.OnlineState = value; }
		}

		public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
		{
			return _textEditor.SelectOnlineState(uiServices, out onlineState);
		}

		#endregion

		public IPrintPainter CreatePrintPainter(long nPosition, int nLength)
		{
			return _textEditor.CreatePrintPainter(nPosition, nLength);
		}

		public bool UndoableReplace(long nPosition, int nLength, string stReplacement)
		{
			return _textEditor.UndoableReplace(nPosition, nLength, stReplacement);
		}

		public void OnVisibilityChanged(bool bVisible)
		{
			_textEditor.OnVisibilityChanged(bVisible);
		}

		public void EnableVisibilityChangeNotification()
		{
			_textEditor.EnableVisibilityChangeNotification();
		}
	}
}
