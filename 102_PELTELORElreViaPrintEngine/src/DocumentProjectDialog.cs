#region Using directives
//-----------------------------------------------------------------------------
// using directives
//-----------------------------------------------------------------------------
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.WorkspaceEditor;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Utilities;
#endregion Using directives 

namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// Dialog that allows the user to pick out a set of objects for project documentation and decide whether or not a TOC and a title page shall be printed.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.PrintEngine.Print.chm::/Document....htm")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/Document.htm")]
	public class DocumentProjectDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Component GUID that OnLoad passes to ComponentManager.Singleton.CreateInstance to build
		/// the object tree hosted in _panel.
		/// </summary>
		private static readonly Guid GUID_NAVIGATORCONTROL = new Guid("{37311807-6228-42fd-8258-23B4C2669F54}");

		/// <summary>
		/// Written only by AssignResultMembers, so this stays null until OK or Preview is clicked.
		/// It holds the checked nodes' GUIDs, or the selected nodes' GUIDs when the navigator lacks
		/// INavigatorControl2.
		/// </summary>
		private Guid[] _selectedObjects;

		public Guid[] SelectedObjects
		{
			get { return _selectedObjects; }

		}

		/// <summary>
		/// Copied from _titlePageCheckBox by AssignResultMembers; false until then.
		/// </summary>
		private bool _bTitlePage;

		public bool TitlePage
		{
			get { return _bTitlePage; }
		}

		/// <summary>
		/// Copied from _tocCheckBox by AssignResultMembers; false until then.
		/// </summary>
		private bool _bToc;

		public bool Toc
		{
			get { return _bToc; }
		}

		/// <summary>
		/// Created in OnLoad rather than in the constructor, so every handler and helper that
		/// dereferences it relies on OnLoad having run first.
		/// </summary>
		private INavigatorControl _navigator = null;
		private CheckBox _titlePageCheckBox;
		private CheckBox _tocCheckBox;
		private GroupBox _divider;
		private Button _cancelButton;
		private Button _okButton;
		private Label _label;
		private Panel _panel;
		private Button _previewButton;
		private Button _deselectButton;
		private Button _selectButton;
		
		private Container components;

		public DocumentProjectDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
        }

		#region Overrides

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the navigator, restores the saved selection and check boxes, sets the OK button's
		/// enabled state, and only then hooks the change events.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			try
			{
				Cursor = Cursors.WaitCursor;

				// The cast and the assert both assume the component registered under this GUID
				// implements INavigatorControl.
				_navigator = (INavigatorControl)ComponentManager.Singleton.CreateInstance(GUID_NAVIGATORCONTROL);
				Debug.Assert(_navigator != null);

				_navigator.SetAppearance(null, null, null, DockingPosition.Left | DockingPosition.Right | DockingPosition.Bottom | DockingPosition.Top | DockingPosition.Floating, DockingPosition.Left | DockingPosition.Right | DockingPosition.Bottom | DockingPosition.Top | DockingPosition.Floating, new NavigatorRenderingCallback(RenderingCallback), null);
				// FilterCallback removes hidden objects and their descendants from the tree, so
				// they can never be selected or checked.
				_navigator.SetContent(-1, Guid.Empty, new NavigatorControlFilterCallback(FilterCallback), null);
				_navigator.ShowTools = true;
				_navigator.ReadOnly = true;
				_navigator.EnablePerformAction = false;
				_navigator.MultiSelect = true;
				// Check boxes on nodes exist only on INavigatorControl2. Throughout the class,
				// that interface decides whether "checked" or "selected" nodes count as the user's
				// choice.
				if (_navigator is INavigatorControl2)
				{
					((INavigatorControl2)_navigator).CheckableNodes = true;
                }
				// Refill must come before SelectAndCheckSVNodes, because that method builds its
				// lookup from AllSVNodes.
				_navigator.Refill();
				_navigator.Control.Dock = DockStyle.Fill;
				_panel.Controls.Add(_navigator.Control);

				// A null or empty saved list means everything. The OK handler stores null when all
				// nodes were chosen.
				SelectAndCheckSVNodes(UserProjectOptionsHelper.DocumentProjectSelectedObjects);
				// Called directly to set _okButton.Enabled for the restored state. Each handler
				// acts only in its own navigator mode, so calling both is harmless.
				OnNavigatorCheckChanged(this, EventArgs.Empty);
				OnNavigatorSelectionChanged(this, EventArgs.Empty);
				_navigator.Focus();

				// Overrides the designer default (checked) with the persisted user option.
				_titlePageCheckBox.Checked = UserProjectOptionsHelper.DocumentProjectTitlePage;
				_tocCheckBox.Checked = UserProjectOptionsHelper.DocumentProjectTableOfContents;

				// Only one change event is hooked, matching the mode whose nodes define the
				// result.
				if (_navigator is INavigatorControl2)
				{
					((INavigatorControl2)_navigator).CheckChanged += new EventHandler(OnNavigatorCheckChanged);
				}
				else
				{
					_navigator.SelectionChanged += new EventHandler(OnNavigatorSelectionChanged);
				}
			}
			finally
			{
				// Runs even if component creation or filling throws, so the wait cursor never
				// sticks.
				Cursor = Cursors.Default;
			}
		}


		/// <summary>
		/// Builds a GUID-to-node map, then selects (and checks, if supported) the nodes for the
		/// given GUIDs, silently dropping GUIDs with no node. For example, saved {A, X} where X no
		/// longer exists selects only A. If none of the saved GUIDs survive, nothing is selected. A
		/// null or empty input selects all nodes instead.
		/// </summary>
		private void SelectAndCheckSVNodes(Guid[] objectGuids)
		{
			LDictionary<Guid, ISVNode> map = new LDictionary<Guid, ISVNode>();
			foreach (ISVNode node in _navigator.AllSVNodes)
				map[node.ObjectGuid] = node;

			ISVNode foundNode;

			LList<ISVNode> nodes = new LList<ISVNode>();
			if (objectGuids != null && objectGuids.Length > 0)
			{
				foreach (Guid objectGuid in objectGuids)
				{
					map.TryGetValue(objectGuid, out foundNode);
					if (foundNode != null)
						nodes.Add(foundNode);
				}
			}
			else
			{
			    nodes.AddRange(map.Values);
			}
			
			_navigator.SelectedSVNodes = nodes.ToArray();

			if (_navigator is INavigatorControl2)
			{
				((INavigatorControl2)_navigator).CheckedSVNodes = nodes.ToArray();
			}
		}
	    
	    /// <summary>
	    /// The navigator shows a node only when this returns true.
	    /// </summary>
	    private bool FilterCallback(INavigatorControl control, IMetaObjectStub mos, object data)
		{
			return !IsHidden(mos);
		}

		/// <summary>
		/// Walks up the ParentObjectGuid chain until Guid.Empty. It returns true if the object or
		/// any ancestor has a type implementing IHiddenObject.
		/// </summary>
		private static bool IsHidden(IMetaObjectStub mos)
		{
			if (typeof(IHiddenObject).IsAssignableFrom(mos.ObjectType))
			{
				return true;
			}

			while (mos.ParentObjectGuid != Guid.Empty)
			{
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);

				if (typeof(IHiddenObject).IsAssignableFrom(mos.ObjectType))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Non-printable objects, meaning those without a printable editor view factory, are drawn
		/// gray but stay checkable. Only the colour changes.
		/// </summary>
		private void RenderingCallback(INavigatorControl control, IMetaObjectStub mos, object data, ref string stText, ref Color foreColor, ref Color backColor, ref FontStyle fontStyle, ref System.Drawing.Icon[] decoratingIcons)
		{
			bool bPrintable = Common.GetPrintableEditorViewFactory(mos) != Guid.Empty;
			foreColor = bPrintable ? Color.Black : Color.Gray;
		}

		#endregion

		#region Results

		/// <summary>
		/// Snapshots the dialog state into the public result properties. The OK and Preview
		/// handlers call it before the properties are read.
		/// </summary>
		private void AssignResultMembers()
		{
				ISVNode[] nodes;
				if (_navigator is INavigatorControl2)
				{
					nodes = ((INavigatorControl2) _navigator).CheckedSVNodes;
				}
				else
				{
					nodes = _navigator.SelectedSVNodes;
				}

				// The GUID order follows the order of the navigator's node array.
				_selectedObjects = new Guid[nodes.Length];
				for (int i=0; i<nodes.Length; ++i)
				{
					_selectedObjects[i] = nodes[i].ObjectGuid;
				}

				_bTitlePage = _titlePageCheckBox.Checked;
				_bToc = _tocCheckBox.Checked;
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentProjectDialog));
			this._titlePageCheckBox = new System.Windows.Forms.CheckBox();
			this._tocCheckBox = new System.Windows.Forms.CheckBox();
			this._divider = new System.Windows.Forms.GroupBox();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this._label = new System.Windows.Forms.Label();
			this._panel = new System.Windows.Forms.Panel();
			this._previewButton = new System.Windows.Forms.Button();
			this._deselectButton = new System.Windows.Forms.Button();
			this._selectButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _titlePageCheckBox
			// 
			resources.ApplyResources(this._titlePageCheckBox, "_titlePageCheckBox");
			this._titlePageCheckBox.Checked = true;
			this._titlePageCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this._titlePageCheckBox.Name = "_titlePageCheckBox";
			// 
			// _tocCheckBox
			// 
			resources.ApplyResources(this._tocCheckBox, "_tocCheckBox");
			this._tocCheckBox.Checked = true;
			this._tocCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this._tocCheckBox.Name = "_tocCheckBox";
			// 
			// _divider
			// 
			resources.ApplyResources(this._divider, "_divider");
			this._divider.Name = "_divider";
			this._divider.TabStop = false;
			// 
			// _cancelButton
			// 
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Name = "_cancelButton";
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Name = "_okButton";
			this._okButton.Click += new System.EventHandler(this._okButton_Click);
			// 
			// _label
			// 
			resources.ApplyResources(this._label, "_label");
			this._label.Name = "_label";
			// 
			// _panel
			// 
			resources.ApplyResources(this._panel, "_panel");
			this._panel.Name = "_panel";
			// 
			// _previewButton
			// 
			resources.ApplyResources(this._previewButton, "_previewButton");
			this._previewButton.Name = "_previewButton";
			this._previewButton.Click += new System.EventHandler(this._previewButton_Click);
			// 
			// _deselectButton
			// 
			resources.ApplyResources(this._deselectButton, "_deselectButton");
			this._deselectButton.Name = "_deselectButton";
			this._deselectButton.UseVisualStyleBackColor = true;
			this._deselectButton.Click += new System.EventHandler(this.OnDeselectButtonClick);
			// 
			// _selectButton
			// 
			resources.ApplyResources(this._selectButton, "_selectButton");
			this._selectButton.Name = "_selectButton";
			this._selectButton.UseVisualStyleBackColor = true;
			this._selectButton.Click += new System.EventHandler(this.OnSelectButtonClick);
			// 
			// DocumentProjectDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._deselectButton);
			this.Controls.Add(this._selectButton);
			this.Controls.Add(this._previewButton);
			this.Controls.Add(this._panel);
			this.Controls.Add(this._label);
			this.Controls.Add(this._tocCheckBox);
			this.Controls.Add(this._titlePageCheckBox);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._divider);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DocumentProjectDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The designer sets DialogResult.OK on this button, so the dialog closes after this
		/// handler. This handler fills the result properties and persists the choices for the next
		/// time the dialog opens.
		/// </summary>
		private void _okButton_Click(object sender, EventArgs e)
		{
			AssignResultMembers();

			ISVNode[] nodes;
			if (_navigator is INavigatorControl2)
			{
				nodes = ((INavigatorControl2) _navigator).CheckedSVNodes;
			}
			else
			{
				nodes = _navigator.SelectedSVNodes;
			}
			
			// When every node is chosen, null is stored instead of the list. SelectAndCheckSVNodes
			// then selects all nodes on the next load, including objects added since. For example,
			// with 5 of 5 checked, null is saved, and a later tree of 6 nodes opens with all 6
			// selected.
			if (nodes.Length < _navigator.AllSVNodes.Length)
			{
				Guid[] selected = new Guid[nodes.Length];
				for (int i=0; i<selected.Length; ++i)
				{
					selected[i] = nodes[i].ObjectGuid;
				}
				UserProjectOptionsHelper.DocumentProjectSelectedObjects = selected;
			}
			else
			{
				// if all items are selected, save null
				UserProjectOptionsHelper.DocumentProjectSelectedObjects = null;
			}

			UserProjectOptionsHelper.DocumentProjectTableOfContents = _tocCheckBox.Checked;
			UserProjectOptionsHelper.DocumentProjectTitlePage = _titlePageCheckBox.Checked;
		}


		/// <summary>
		/// Keeps OK disabled while nothing is checked. It has an effect only in INavigatorControl2
		/// mode.
		/// </summary>
		private void OnNavigatorCheckChanged(object sender, System.EventArgs e)
		{
			if (_navigator is INavigatorControl2)
			{
				_okButton.Enabled = ((INavigatorControl2)_navigator).CheckedSVNodes.Length > 0;
			}
		}
		/// <summary>
		/// Counterpart for navigators without check boxes: OK requires at least one selected node.
		/// </summary>
		private void OnNavigatorSelectionChanged(object sender, System.EventArgs e)
		{
			if (!(_navigator is INavigatorControl2))
			{
				_okButton.Enabled = _navigator.SelectedSVNodes.Length > 0;
			}
		}

		/// <summary>
		/// Previews with the current, not yet confirmed, choices. The progress callback is started
		/// before the document is built and is finished in finally. Any exception is shown through
		/// MessageService, and the document and preview dialog are disposed in every case.
		/// </summary>
		private void _previewButton_Click(object sender, System.EventArgs e)
		{
			AssignResultMembers();

			OurPrintPreviewDialog dlg = new OurPrintPreviewDialog();
			IProgressCallback cb = dlg.StartLengthyOperation();
			try
			{
				dlg.Document = new DocumentProjectPrintDocument(SelectedObjects, TitlePage, Toc, PrintType.PreviewPage, cb, true);
				dlg.ShowDialog(this);
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
			finally
			{
				if (cb != null)
				{
					cb.Finish();
				}
				if (dlg.Document != null)
				{
					dlg.Document.Dispose();
				}
				dlg.Dispose();
			}
		}

		/// <summary>
		/// Pops up a menu below the button. The first item has a null Tag, meaning all types, and
		/// each further item carries an object type name in its Tag. OnSelectMenuItemClick reads
		/// that Tag.
		/// </summary>
		private void OnSelectButtonClick(object sender, EventArgs e)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			menu.Renderer = new Controls.Common.ProfessionalToolStripRenderer ();
			ToolStripItem item = menu.Items.Add(SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "AllObjectTypes"));
			item.Tag = null;
			item.Click += new EventHandler(OnSelectMenuItemClick);
			menu.Items.Add("-");
			foreach (string objectType in GetAllObjectTypes())
			{
				item = menu.Items.Add(string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AllOfObjectType"), objectType));
				item.Tag = objectType;
				item.Click += new EventHandler(OnSelectMenuItemClick);
			}
			// BeginInvoke defers Dispose until after the Closed event has returned.
			menu.Closed += delegate { BeginInvoke(new MethodInvoker(menu.Dispose)); };
			menu.Show(_selectButton, new Point(0, _selectButton.Height));
		}
		
		/// <summary>
		/// Mirror of OnSelectButtonClick whose items route to OnDeselectMenuItemClick.
		/// </summary>
		private void OnDeselectButtonClick(object sender, EventArgs e)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			menu.Renderer = new Controls.Common.ProfessionalToolStripRenderer ();
			ToolStripItem item = menu.Items.Add(SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), "AllObjectTypes"));
			item.Tag = null;
			item.Click += new EventHandler(OnDeselectMenuItemClick);
			menu.Items.Add("-");
			foreach (string objectType in GetAllObjectTypes())
			{
				item = menu.Items.Add(string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AllOfObjectType"), objectType));
				item.Tag = objectType;
				item.Click += new EventHandler(OnDeselectMenuItemClick);
			}
			menu.Closed += delegate { BeginInvoke(new MethodInvoker(menu.Dispose)); };
			menu.Show(_deselectButton, new Point(0, _deselectButton.Height));
		}

		/// <summary>
		/// A null Tag, or a sender that is not a ToolStripItem, reaches SetCheck as null, which
		/// checks every node.
		/// </summary>
		private void OnSelectMenuItemClick(object sender, EventArgs e)
		{
			try
			{
				Cursor = Cursors.WaitCursor;
				ToolStripItem item = sender as ToolStripItem;
				string objectType = (item == null) ? null : item.Tag as string;
				SetCheck(objectType, true);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// As OnSelectMenuItemClick, but it unchecks. A null type clears all checks.
		/// </summary>
		private void OnDeselectMenuItemClick(object sender, EventArgs e)
		{
			try
			{
				Cursor = Cursors.WaitCursor;
				ToolStripItem item = sender as ToolStripItem;
				string objectType = (item == null) ? null : item.Tag as string;
				SetCheck(objectType, false);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Collects type names from every object in the primary project, not just the navigator's
		/// visible nodes. Each object is named by its first factory, and objects with no factory
		/// are skipped. The HashSet removes duplicates, and the result is sorted with the default
		/// string comparer.
		/// </summary>
		private IEnumerable<string> GetAllObjectTypes()
		{
			HashSet<string> objectTypes = new HashSet<string>();

			int nPrjHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			foreach (Guid objectGuid in SystemInstances.ObjectMgr.GetAllObjects(nPrjHandle))
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nPrjHandle, objectGuid);
				IObjectFactory[] factories = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactories(mos.ObjectType);
				if (factories != null && factories.Length > 0)
				{
					string sType = factories[0].Name;
					objectTypes.Add(sType);
				}
			}

			List<string> sorted = new List<string>(objectTypes);
			sorted.Sort();

			return sorted;
		}

		/// <summary>
		/// Does nothing without INavigatorControl2. A null type checks all nodes or none. Otherwise
		/// it starts from the current checked set keyed by GUID, adds or removes each node whose
		/// first factory name equals the type, and writes the set back, so other types' checks are
		/// kept.
		/// </summary>
		private void SetCheck(string objectType, bool check)
		{
			if (!(_navigator is INavigatorControl2))
			{
				return;
			}

			if (objectType == null)
			{
				if (check)
				{
					((INavigatorControl2)_navigator).CheckedSVNodes = _navigator.AllSVNodes;
				}
				else
				{
					((INavigatorControl2)_navigator).CheckedSVNodes = new ISVNode[0];
				}
			}
			else
			{
				// build up map of checked nodes
				Dictionary<Guid, ISVNode> checkedNodes = new Dictionary<Guid,ISVNode>();
				foreach (ISVNode node in ((INavigatorControl2)_navigator).CheckedSVNodes)
				{
					checkedNodes[node.ObjectGuid] = node;
				}

				// now update the map
				foreach (ISVNode node in _navigator.AllSVNodes)
				{
					IMetaObjectStub mos = node.GetMetaObjectStub();
					IObjectFactory[] factories = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactories(mos.ObjectType);
					if (factories != null && factories.Length > 0)
					{
						string objType = factories[0].Name;
						if (objType != objectType)
							continue;
					}

					if (check)
						checkedNodes[node.ObjectGuid] = node;
					else
						checkedNodes.Remove(node.ObjectGuid);
				}

				// and set up NavigatorControl
				((INavigatorControl2)_navigator).CheckedSVNodes = new List<ISVNode>(checkedNodes.Values).ToArray();
			}
		}
    }
}
