/*
 * Edits one CAM object of a project in a user control with four tabs: a graph, a graph table, a
 * tappet view and a tappet table, all built in the constructor and each given a reference back to
 * the editor. The object is fetched from the object manager only when first needed and kept in
 * _metaObject; GetObjectToRead and GetObjectToModify share that cache, and Save hands a modified
 * copy back and empties it. Selection is the state the tabs and the property view share:
 * GetPropertyRootNode turns the selected point, segment or tappet into property nodes, and
 * OnPropertiesChanged writes edited values back through a clone. Undo and redo keep whole
 * snapshots of the CAM data content in two lists. The tool box and property view are opened in
 * OnLoad and tracked through frame view events that are subscribed only while the control has a
 * window handle.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.CAMObject;

namespace PELTELOR.ElreVia.CAMEditor
{
	/// <summary>
	/// An editor is identified by its project handle and object guid, which Equals and GetHashCode
	/// compare. The tab, the selection and the undo history play no part in that identity.
	/// </summary>
	[TypeGuid("{CDBA49B3-A64A-44f4-86B5-3F212C82D3CA}")]
	public class CAMEditor : UserControl, IEditor, IEditorView,
		IHasToolBoxItems, IPropertyViewModelProvider, IPrintableEx, IHasAssociatedOnlineHelpTopic
	{
		#region Members...
		/// <summary>
		/// Held per instance, so each CAMEditor keeps its own list. Each UpdateToolBoxItems call
		/// replaces it for this instance only.
		/// </summary>
		private IToolBoxItem[] s_toolBoxItems = null;
		/// <summary>
		/// The three tool items are static, so every editor shares the same instances.
		/// UpdateToolBoxItems, ResetToolBox and the tool box handler compare against these exact
		/// objects.
		/// </summary>
		public static IToolBoxItem s_pointerToolBoxItem = new CAMPointerToolBoxItem();
		public static IToolBoxItem s_pointToolBoxItem = new CAMPointToolBoxItem();
		public static IToolBoxItem s_tappetToolBoxItem = new CAMTappetToolBoxItem();
		/// <summary>
		/// Until SetObject runs, the guid stays empty and the handle stays -1. GetObjectToRead
		/// returns null for as long as the handle is -1.
		/// </summary>
		private Guid _objectGuid = Guid.Empty;
		private int _nProjectHandle = -1;
		/// <summary>
		/// Caches the object being read or modified. Null means the next access fetches it again
		/// from the object manager.
		/// </summary>
		private IMetaObject _metaObject;
		private TabPage _graphTab;
		private TabPage _tappetTab;
		private TabPage _graphTableTab;
		private TabPage _tappetTableTab;
		private CAMGraphWindow _graphWindow;
		private CAMTappetWindow _tappetWindow;
		private CAMGraphTableWindow _graphTableWindow;
		private CAMTappetTableWindow _tappetTableWindow;
		/// <summary>
		/// Holds the selected point, segment or tappet, or null when nothing is selected. It is
		/// read and written only through the Selection property.
		/// </summary>
		private object _Selection;
		private Hashtable _htPropertyNodes = new Hashtable();
		private System.Windows.Forms.TabControl _tabControl;
		private System.ComponentModel.Container components;
		private IToolBoxView _toolBoxView;
		private IPropertyView _propertyView;
		private IPropertyViewNodeItemFactory _propertyFactory;
		/// <summary>
		/// Each list is a stack of ICAMDataContent snapshots with the newest entry last. Undo moves
		/// the current content onto redolist, and redo moves it back onto undolist.
		/// </summary>
		private System.Collections.ArrayList undolist = new ArrayList();
		private System.Collections.ArrayList redolist = new ArrayList();
		#endregion

		/// <summary>
		/// Tabs are added in the order graph, graph table, tappet, tappet table, which gives them
		/// indices 0 to 3. Tab switching and the help lookup both depend on those indices.
		/// UpdateToolBoxItems runs here before any tool box view exists, so it only fills the item
		/// array.
		/// </summary>
		public CAMEditor()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			_graphWindow = new CAMGraphWindow(this);
			_graphWindow.Dock = DockStyle.Fill;
			_graphTab = new TabPage(SystemInstances.Engine.ResourceManager.GetString(
				typeof(Strings), "TabnameCamGraphTab"));
			_graphTab.Controls.Add(_graphWindow);
			_tabControl.TabPages.Add(_graphTab);

			_graphTableWindow = new CAMGraphTableWindow(this);
			_graphTableWindow.Dock = DockStyle.Fill;
			_graphTableTab = new TabPage(SystemInstances.Engine.ResourceManager.GetString(
				typeof(Strings), "TabnameCamGraphTableTab"));
			_graphTableTab.Controls.Add(_graphTableWindow);
			_tabControl.TabPages.Add(_graphTableTab);

			_tappetWindow = new CAMTappetWindow(this);
			_tappetWindow.Dock = DockStyle.Fill;
			_tappetTab = new TabPage(SystemInstances.Engine.ResourceManager.GetString(
				typeof(Strings), "TabnameCamTappetTab"));
			_tappetTab.Controls.Add(_tappetWindow);
			_tabControl.TabPages.Add(_tappetTab);

			_tappetTableWindow = new CAMTappetTableWindow(this);
			_tappetTableWindow.Dock = DockStyle.Fill;
			_tappetTableTab = new TabPage(SystemInstances.Engine.ResourceManager.GetString(
				typeof(Strings), "TabnameCamTappetTableTab"));
			_tappetTableTab.Controls.Add(_tappetTableWindow);
			_tabControl.TabPages.Add(_tappetTableTab);

			_tabControl.SelectedTab = _graphTab;
			_tabControl.Dock = DockStyle.Fill;
			_tabControl.SelectedIndexChanged += new EventHandler(
				_tabControl_SelectedIndexChanged);
			UpdateToolBoxItems();

			// set the propertyFactory (the property view's plug-in may not be loaded)
			if (ComponentManager.Singleton.GetPlugInType(Common.GUID_NODEITEMFACTORY) != null)
				_propertyFactory = (IPropertyViewNodeItemFactory)ComponentManager.Singleton.CreateInstance(
					Common.GUID_NODEITEMFACTORY);
		}

		/// <summary>
		/// Two editors that have not yet been given an object both hold -1 and an empty guid, so
		/// they compare as equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			CAMEditor diagramEditor = obj as CAMEditor;

			return diagramEditor != null &&
				_nProjectHandle == diagramEditor._nProjectHandle &&
				_objectGuid == diagramEditor._objectGuid;
		}

		/// <summary>
		/// XOR of the two hashes keeps GetHashCode consistent with Equals: editors that are equal
		/// always yield the same value.
		/// </summary>
		public override int GetHashCode()
		{
			return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode();
		}

		/// <summary>
		/// Clearing the selection first stops the property view and Delete from acting on an
		/// element chosen on the previous tab. The tool list then follows the new tab. Index 3 is
		/// the tappet table tab.
		/// </summary>
		private void _tabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			// delete the selection
			Selection = null;
			UpdateToolBoxItems();
			if (_tabControl.SelectedIndex == 3)
				_tappetTableWindow.AdjustColumns();
		}

		/// <summary>
		/// Any exception is swallowed here. That includes the case where no tool box view is open
		/// and _toolBoxView is null.
		/// </summary>
		public void ResetToolBox()
		{
			try
			{
				_toolBoxView.SelectedItem = s_pointerToolBoxItem;
			}
			catch{}
		}

		/// <summary>
		/// The list depends on the tab. The graph tab gives [pointer, point], the tappet tab gives
		/// [pointer, tappet], and either table tab gives only [pointer]. InvalidateItems then asks
		/// an open tool box to read ToolBoxItems again.
		/// </summary>
		private void UpdateToolBoxItems()
		{
			ArrayList names = new ArrayList();
			//The Selection-Tool should always appear
			names.Add(s_pointerToolBoxItem);

			//Retrieve the names of the CAM-Elements
			if (_tabControl.SelectedTab == _graphTab)
			{
				names.Add(s_pointToolBoxItem);
			}

			if (_tabControl.SelectedTab == _tappetTab)
			{
				names.Add(s_tappetToolBoxItem);
			}

			s_toolBoxItems = new IToolBoxItem[names.Count];
			names.CopyTo(s_toolBoxItems);

			if (_toolBoxView != null)
			{
				_toolBoxView.InvalidateItems(this);
			}
		}

		/// <summary>
		/// Needs an object to be set. Without one, GetObjectToRead returns null and the property
		/// access fails.
		/// </summary>
		private ICAMObject CAMObject
		{
			get
			{
				IMetaObject mo = GetObjectToRead();
				return (ICAMObject)mo.Object;
			}
		}

		#region IPrintableEx-Members
		/// <summary>
		/// Position and length are ignored; the painter receives the whole editor.
		/// </summary>
		public IPrintPainterEx CreatePrintPainter(long nPosition, int nLength)
		{
			return new CAMPrintPainter(this);
		}
		#endregion

		#region IHasAssociatedOnlineHelpTopic-Members
		/// <summary>
		/// No keyword is given; help for this editor comes only from GetOnlineHelpUrl.
		/// </summary>
		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		/// <summary>
		/// Each case maps to a tab index in constructor order. The default case covers a
		/// SelectedIndex of -1, which means no tab is selected.
		/// </summary>
		public string GetOnlineHelpUrl()
		{
			switch (_tabControl.SelectedIndex)
			{
				case 0:
					return "core.CamEditor.Editor.chm::/camtab_cam.htm";
				case 1:
					return "core.CamEditor.Editor.chm::/camtab_cam_table.htm";
				case 2:
					return "core.CamEditor.Editor.chm::/camtab_tappets.htm";
				case 3:
					return "core.CamEditor.Editor.chm::/camtab_tappet_table.htm";
				default:
					return "core.CamEditor.Editor.chm::/f_cam_editor.htm";
			}
		}

		#endregion
		
		/// <summary>
		/// Clean up any resources used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The handler is removed so that the tool box view no longer holds this editor through
			// the delegate. A newly created delegate removes the old one because delegates compare
			// by target and method.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			if (disposing && _toolBoxView != null)
			{
				_toolBoxView.SelectedItemChanged -= 
					new EventHandler(_toolBoxView_SelectedItemChanged);
				_toolBoxView = null;
			}
			base.Dispose(disposing);
		}
		#region IEditorView

		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		/// <summary>
		/// The cache is dropped first so that UpdateObject in each window sees the new object. The
		/// open check comes after the refresh, so when it throws, the handle, guid and windows
		/// already show the rejected object.
		/// </summary>
		public void SetObject(int nProjectHandle, Guid objectGuid)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_metaObject = null;
			_graphWindow.UpdateObject();
			_graphWindow.Refresh();
			_tappetWindow.UpdateObject();
			_tappetWindow.Refresh();
			_graphTableWindow.UpdateObject();
			_graphTableWindow.Refresh();
			_tappetTableWindow.UpdateObject();
			_tappetTableWindow.Refresh();

            if ( !OpenAllowed() )
                throw new ArgumentException( Strings.ErrorCheckOpenCamEditor );
		}

        /// <summary>
        /// The check passes only when CheckRelationships returns 0. A top-level object, whose
        /// parent guid is empty, is checked against a null parent. Any other object needs its
        /// parent to be readable; if the parent cannot be read, opening is refused.
        /// </summary>
        private bool OpenAllowed() 
	    {
            IMetaObject mo = GetObjectToRead();
            if ( mo == null )
                return false;
            if ( mo.ParentObjectGuid == Guid.Empty )
                return mo.Object.CheckRelationships( null, new IObject[0] ) == 0;
	        
            IObjectManager ob = SystemInstances.ObjectMgr;
            IMetaObject parent = ob.GetObjectToRead( this.ProjectHandle, mo.ParentObjectGuid );

            if ( parent == null )  //A device isn't realy a META-Object
                return false;
            return mo.Object.CheckRelationships( parent.Object, new IObject[0] ) == 0;
	    }

		/// <summary>
		/// When a cached object exists, it is only discarded and will be fetched lazily later.
		/// Without a cache, the object is fetched at once. The tabs are updated in both cases.
		/// </summary>
		public void Reload()
		{
			if (_metaObject != null)
			{
				// _metaObject should never be modified at this point
				Debug.Assert(!_metaObject.IsToModify);

				// Reload is called by the ObjectManager, so avoid
				// calling GetObjectToRead
				_metaObject = null;
			}
			else
			{
				GetObjectToRead();
			}
            UpdateTabWindows();
		}

		/// <summary>
		/// Nothing happens unless the cache holds a modifiable copy. After the copy is handed over,
		/// the cache is emptied, so the next read fetches the stored version.
		/// </summary>
		public void Save(bool bCommit)
		{
			if (_metaObject != null && _metaObject.IsToModify)
			{
				SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, Editor);	
				_metaObject = null;
			}
		}

		/// <summary>
		/// The object is fetched lazily and cached. Because GetObjectToModify writes the same
		/// field, the result can be a modifiable copy obtained earlier.
		/// </summary>
		public IMetaObject GetObjectToRead()
		{
			if (_metaObject == null && _nProjectHandle != -1)
			{
				_metaObject = SystemInstances.ObjectMgr.GetObjectToRead(
					_nProjectHandle, _objectGuid);
			}
			return _metaObject;

		}

		/// <summary>
		/// The cached object is reused while the object manager still counts it as modifiable.
		/// Otherwise the cache is replaced by a fresh modifiable copy. Any exception returns null,
		/// which callers read as "cannot edit now".
		/// </summary>
		public IMetaObject GetObjectToModify()
		{
			try
			{
				if (_metaObject != null && 
                    SystemInstances.ObjectMgr.IsObjectToModify(_metaObject))
				{
					return _metaObject;
				}

				_metaObject = SystemInstances.ObjectMgr.GetObjectToModify(
					_nProjectHandle, _objectGuid);
				return _metaObject;
			}
			catch
			{
				return null;
			}
		}

		public IEditor Editor
		{
			get
			{
				return this;
			}
		}

		#endregion

		#region IEditor
		/// <summary>
		/// The positional IEditor members below do nothing. Marks and text selections have no
		/// meaning for this graphical editor.
		/// </summary>
		public void Mark(long nPosition, int nLength, object tag)
		{
		}

		public void UnmarkAll(object tag)
		{
		}

		public void Select(long lPosition, int nLength)
		{
		}

		public void GetSelection(out long lPosition, out int nLength)
		{
			// A position of -1 with length 0 reports that there is no positional selection.
			lPosition = -1;
			nLength = 0;
		}

		public int ComparePositions(long nPosition1, long nPosition2)
		{
			// Every pair of positions is reported as equal.
			return 0;
		}

		/// <summary>
		/// Only delete, undo and redo are supported. Each depends on the current selection or the
		/// state of the two stacks, and every other command returns false.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			if ( commandGuid == Common.GUID_EDITDELETE)
			{
				return CanDelete;
			}
			else if ( commandGuid == Common.GUID_EDITUNDO)
			{
				return CanUndo;
			}
			else if ( commandGuid == Common.GUID_EDITREDO)
			{
				return CanRedo;
			}

			return false;
		}

		/// <summary>
		/// Each branch first obtains a modifiable object; if that fails, the branch does nothing
		/// and both stacks stay as they were. Undo and redo index the last element of their list,
		/// so they depend on CanExecuteStandardCommand having reported a non-empty list.
		/// </summary>
		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if ( commandGuid == Common.GUID_EDITDELETE)
			{
				ICAMObject co = GetCAMObject(true);
				if (co != null)
				{
					// The snapshot is taken before DeleteObject so that undo restores the element.
					SaveCAMForUndo(co);
					co.DeleteObject(Selection);
					Selection = null;
					_graphWindow.UpdateObject();
					_tappetWindow.UpdateObject();
					_graphTableWindow.UpdateObject();
					_tappetTableWindow.UpdateObject();
				}
			}
			else if ( commandGuid == Common.GUID_EDITUNDO)
			{
				// Trace: with undolist [A, B] and current content C, redolist gains C, the content
				// becomes B and undolist becomes [A].
				ICAMObject co = GetCAMObject(true);
				if (co != null)
				{

					// put the present CAM-Data into redolist so that they are available when an
					// redo-action is executed.
					redolist.Add(co.GetCAMDataContent());
					// restore the latest CAM-Data
					co.SetCAMDataContent((ICAMDataContent)undolist[undolist.Count-1]);
					// delete the now restored data from undolist
					undolist.RemoveAt(undolist.Count-1);

					// Clearing Selection refreshes the windows only when this editor is the active
					// view. The explicit UpdateObject calls cover the other case.
					Selection = null;
					_graphWindow.UpdateObject();
					_tappetWindow.UpdateObject();
					_graphTableWindow.UpdateObject();
					_tappetTableWindow.UpdateObject();
				}

			}
			else if ( commandGuid == Common.GUID_EDITREDO)
			{
				// Redo pushes the current content onto undolist directly instead of calling
				// SaveCAMDataForUndo. That keeps redolist intact, so undo and redo can alternate
				// without losing entries.
				ICAMObject co = GetCAMObject(true);
				if (co != null)
				{
					// put the present CAM-Data into undolist so that they are available when an
					// undo-action is executed.
					undolist.Add(co.GetCAMDataContent());
					// restore the latest recreation-data
					co.SetCAMDataContent((ICAMDataContent)redolist[redolist.Count-1]);
					// delete the now restored data from redolist
					redolist.RemoveAt(redolist.Count-1);

					Selection = null;
					_graphWindow.UpdateObject();
					_tappetWindow.UpdateObject();
					_graphTableWindow.UpdateObject();
					_tappetTableWindow.UpdateObject();
				}
			}
		}

		#endregion

		#region IEditorView

		public Control Control
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Only the graph and tappet tabs are reported as panes; the two table tabs are left out.
		/// </summary>
		public Control[] Panes
		{
			get
			{
				Control[] panes = new Control[2];
				panes[0] = _graphTab;
				panes[1] = _tappetTab;
				return panes;
			}
		}

		/// <summary>
		/// Caption is the bare object name. Description is the full name including its folder path.
		/// </summary>
		public string Caption
		{
			get
			{
				// we want the name of the object, not including the folder structure
				return SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name;
			}
		}

		public string Description
		{
			get
			{
				// we want the whole name of the object including the folder structure
				return SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid);
			}
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), 
					"PELTELOR.ElreVia.CAMEditor.Resources.CAMObjectSmall.ico");
			}
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), 
					"PELTELOR.ElreVia.CAMEditor.Resources.CAMObjectLarge.ico");
			}
		}

		public DockingPosition DefaultDockingPosition
		{
			get
			{
				return DockingPosition.Fill;
			}
		}

		/// <summary>
		/// Fill is the only docking position offered.
		/// </summary>
		public DockingPosition PossibleDockingPositions
		{
			get
			{
				return DockingPosition.Fill;
			}
		}

		#endregion

		#region private Members
		/// <summary>
		/// Only points and tappets can be deleted. A selected segment can be edited in the property
		/// view, but Delete stays disabled for it.
		/// </summary>
		private bool CanDelete
		{
			get 
			{
				return (Selection is ICAMPoint || Selection is ICAMTappet) ;
			}
		}

		private bool CanUndo
		{
			get
			{
				return undolist.Count>0;
			}
		}

		private bool CanRedo
		{
			get
			{
				return redolist.Count>0;
			}
		}

		/// <summary>
		/// Only the two invalid-handle and invalid-guid exceptions are caught, so any other
		/// exception from reading propagates. The method returns null when no object is available.
		/// </summary>
		internal ICAMObject GetCAMObject(bool bToModify)
		{
			IMetaObject mo = null;
			try
			{
				if(bToModify)
				{
					mo = GetObjectToModify();
				}
				else
				{
					mo = GetObjectToRead();
				}
			}
			catch(InvalidProjectHandleException)
			{
			}
			catch(InvalidObjectGuidException)
			{
			}
			ICAMObject co = mo!=null?(ICAMObject)mo.Object : null;
			return co;
		}
		#endregion

		/// <summary>
		/// Unlike SetObject, this calls only UpdateObject on each window and does not call Refresh.
		/// </summary>
		public void UpdateTabWindows()
		{
			
			_graphWindow.UpdateObject();
			_graphTableWindow.UpdateObject();
			_tappetWindow.UpdateObject();
			_tappetTableWindow.UpdateObject();

		}

        #region IPropertyViewModelProvider*
        public IPropertyViewComparer PropertyComparer
        {
            get
            {
                return null;
            }
        }

        public IPropertyViewFilter PropertyFilter
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The result is an empty array when no property view is attached, when nothing is
        /// selected, or when the project handle is invalid. Otherwise it holds one root node for
        /// the selection.
        /// </summary>
        public IPropertyViewNode[] PropertyRootNodes
        {
            get
            {
                _htPropertyNodes.Clear();
 
                if (_propertyView == null)
                {
                    return new IPropertyViewNode[0];
                }

                try 
                {
                    ArrayList nodes = new ArrayList();

                    if(Selection!=null)
                    {
                        nodes.Add(GetPropertyRootNode(Selection));
                    }
                
                    IPropertyViewNode[] r = new IPropertyViewNode[nodes.Count];
                    nodes.CopyTo(r);
                    return r;
                }
                catch (InvalidProjectHandleException)
                {
                    return new IPropertyViewNode[0];
                }
            }
        }

        public string ProviderName
        {
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Returns null instead of building a node when nothing is selected or no property view is
		/// attached.
		/// </summary>
		IPropertyViewNode IPropertyViewModelProvider.GetPropertyRootNode()
		{
			return Selection != null && _propertyView != null ? GetPropertyRootNode(Selection) : null;
		}

		IPropertyView IPropertyViewModelProvider.PropertyView
		{
			get { return _propertyView; }
		}

        #endregion

		#region ChangedProperties - Event
        public event PropertyViewModelEventHandler ChangedProperties;
		#endregion

		#region GetPropertyRootNode
		/// <summary>
		/// The root node carries an empty item, and each editable value becomes a child node. Child
		/// names must match the cases in OnPropertiesChanged. Numbers are stored as IEC REAL text
		/// made by the converter. A point that is not an ICAMPoint2 gets a root node with no
		/// children.
		/// </summary>
		private IPropertyViewNode GetPropertyRootNode(object o)
		{
			IMetaObject mo = GetObjectToRead();
			ICAMObject co = (ICAMObject)mo.Object;
			IPropertyViewItem item = _propertyFactory.CreatePropertyViewItem();
			IPropertyViewNode node = _propertyFactory.CreatePropertyViewNode();
			node.Item = item;
			IConverterToIEC converterToIEC = 
				SystemInstances.LanguageModelMgr.GetConverterToIEC(
				true, true, DisplayMode.Full);

			if(o is ICAMPoint)
			{
				ICAMPoint p = (ICAMPoint)o;
				if(p is ICAMPoint2)
				{
					ICAMPoint2 p2 = (ICAMPoint2)p;
					IPropertyViewNode subNode;

					item = _propertyFactory.CreatePropertyViewItem();
					item.Name = "X";
					item.Description = SystemInstances.Engine.ResourceManager.GetString(
						typeof(Strings), "X_Description");
					// Each point value is writable only when the point reports that value as
					// editable; otherwise it is shown read-only.
					item.Access = p2.IsXEditable?PropertyViewAccess.ReadWrite:PropertyViewAccess.Read;
					item.Type = PropertyViewType.Real;
					item.DataObject = converterToIEC.GetReal(p.X,TypeClass.Float);
					subNode = _propertyFactory.CreatePropertyViewNode();
					subNode.Item = item;
					node.AppendChild(subNode);

					item = _propertyFactory.CreatePropertyViewItem();
					item.Name = "Y";
					item.Description = SystemInstances.Engine.ResourceManager.GetString(
						typeof(Strings), "Y_Description");
					item.Access = p2.IsYEditable?PropertyViewAccess.ReadWrite:PropertyViewAccess.Read;
					item.Type = PropertyViewType.Real;
					item.DataObject = converterToIEC.GetReal(p.Y,TypeClass.Float);
					subNode = _propertyFactory.CreatePropertyViewNode();
					subNode.Item = item;
					node.AppendChild(subNode);

					item = _propertyFactory.CreatePropertyViewItem();
					item.Name = "V";
					item.Description = SystemInstances.Engine.ResourceManager.GetString(
						typeof(Strings), "V_Description");
					item.Access = p2.IsVEditable?PropertyViewAccess.ReadWrite:PropertyViewAccess.Read;
					item.Type = PropertyViewType.Real;
					item.DataObject = converterToIEC.GetReal(p.V,TypeClass.Float);
					subNode = _propertyFactory.CreatePropertyViewNode();
					subNode.Item = item;
					node.AppendChild(subNode);

					item = _propertyFactory.CreatePropertyViewItem();
					item.Name = "A";
					item.Description = SystemInstances.Engine.ResourceManager.GetString(
						typeof(Strings), "A_Description");
					item.Access = p2.IsAEditable?PropertyViewAccess.ReadWrite:PropertyViewAccess.Read;
					item.Type = PropertyViewType.Real;
					item.DataObject = converterToIEC.GetReal(p.A,TypeClass.Float);
					subNode = _propertyFactory.CreatePropertyViewNode();
					subNode.Item = item;
					node.AppendChild(subNode);

					item = _propertyFactory.CreatePropertyViewItem();
					item.Name = "J";
					item.Description = SystemInstances.Engine.ResourceManager.GetString(
						typeof(Strings), "J_Description");
					item.Access = p2.IsJEditable?PropertyViewAccess.ReadWrite:PropertyViewAccess.Read;
					item.Type = PropertyViewType.Real;
					item.DataObject = converterToIEC.GetReal(p.J,TypeClass.Float);
					subNode = _propertyFactory.CreatePropertyViewNode();
					subNode.Item = item;
					node.AppendChild(subNode);
				}
			}
			else if(o is ICAMSegment)
			{
				ICAMSegment segment = (ICAMSegment)o;

				item = _propertyFactory.CreatePropertyViewItem();
				item.Name = "SegmentType";
				item.Description = SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings), "SegmentType_Description");
				item.Access = PropertyViewAccess.ReadWrite;
				item.Type = PropertyViewType.List;
				// The segment types list comes from the segment manager. OnPropertiesChanged reads
				// the chosen value back as an int index into that same list, so the two must keep
				// the same order.
				item.DataObject = segment.GetType();
				item.ObjectWrapper = new EnumPropertyWrapper(
					CAMObject.CAMSegmentManager.SegmentTypes);

				ArrayList actParamList = new ArrayList(1);
				actParamList.Add(segment.SegmentType);
				item.ObjectWrapper.StandardObject =
					item.ObjectWrapper.ConvertToStandardObject(actParamList);

				IPropertyViewNode subNode = _propertyFactory.CreatePropertyViewNode();
				subNode.Item = item;
				node.AppendChild(subNode);
			}
			else if(o is ICAMTappet)
			{
				ICAMTappet p = (ICAMTappet)o;

				IPropertyViewNode subNode;

				item = _propertyFactory.CreatePropertyViewItem();
				item.Name = "X";
				item.Description = SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings), "X_Description");
				item.Access = PropertyViewAccess.ReadWrite;
				item.Type = PropertyViewType.Real;
				item.DataObject = converterToIEC.GetReal((double)p.X,TypeClass.Float);
				subNode = _propertyFactory.CreatePropertyViewNode();
				subNode.Item = item;
				node.AppendChild(subNode);

				// Create the list of pass possibilities...
				string[] passList = new string[4];
				passList[0] = SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings), "TappetAction_None");
				passList[1] = SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings), "TappetAction_On");
				passList[2] = SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings), "TappetAction_Off");
				passList[3] = SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings), "TappetAction_Inv");
				item = _propertyFactory.CreatePropertyViewItem();
				item.Name = "PositivePass";
				item.Description = SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings), "PositivePass_Description");
				item.Access = PropertyViewAccess.ReadWrite;
				item.Type = PropertyViewType.List;
				item.DataObject = p.GetType();
				item.ObjectWrapper = new EnumPropertyWrapper(passList);

				ArrayList actParamListForPositivePass = new ArrayList(1);
				actParamListForPositivePass.Add(passList[(int)p.PositivePass.ActionType]);
				item.ObjectWrapper.StandardObject =
					item.ObjectWrapper.ConvertToStandardObject(actParamListForPositivePass);

				subNode = _propertyFactory.CreatePropertyViewNode();
				subNode.Item = item;
				node.AppendChild(subNode);

				item = _propertyFactory.CreatePropertyViewItem();
				item.Name = "NegativePass";
				item.Description = SystemInstances.Engine.ResourceManager.GetString(
					typeof(Strings), "NegativePass_Description");
				item.Access = PropertyViewAccess.ReadWrite;
				item.Type = PropertyViewType.List;
				item.DataObject = p.GetType();
				item.ObjectWrapper = new EnumPropertyWrapper(passList);

				ArrayList actParamListForNegativePass = new ArrayList(1);
				actParamListForNegativePass.Add(passList[(int)p.NegativePass.ActionType]);
				item.ObjectWrapper.StandardObject =
					item.ObjectWrapper.ConvertToStandardObject(actParamListForNegativePass);

				subNode = _propertyFactory.CreatePropertyViewNode();
				subNode.Item = item;
				node.AppendChild(subNode);
			}

			return node;
		}
		#endregion

		/// <summary>
		/// The snapshot is taken before any change is made, but it is pushed only when something
		/// actually changed. Edits that leave every value the same therefore add no undo entry.
		/// Without a modifiable object or a selection, the property view is rebuilt so that it
		/// shows the unchanged values again.
		/// </summary>
		private void OnPropertiesChanged(object sender, PropertyViewModelEventArgs e)
		{
			// get the meta object which need to be modified
			IMetaObject mo = GetObjectToModify();
			if (mo == null)
			{
				UpdatePropertyView();
				return;
			}
			ICAMObject co = (ICAMObject) mo.Object;
			// retrieve the content of the cam-editor and save them for undo-Actions
			ICAMDataContent camsave = co.GetCAMDataContent(); 				

			if (Selection == null)
			{
				UpdatePropertyView();
				return;
			}

			// check if CAM-Point or CAM-Segment
			if(Selection is ICAMPoint)
			{
				// The edits go into a clone. The selected point stays untouched until ModifyPoint
				// stores the result.
				ICAMPoint newProperties = (ICAMPoint)((ICloneable)(ICAMPoint)Selection).Clone();		
				bool modified = false;
			
				// This loop visits every node, so one event can change several point values. The
				// segment and tappet loops below stop after the first node that produces a change.
				for (int i=0; i<e.Nodes.Length; i++)
				{
					IPropertyViewNode node = e.Nodes[i];

/* * * * * * * * * * * * * * * * * *
  *	Advanced Converting from IEC	*
  * * * * * * * * * * * * * * * * * */
					IConverterFromIEC converterFromIEC = 
						SystemInstances.LanguageModelMgr.GetConverterFromIEC();
					object lValue = null;
					double dValue;
					TypeClass tc = default(TypeClass);

					try
					{
						dValue = 0;
						// Text without a '.' is parsed as a long; for example "5" becomes 5.0.
						// Text with a '.', such as "2.5", goes through the IEC converter. When
						// parsing throws, the empty catch skips that node and leaves its value
						// unchanged.
						if (e.Values[i].ToString().IndexOf('.') == -1)
						{
							dValue = long.Parse( e.Values[i].ToString());
						}
						else
						{
							converterFromIEC.GetReal(e.Values[i].ToString(), 
								ref lValue, ref tc);
							dValue = (double)lValue;
						}
/* * * * * * * * * * * * * * * * * *
  *	End Advanced Converting			*
  * * * * * * * * * * * * * * * * * */

						switch(node.Item.Name)
						{
							case "X":
								// modified stays true once any value differs. Each comparison uses
								// double.Equals against the clone's current value.
								modified = modified || !newProperties.X.Equals(dValue);
								newProperties.X = dValue;
								break;
							case "Y":
								modified = modified || !newProperties.Y.Equals(dValue);
								newProperties.Y = dValue;
								break;
							case "V":
								modified = modified || !newProperties.V.Equals(dValue);
								newProperties.V = dValue;
								break;
							case "A":
								modified = modified || !newProperties.A.Equals(dValue);
								newProperties.A = dValue;
								break;
							case "J":
								modified = modified || !newProperties.J.Equals(dValue);
								newProperties.J = dValue;
								break;
						}
					}
					catch{}
				}
				if(modified)
				{
					SaveCAMDataForUndo(camsave);
					// The index is looked up with the original selection. Afterwards Selection is
					// set to whatever the CAM now holds at that index, so it points at the stored
					// element and not at the clone.
					int index = co.GetIndexOfPoint((ICAMPoint)Selection);
					co.ModifyPoint(index, newProperties);
					Selection = co.GetPoint(index);
					UpdateTabWindows();
				}
			}

			if(Selection is ICAMSegment )
			{
				// When the type changes, the clone is replaced by a new segment from
				// CreateSegment. That segment has the chosen type and keeps the old start and end
				// points.
				ICAMSegment newProperties = 
					(ICAMSegment)((ICloneable)(ICAMSegment)Selection).Clone();		
				bool modified = false;

				for (int i=0; i<e.Nodes.Length && !modified; i++)
				{
					IPropertyViewNode node = e.Nodes[i];

						switch(node.Item.Name)
						{
							case "SegmentType":
								modified = modified || !newProperties.SegmentType.Equals(
									CAMObject.CAMSegmentManager.SegmentTypes[(int)e.Values[i]]);

								if (modified)
								{
									newProperties = CAMObject.CAMSegmentManager.CreateSegment(
										CAMObject.CAMSegmentManager.SegmentTypes[(int)e.Values[i]], 
										newProperties.StartPoint, newProperties.EndPoint);
								}
								break;
						}
				}
				// A null result from CreateSegment leaves the CAM unchanged and adds no undo
				// entry.
				if(modified && newProperties!= null)
				{
					SaveCAMDataForUndo(camsave);
					int index = co.GetIndexOfSegment((ICAMSegment)Selection);
					co.ModifySegment(index, newProperties);
					Selection = co.GetSegment(index);
					UpdateTabWindows();
				}
			}
				
			if(Selection is ICAMTappet)
			{
				ICAMTappet newProperties = (ICAMTappet)((ICloneable)(ICAMTappet)Selection).Clone();		
				bool modified = false;
			
				for (int i=0; i<e.Nodes.Length && !modified; i++)
				{
					IPropertyViewNode node = e.Nodes[i];

					switch(node.Item.Name)
					{
						case "X":
							// dValue starts as the current X. If parsing fails, X is compared with
							// itself, which counts as no change.
							double dValue = newProperties.X;
							try
							{
								IConverterFromIEC converterFromIEC = 
									SystemInstances.LanguageModelMgr.GetConverterFromIEC();
								object lValue = null;
								TypeClass tc = default(TypeClass);

								if (e.Values[i].ToString().IndexOf('.') == -1)
								{
									dValue = long.Parse( e.Values[i].ToString());
								}
								else
								{
									converterFromIEC.GetReal(e.Values[i].ToString(), 
										ref lValue, ref tc);
									dValue = (double)lValue;
								}
							}
							catch
							{
							}
							modified = modified || !newProperties.X.Equals(dValue);
							newProperties.X = dValue;
							break;	
						case "PositivePass":
							modified = modified || 
								newProperties.PositivePass.ActionType != 
								(CAMTappetActionType)e.Values[i];
							newProperties.PositivePass.ActionType=(CAMTappetActionType)e.Values[i];
							break;
						case "NegativePass":
							modified = modified || 
								newProperties.NegativePass.ActionType != 
								(CAMTappetActionType)e.Values[i];
							newProperties.NegativePass.ActionType=(CAMTappetActionType)e.Values[i];
							break;
					}
				}
              		
				// Tappets are changed only through ICAMObject2. The loop searches each track for
				// the selected tappet and modifies it in the first track that contains it.
				// Selection then becomes the clone that was passed in. When the object is not an
				// ICAMObject2, no undo snapshot is saved, but the windows are still updated.
				if(modified && newProperties != null)
				{
					ICAMObject2 cam2 = co as ICAMObject2;				
					if ( cam2 != null )
					{
						SaveCAMDataForUndo(camsave);
						for (int trackIndex=0; trackIndex<cam2.NumberOfTappetTracks;trackIndex++)
						{
							ICAMTappetTrack myTrack = cam2.GetTappetTrack(trackIndex); 
							int i = myTrack.GetIndexOfTappet((ICAMTappet)Selection);
							if (i!=-1)
							{
								myTrack.ModifyTappet((ICAMTappet)Selection, newProperties);
								Selection = newProperties;
								break;
							}
						}
					}
					UpdateTabWindows();
				}
			}
		}


		/// <summary>
		/// Expects a property view to be attached. OnPropertiesChanged, its only caller, is
		/// subscribed only after the view has been opened.
		/// </summary>
		private void UpdatePropertyView()
		{
			_propertyView.UpdateModel();
		}


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CAMEditor));
			this._tabControl = new System.Windows.Forms.TabControl();
			this.SuspendLayout();
			// 
			// _tabControl
			// 
			resources.ApplyResources(this._tabControl, "_tabControl");
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			// 
			// CamEditor
			// 
			this.Controls.Add(this._tabControl);
			this.Name = "CamEditor";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Every assignment, including null, is stored. The windows and property view are refreshed
		/// only when the frame's active view is this editor.
		/// </summary>
		public object Selection
		{
			get
			{
				return _Selection;
			}
			set
			{
				_Selection = value;
				if (SystemInstances.Engine.Frame.ActiveView == this)
				{
					UpdateTabWindows();
					if (_propertyView != null)
					{
						_propertyView.UpdateModel();
					}
				}
			
			}
		}

        #region IHasToolBoxItems Members

        /// <summary>
        /// Returns the array from the latest UpdateToolBoxItems call, which the constructor has
        /// already run once.
        /// </summary>
        public IToolBoxItem[] ToolBoxItems
        {
            get 
            {
                return s_toolBoxItems;
            }
        }

        /// <summary>
        /// The tool box item counts only if it is in this tab's list. For example, the point tool
        /// selected while the tappet tab is shown yields null.
        /// </summary>
        public IToolBoxItem SelectedToolBoxItem
        {
            get 
            {
                if ( _toolBoxView != null )
                {
                    IToolBoxItem item = _toolBoxView.SelectedItem;

                    if (Array.IndexOf(s_toolBoxItems, item) >= 0)
                    {
                        return item;
                    }
                }

                return null;
            }
        }

        #endregion

		/// <summary>
		/// The first tool box view to open is adopted if none is held yet. Any other view that
		/// opens makes the graph window take the editor's current height.
		/// </summary>
		private void OnFrameViewOpened(object sender, ViewEventArgs e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("e");
			}
			if (e.View == null)
			{
				throw new ArgumentException("e.View is null.");
			}

			if (e.View is IToolBoxView && _toolBoxView == null)
			{
				_toolBoxView = (IToolBoxView) e.View;
				_toolBoxView.SelectedItemChanged += 
					new EventHandler(_toolBoxView_SelectedItemChanged);
				return;
			}
			_graphWindow.SetFinalHeight(this.Height);
		}


		/// <summary>
		/// Any tool other than the pointer clears the selection. This includes a null result, which
		/// means the selected tool is not in this tab's list.
		/// </summary>
		private void _toolBoxView_SelectedItemChanged(object sender, EventArgs e)
		{
			IToolBoxItem item = this.SelectedToolBoxItem;

			if (item != s_pointerToolBoxItem)
			{
				Selection = null;
			}
		}

		/// <summary>
		/// Only this editor's own tool box view is released. Afterwards _toolBoxView is null, so
		/// the calls that check it skip the tool box.
		/// </summary>
		private void OnFrameViewClosed(object sender, ViewEventArgs e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("e");
			}

			if (e.View == null)
			{
				throw new ArgumentException("e.View is null.");
			}

			if (e.View == _toolBoxView)
			{
				_toolBoxView.SelectedItemChanged -= 
					new EventHandler(_toolBoxView_SelectedItemChanged);
				_toolBoxView = null;
			}
		}

        /// <summary>
        /// Frame events are subscribed only while a window handle exists. OnHandleDestroyed removes
        /// both of them.
        /// </summary>
        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated (e);

			SystemInstances.Engine.Frame.ViewOpened += 
				new ViewEventHandler(OnFrameViewOpened);
			SystemInstances.Engine.Frame.ViewClosed += 
				new ViewEventHandler(OnFrameViewClosed);

			
        }


        /// <summary>
        /// The field is set to null before UpdateModel runs. When the property view then reads
        /// PropertyRootNodes, it gets an empty array and clears what it shows for this editor.
        /// </summary>
        protected override void OnHandleDestroyed(System.EventArgs e)
        {
            base.OnHandleDestroyed (e);

			if (_propertyView != null)
			{
				((IPropertyViewEx2)_propertyView).ChangedViewProperties -= 
					new PropertyViewModelEventHandler(OnPropertiesChanged);
				IPropertyView propertyView = _propertyView;
				_propertyView = null;
				propertyView.UpdateModel();
			}

			SystemInstances.Engine.Frame.ViewOpened -= 
				new ViewEventHandler(OnFrameViewOpened);
			SystemInstances.Engine.Frame.ViewClosed -= 
				new ViewEventHandler(OnFrameViewClosed);
        }

        /// <summary>
        /// The tool box is opened only when its plug-in is registered. If no view comes back, no
        /// handler is attached.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad (e);
			
			// The tool box and the property view open where their plug-ins are loaded.
			if (ComponentManager.Singleton.GetPlugInType(Common.GUID_TOOLBOXVIEWFACTORY) != null)
				_toolBoxView = SystemInstances.Engine.Frame.OpenView(Common.GUID_TOOLBOXVIEWFACTORY, null)
					as IToolBoxView;

			if (_toolBoxView != null)
			{
				_toolBoxView.SelectedItemChanged += 
					new EventHandler(_toolBoxView_SelectedItemChanged);
			}

			
			// The property view is opened only when the constructor created a node factory and no
			// view is held yet. The cast to IPropertyViewEx2 is needed to subscribe to edits.
			if (_propertyView == null && _propertyFactory != null)
			{
				_propertyView = (IPropertyView)SystemInstances.Engine.Frame.OpenView(
					Common.GUID_PROPERTYVIEWFACTORY, null);
				((IPropertyViewEx2)_propertyView).ChangedViewProperties += 
					new PropertyViewModelEventHandler(OnPropertiesChanged);
			}
			// The views opened here give the graphs their first heights (OnFrameViewOpened) while the
			// editor may not be laid out yet (0 px); so the editor gives them again once it is.
			BeginInvoke(new MethodInvoker(delegate { _graphWindow.SetFinalHeight(this.Height); }));
        }

		#region SaveCAMForUndo
		/// <summary>
		/// A null object is ignored. Otherwise the current content is pushed as one undo step.
		/// </summary>
		public void SaveCAMForUndo(ICAMObject co)
		{
			if (co != null)
			{
				ICAMDataContent camsave = co.GetCAMDataContent();
				SaveCAMDataForUndo(camsave);
			}
		}
		#endregion

		#region SaveCAMDataForUndo
		/// <summary>
		/// Any new edit clears the redo history, so redo is possible only straight after an undo.
		/// Trace: with undolist [A] and redolist [B], saving snapshot C gives undolist [A, C] and
		/// an empty redolist.
		/// </summary>
		public void SaveCAMDataForUndo(ICAMDataContent cdc)
		{
			// all CAM-Data are in ICAM
			// save the cam-edit-data in undo-Memory
			undolist.Add(cdc);
			// redolist has to be cleared
			redolist.Clear();
		}
		#endregion
	}
}
