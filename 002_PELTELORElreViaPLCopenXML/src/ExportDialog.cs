/*
 * Shows the primary project's root objects and their child objects as a checkable tree and lets
 * the user choose which to export. The model builds one node per root object, and each node builds
 * its own subtree from the object's Children. The checked state is not held in the nodes; it is
 * each object's MarkedForExport flag, which the node reads and writes. Checkbox clicks go through
 * a node's Checked setter, and the select/deselect menus go through the model's SetCheck. Each of
 * these runs between BeginUpdate and EndUpdate and ends by re-evaluating whether OK is enabled.
 * GetAllObjects and GetAllObjectTypes compute their results on first call and cache them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
	/// <summary>Dialog asking the user which objects to export.</summary>
	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute("core.plcopenxml.objects.chm::/export_plcopenxml.htm")] 
	public class ExportDialog : Form
	{
		#region fields
		/// <summary>
		/// Created in the constructor and kept for the dialog's lifetime; it is both the view's
		/// data source and where checked objects are collected.
		/// </summary>
		private PLCopenXMLExportObjectsModel _model;

		#region designer-generated code
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _okButton;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeTableView;
		private System.Windows.Forms.Button _selectButton;
		private System.Windows.Forms.Button _deselectButton;
		#endregion
		#endregion

		#region constructors
		/// <summary>Implements a dialog which asks the user which objects to export.</summary>
		public ExportDialog()
		{
			InitializeComponent();

			_model = new PLCopenXMLExportObjectsModel(SystemInstances.Engine.Projects.PrimaryProject.Handle);

			// Must follow InitializeComponent, which creates the view and sets its Model to null.
			_treeTableView.Model = _model;
		}
		#endregion

		#region members used internally by PLCopenXMLExportObjectNode

		/// <summary>
		/// Returns the model's cached depth-first list, parents before children, covering every
		/// node whether checked or not.
		/// </summary>
		internal IEnumerable<IPLCopenXMLExportObject> GetAllObjects()
		{
			return _model.GetAllObjects();
		}

		#endregion

		#region overriden methods from Form
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Done on load so every object in the tree is visible when the dialog first appears.
			_treeTableView.ExpandAll ();
		}
		#endregion

		#region user interaction
		private void UpdateControlStates()
		{
			// GetCheckedObjects walks the whole tree, so this costs one full traversal per call.
			_okButton.Enabled = _model.GetCheckedObjects ().Count > 0;
		}

		private void OnTreeTableViewMouseDown(object sender, MouseEventArgs e)
		{
			TreeTableViewNode node = _treeTableView.GetNodeAt (e.X, e.Y);
			PLCopenXMLExportObjectNode nodeX = _treeTableView.GetModelNode (node) as PLCopenXMLExportObjectNode;

			if (nodeX != null)
			{
				// Only clicks inside a 20-pixel strip starting at the left of column 0's icon area
				// count as checkbox clicks. For example, icon bounds at X=40 give a hit range of X
				// 40 to 59 over the full row height.
				Rectangle bounds = node.GetBounds (0, CellBoundsPortion.Icon);

				Rectangle checkBounds = new Rectangle (bounds.X, bounds.Y, 20, bounds.Height);

				// if the user has clicked on the checkbox:
				if (checkBounds.Contains (e.X, e.Y))
				{
					try
					{
						_treeTableView.BeginUpdate ();

						// Every affected node receives this one value, taken as the inverse of the
						// clicked node. As a result, a mixed selection ends up uniform instead of
						// each node toggling on its own.
						bool bNewChecked = !nodeX.Checked;

						nodeX.Checked = bNewChecked;

						// If the clicked node is not part of the selection, only that node and its
						// subtree change.
						if (node.Selected)
						{
							foreach (TreeTableViewNode n in _treeTableView.SelectedNodes)
							{
								PLCopenXMLExportObjectNode nx = _treeTableView.GetModelNode (n) as PLCopenXMLExportObjectNode;
								if (nx != null)
									nx.Checked = bNewChecked;
							}
						}

						UpdateControlStates ();
					}
					finally
					{
						// Runs in finally so the view resumes painting even if a setter throws.
						_treeTableView.EndUpdate ();
					}
				}
			}
		}
		#endregion

		#region event handlers
		private void _selectButton_Click(object sender, EventArgs e)
		{
			// create a context menu
			ContextMenuStrip menu = new ContextMenuStrip ();
			menu.Renderer = new ProfessionalToolStripRenderer ();

			// add the item for selecting all objects
			ToolStripItem menuItem = menu.Items.Add (global::PELTELOR.ElreVia.PLCopenXML.Properties.Resources.AllObjectTypes);
			// A null Tag means all types; the click handler passes it to SetCheck unchanged.
			menuItem.Tag = null;
			menuItem.Click += new EventHandler (OnSelectMenuItemClick);

			// add a separator
			menu.Items.Add ("-");

			// add all object types
			foreach (string stObjectType in _model.GetAllObjectTypes ())
			{
				// One entry per distinct TypeDisplayName, in the model's sorted order; the Tag
				// carries the type name back to the click handler.
				menuItem = menu.Items.Add (string.Format (global::PELTELOR.ElreVia.PLCopenXML.Properties.Resources.AllOfObjectType, stObjectType));
				menuItem.Tag = stObjectType;
				menuItem.Click += new EventHandler (OnSelectMenuItemClick);
			}

			// finally show the menu
			menu.Closed += (s, a) => BeginInvoke ((System.Action) (() => menu.Dispose ()));
			menu.Show (_selectButton, new Point (0, _selectButton.Height));
		}

		/// <summary>
		/// Mirrors _selectButton_Click but wires the items to OnDeselectMenuItemClick.
		/// </summary>
		private void _deselectButton_Click(object sender, EventArgs e)
		{
			// create a context menu
			ContextMenuStrip menu = new ContextMenuStrip ();
			menu.Renderer = new ProfessionalToolStripRenderer ();

			// add the item for deselecting all objects
			ToolStripItem menuItem = menu.Items.Add (global::PELTELOR.ElreVia.PLCopenXML.Properties.Resources.AllObjectTypes);
			menuItem.Tag = null;
			menuItem.Click += new EventHandler (OnDeselectMenuItemClick);

			// add a separator
			menu.Items.Add ("-");

			// add all object types
			foreach (string stObjectType in _model.GetAllObjectTypes ())
			{
				menuItem = menu.Items.Add (string.Format (global::PELTELOR.ElreVia.PLCopenXML.Properties.Resources.AllOfObjectType, stObjectType));
				menuItem.Tag = stObjectType;
				menuItem.Click += new EventHandler (OnDeselectMenuItemClick);
			}

			// finally show the menu
			menu.Closed += (s, a) => BeginInvoke ((System.Action) (() => menu.Dispose ()));
			menu.Show (_deselectButton, new Point (0, _deselectButton.Height));
		}

		private void OnSelectMenuItemClick(object sender, EventArgs e)
		{
			try
			{
				_treeTableView.BeginUpdate ();
				// SetCheck visits every node, and each node whose state changes raises a model
				// change event, so large projects can take noticeable time.
				Cursor = Cursors.WaitCursor;

				// get the object type for which all objects shall be selected
				// note that stObjectType is null if all types shall be selected
				ToolStripItem menuItem = sender as ToolStripItem;
				// A sender that is not a ToolStripItem also yields null, which checks every type.
				string stObjectType = menuItem != null ? menuItem.Tag as string : null;

				// Only nodes of the matching type are targeted. Their Checked setter still
				// cascades to all of their descendants whatever the type, and may also mark a
				// parent.
				_model.SetCheck (stObjectType, true);
				UpdateControlStates ();
			}
			finally
			{
				_treeTableView.EndUpdate ();
				Cursor = Cursors.Default;
			}
		}

		private void OnDeselectMenuItemClick(object sender, EventArgs e)
		{
			try
			{
				_treeTableView.BeginUpdate ();
				Cursor = Cursors.WaitCursor;

				// get the object type for which all objects shall be deselected
				// note that stObjectType is null if all types shall be deselected
				ToolStripItem menuItem = sender as ToolStripItem;
				string stObjectType = menuItem != null ? menuItem.Tag as string : null;

				// Same rules as in OnSelectMenuItemClick, with false instead of true.
				_model.SetCheck (stObjectType, false);
				UpdateControlStates ();
			}
			finally
			{
				_treeTableView.EndUpdate ();
				Cursor = Cursors.Default;
			}
		}
		#endregion

		#region designer-generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportDialog));
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._selectButton = new System.Windows.Forms.Button();
			this._deselectButton = new System.Windows.Forms.Button();
			System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// _cancelButton
			// 
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;
			// 
			// _treeTableView
			// 
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.BackColor = System.Drawing.Color.White;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.ForceFocusOnClick = false;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = true;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = true;
			this._treeTableView.ShowPlusMinus = true;
			this._treeTableView.ShowRootLines = true;
			this._treeTableView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTreeTableViewMouseDown);
			// 
			// _selectButton
			// 
			resources.ApplyResources(this._selectButton, "_selectButton");
			this._selectButton.Name = "_selectButton";
			this._selectButton.UseVisualStyleBackColor = true;
			this._selectButton.Click += new System.EventHandler(this._selectButton_Click);
			// 
			// _deselectButton
			// 
			resources.ApplyResources(this._deselectButton, "_deselectButton");
			this._deselectButton.Name = "_deselectButton";
			this._deselectButton.UseVisualStyleBackColor = true;
			this._deselectButton.Click += new System.EventHandler(this._deselectButton_Click);
			// 
			// ExportDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._deselectButton);
			this.Controls.Add(this._selectButton);
			this.Controls.Add(this._treeTableView);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExportDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion
	}

	/// <summary>
	/// Tree model for the export dialog. The root nodes are the project's top-level objects, sorted
	/// by Comparer, and every query walks the node tree starting at the model's sentinel.
	/// </summary>
	internal class PLCopenXMLExportObjectsModel : AbstractTreeTableModel
	{
		#region fields
		/// <summary>
		/// Filled on the first GetAllObjects call and never reset, so it reflects the tree as it
		/// was built.
		/// </summary>
		private IEnumerable<IPLCopenXMLExportObject> _allObjects;
		/// <summary>
		/// Filled on the first GetAllObjectTypes call and never reset.
		/// </summary>
		private IEnumerable<string> _allObjectTypes;
		#endregion

		#region constructors
		internal PLCopenXMLExportObjectsModel (int nProjectHandle)
		{
			// Forces the project to finish loading before its objects are enumerated below.
			SystemInstances.ObjectMgr.FinishLoadProject (nProjectHandle);

			// A single column; GetValue on the nodes answers only for column 0.
			UnderlyingModel.AddColumn (string.Empty, HorizontalAlignment.Left, PLCopenXMLObjectNodeRenderer.Singleton, PLCopenXMLObjectNodeEditor.Singleton, false);

			foreach (Guid g in SystemInstances.ObjectMgr.GetAllObjects (nProjectHandle))
			{
				var metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub (nProjectHandle, g);

				// we are only interested in root objects:
				if (metaObject.ParentObjectGuid == Guid.Empty)
				{
					// Objects for which CreateObject returns null get no node. Non-root objects
					// are reached through each node's Children instead.
					var objectX = AbstractPLCopenXMLExportObject.CreateObject (null, nProjectHandle, g);

					if (objectX != null)
					{
						var nodeX = new PLCopenXMLExportObjectNode (objectX, this);
						UnderlyingModel.AddRootNode (nodeX);
					}
				}
			}

			// Orders the root nodes using Comparer.SINGLETON.
			Sort (null, true, PLCopenXMLExportObjectsModel.Comparer.SINGLETON);
		}
		#endregion

		#region members used internally by PLCopenXMLExportObjectNodeEditor

		internal ICollection<IPLCopenXMLExportObject> GetCheckedObjects()
		{
			LList<IPLCopenXMLExportObject> list = new LList<IPLCopenXMLExportObject> ();

			// Starts at the sentinel so that every root node and all of its descendants are
			// visited.
			CollectCheckedObjects (list, UnderlyingModel.Sentinel);

			return list;
		}

		private void CollectCheckedObjects(IList<IPLCopenXMLExportObject> list, ITreeTableNode node)
		{
			for (int i = 0; i < node.ChildCount; i++)
			{
				PLCopenXMLExportObjectNode nodeX = node.GetChild (i) as PLCopenXMLExportObjectNode;
				if (nodeX != null && nodeX.Checked)
				{
					list.Add ((IPLCopenXMLExportObject) nodeX.Object);
				}

				// Descends into every child, so checked descendants of an unchecked parent are
				// still collected.
				CollectCheckedObjects (list, nodeX);
			}
		}
		#endregion

		#region members used internally by ExportDialog

		internal IEnumerable<IPLCopenXMLExportObject> GetAllObjects()
		{
			if (_allObjects == null)
			{
				LList<IPLCopenXMLExportObject> list = new LList<IPLCopenXMLExportObject> ();

				CollectAllObjects (list, UnderlyingModel.Sentinel);			

				_allObjects = list;
			}

			return _allObjects;
		}

		private void CollectAllObjects(IList<IPLCopenXMLExportObject> list, ITreeTableNode node)
		{
			for (int i = 0; i < node.ChildCount; i++)
			{
				PLCopenXMLExportObjectNode nodeX = node.GetChild (i) as PLCopenXMLExportObjectNode;
				if (nodeX != null)
				{
					list.Add ((IPLCopenXMLExportObject) nodeX.Object);
				}

				CollectAllObjects (list, nodeX);
			}
		}

		internal IEnumerable<string> GetAllObjectTypes()
		{
			if (_allObjectTypes == null)
			{
				// The SortedSet removes duplicates and orders entries with the default string
				// comparer. For example, types X, Y, X yield the two entries X and Y.
				SortedSet<string> set = new SortedSet<string> ();
				CollectAllObjectTypes (set, UnderlyingModel.Sentinel);
				_allObjectTypes = set;
			}

			return _allObjectTypes;
		}

		private void CollectAllObjectTypes(ISet<string> set, ITreeTableNode node)
		{
			for (int i = 0; i < node.ChildCount; i++)
			{
				PLCopenXMLExportObjectNode nodeX = node.GetChild (i) as PLCopenXMLExportObjectNode;
				// Nodes without an object or without a type name add nothing but are still
				// descended into.
				if (nodeX != null && nodeX.Object != null && nodeX.Object.TypeDisplayName != null)
					set.Add (nodeX.Object.TypeDisplayName);

				CollectAllObjectTypes (set, nodeX);
			}
		}
		#endregion

		#region other members
		/// <summary>
		/// A null stObjectType applies bCheck to every node.
		/// </summary>
		internal void SetCheck(string stObjectType, bool bCheck)
		{
			SetCheck (UnderlyingModel.Sentinel, stObjectType, bCheck);
		}

		private void SetCheck(ITreeTableNode node, string stObjectType, bool bCheck)
		{
			for (int i = 0; i < node.ChildCount; i++)
			{
				PLCopenXMLExportObjectNode nodeX = node.GetChild (i) as PLCopenXMLExportObjectNode;
				if (nodeX != null)
				{
					// The type match is exact string equality on TypeDisplayName.
					if (stObjectType == null || nodeX.Object.TypeDisplayName == stObjectType)
						nodeX.Checked = bCheck;
				}

				SetCheck (nodeX, stObjectType, bCheck);
			}
		}
		#endregion

		#region class Comparer
		/// <summary>
		/// Rules: two negative Index values compare by Name, two non-negative values compare by
		/// ascending Index, and a negative index always sorts before a non-negative one. For
		/// example, indices -1 ("b"), 3, -1 ("a"), 1 sort as a, b, 1, 3.
		/// </summary>
		private class Comparer : IComparer
		{
			internal static readonly PLCopenXMLExportObjectsModel.Comparer SINGLETON = new Comparer();

			public int Compare (object x, object y)
			{
				int nX = ((PLCopenXMLExportObjectNode) x).Object.Index;
				int nY = ((PLCopenXMLExportObjectNode) y).Object.Index;

				if (nX < 0 && nY < 0)
				{
					return ((PLCopenXMLExportObjectNode) x).Object.Name.CompareTo (((PLCopenXMLExportObjectNode) y).Object.Name);
				}
				else if (nX >= 0 && nY >= 0)
				{
					// The subtraction cannot overflow here because both values are at least zero.
					return nX - nY;
				}
				else if (nX >= 0)
				{
					return 1;
				}
				else
				{
					return -1;
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Wraps one export object for the tree. It builds its child nodes eagerly and reports the
	/// object's MarkedForExport flag as its checked state.
	/// </summary>
	internal class PLCopenXMLExportObjectNode : ITreeTableNode
	{
		#region fields
		private AbstractPLCopenXMLExportObject _object;
		private LList<PLCopenXMLExportObjectNode> _childNodes = new LList<PLCopenXMLExportObjectNode> ();
		private PLCopenXMLExportObjectNode _parentNode;
		private PLCopenXMLExportObjectsModel _model;
		private System.Drawing.Image _image;
		#endregion

		#region constructors
		internal PLCopenXMLExportObjectNode (AbstractPLCopenXMLExportObject obj, PLCopenXMLExportObjectsModel model)
		: this (obj, null, model)
		{
		}

		private PLCopenXMLExportObjectNode (AbstractPLCopenXMLExportObject obj, PLCopenXMLExportObjectNode parentNode, PLCopenXMLExportObjectsModel model)
		{
			_object = obj;
			_parentNode = parentNode;
			_model = model;
			// The icon is converted to a bitmap once per node and reused on every GetValue.
			_image = System.Drawing.Bitmap.FromHicon (obj.Icon.Handle);

			if (obj.Children != null)
			{
				foreach (IPLCopenXMLExportObject child in obj.Children)
				{
					// the children should be instance of AbstractPLCopenXMLExportObject:
					AbstractPLCopenXMLExportObject childX = (AbstractPLCopenXMLExportObject) child;

					// The recursive construction builds the whole subtree at the same time as its
					// root node.
					_childNodes.Add (new PLCopenXMLExportObjectNode (childX, this, model));
				}
			}
		}
		#endregion

		#region members used internally by PLCopenXMLExportObjectsModel
		internal AbstractPLCopenXMLExportObject Object
		{
			get {return _object;}
		}
		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
			get { return _childNodes.Count; }
		}

		public ITreeTableNode GetChild (int nIndex)
		{
			return _childNodes [nIndex];
		}

		/// <summary>
		/// Returns -1 for nodes of any other type.
		/// </summary>
		public int GetIndex (ITreeTableNode node)
		{
			if (node is PLCopenXMLExportObjectNode)
				return _childNodes.IndexOf ((PLCopenXMLExportObjectNode) node);
			else
				return -1;
		}

		public object GetValue (int nColumnIndex)
		{
			if (nColumnIndex != 0)
				throw new ArgumentOutOfRangeException ("nColumnIndex");

			// Creates a new data value on each call, carrying the icon, name and current export
			// flag.
			return new PLCopenXMLObjectNodeData (_image, _object.Name, _object.MarkedForExport, true);
		}

		public bool HasChildren
		{
			get {return _childNodes.Count > 0;}
		}

		public bool IsEditable (int nColumnIndex)
		{
			// No cell is editable; checking happens only through the dialog's mouse handler and
			// menus.
			return false;
		}

		public ITreeTableNode Parent
		{
			get {return _parentNode;}
		}

		public void SetValue (int nColumnIndex, object value)
		{
			// The node is read-only; it never accepts values from the view.
			throw new InvalidOperationException ("This node is read-only.");
		}

		public void SwapChildren (int nIndex1, int nIndex2)
		{
			PLCopenXMLExportObjectNode objTemp = _childNodes [nIndex1];
			_childNodes [nIndex1] = _childNodes [nIndex2];
			_childNodes [nIndex2] = objTemp;
		}

		#endregion

		#region other members
		/// <summary>
		/// Setting the value cascades through every descendant. When the value is true, it also
		/// marks the parent alone (not the parent's other children or its ancestors), and only if
		/// the object requires its parent.
		/// </summary>
		public bool Checked
		{
			get
			{
				return _object.MarkedForExport;
			}
			set
			{
				// Updates this node first, then its children, so every change event is raised from
				// top to bottom.
				SetCheckedNonRecursive (value);

				for (int i = 0; i < ChildCount; i++)
					((PLCopenXMLExportObjectNode) GetChild (i)).Checked = value;

				if (value && _object.RequiresParentObject && _parentNode != null)
					_parentNode.SetCheckedNonRecursive (true);
			}
		}

		public void SetCheckedNonRecursive(bool bChecked)
		{
			// Raises a change only when the value actually differs, so repeated cascades cause no
			// redundant events.
			if (bChecked != _object.MarkedForExport)
			{
				_object.MarkedForExport = bChecked;

				// The event names the parent and this node, with -1 as the index.
				_model.RaiseChanged (new TreeTableModelEventArgs (_parentNode, -1, this));
			}
		}
		#endregion

	}
}
