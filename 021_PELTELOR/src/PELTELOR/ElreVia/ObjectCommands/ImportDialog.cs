/*
 * Dialog in which the user checks the entries to import and sees where they would be inserted.
 * Initialize must run before the form loads, because loading refills the model built there. On
 * load it subscribes to selection changes of every navigator view, and it removes those handlers
 * when its handle is destroyed. A timer also polls the active view, since some focus moves raise
 * no selection event. Each update maps the active navigator's selection to project-structure
 * nodes. It then refills and expands the tree, updates the target label and OK button, and warns
 * at most once per device visualization name the refill reports.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectCommands
{
	[AssociatedOnlineHelpTopic("elrevia.chm::/Import.htm")]
	[AssociatedOnlineHelpTopic("core.ObjectCommands.Objects.chm::/Import....htm")]
	public partial class ImportDialog : Form
	{
		private INavigatorControl[] _navigatorControls;
		private INavigatorControl _activeNavigatorControl;
		private IPSNode[] _selectedPSNodes;
		private ImportObjectsModel _model;
		/// <summary>
		/// Only the keys are used; they record which device visualization names have already been
		/// warned about in this dialog.
		/// </summary>
		private LDictionary<string, object> _missingDeviceDescriptionsAlreadyReported =
			new LDictionary<string, object>();

		public ImportDialog()
		{
			InitializeComponent();
			_treeTableView.MouseDown += OnTreeTableViewMouseDown;
		}

		internal void Initialize(IPSObjectStreamEntry[] entries)
		{
			int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			_model = new ImportObjectsModel(projectHandle, entries);
			_treeTableView.Model = _model;
		}

		internal IPSNode SelectedTargetNode
		{
			// Only a single selected node counts as a target; no selection or several selected
			// nodes give null.
			get { return (_selectedPSNodes != null) && (_selectedPSNodes.Length == 1) ? _selectedPSNodes[0] : null; }
		}

		internal IEnumerable<IPSObjectStreamEntry> GetSelectedEntries()
		{
			return _model.GetCheckedEntries();
		}


		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			CenterToParent();

			LList<INavigatorControl> navigatorControlsList = new LList<INavigatorControl>();
			foreach (IView view in SystemInstances.Engine.Frame.GetViews())
			{
				if (view is INavigatorControl)
				{
					INavigatorControl navigatorControl = (INavigatorControl)view;
					navigatorControl.SelectionChanged += OnNavigatorControlSelectionChanged;
					navigatorControlsList.Add(navigatorControl);
				}
			}
			_navigatorControls = navigatorControlsList.ToArray();

			// Remembered so the timer can spot a later change of the active view.
			_activeNavigatorControl = SystemInstances.Engine.Frame.ActiveView as INavigatorControl;

			UpdateSelectedPSNodes();
		}

		private void OnNavigatorControlSelectionChanged(object sender, EventArgs e)
		{
			UpdateSelectedPSNodes();
		}

		private static IProjectStructure ProjectStructure
		{
			get
			{
				return (SystemInstances.ObjectMgr is IObjectManager8)
					? ((IObjectManager8)SystemInstances.ObjectMgr).GetProjectStructure(SystemInstances.Engine.Projects.PrimaryProject.Handle)
					: null;
			}
		}

		private void UpdateSelectedPSNodes()
		{
			// Reset first, so that any failed check below leaves null, which blanks the target
			// label.
			_selectedPSNodes = null;

			INavigatorControl activeNavigatorControl = SystemInstances.Engine.Frame.ActiveView as INavigatorControl;
			// A navigator showing a project other than the primary one contributes no target.
			if (activeNavigatorControl != null && activeNavigatorControl.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle)
			{
				ISVNode[] svNodes = activeNavigatorControl.SelectedSVNodes;
				if (svNodes != null && ProjectStructure != null)
				{
					// Each selected view node is looked up by guid in the primary project's
					// structure. The ProjectStructure property is evaluated again for every node.
					_selectedPSNodes = Array.ConvertAll(
						svNodes,
						svNode => ProjectStructure.FindNode(svNode.ObjectGuid, true)
						);
				}
			}

			UpdateTreeAndControlStates();
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);

			if (_navigatorControls != null)
			{
				foreach (INavigatorControl navigatorControl in _navigatorControls)
				{
					navigatorControl.SelectionChanged -= OnNavigatorControlSelectionChanged;
				}
			}
			_navigatorControls = null;
		}

		private void UpdateTreeAndControlStates()
		{
			string deviceVisualization;

			// The out parameter carries a device visualization name to warn about, or null when
			// there is none.
			_model.Refill(_selectedPSNodes, out deviceVisualization);
			_treeTableView.ExpandAll();
			UpdateControlStates();

			// The name is recorded before the warning is shown, so refills triggered by the timer
			// or by selection events do not repeat it.
			if (deviceVisualization != null && !_missingDeviceDescriptionsAlreadyReported.ContainsKey(deviceVisualization))
			{
				_missingDeviceDescriptionsAlreadyReported[deviceVisualization] = null;
				string format = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportMissingDeviceDescription");
				string message = string.Format(format, deviceVisualization);
				SystemInstances.Engine.MessageService.Warning(message);
			}

			// An empty tree is covered by the "nothing to insert" label.
			_nothingToInsertLabel.Visible = _treeTableView.Nodes.Count == 0;
		}

		private void UpdateControlStates()
		{
			// An empty array shows the root-selection text, one node shows its full name, and
			// several nodes show the multiple-selection text.
			if (_selectedPSNodes != null)
			{
				switch (_selectedPSNodes.Length)
				{
					case 0:
						_targetObjectLabel.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RootSelection");
						break;
					case 1:
						_targetObjectLabel.Text = SystemInstances.ObjectMgr.GetFullName(_selectedPSNodes[0].ProjectHandle, _selectedPSNodes[0].ObjectGuid);
						break;
					default:
						_targetObjectLabel.Text = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MultipleSelection");
						break;
				}
			}
			else
			{
				_targetObjectLabel.Text = string.Empty;
			}

			// OK is enabled only while at least one entry is checked.
			_okButton.Enabled = _model.GetCheckedEntries().Count > 0;
		}
		
		/// <summary>
		/// Implements checkbox toggling by hand. A click within the first 20 pixels of the node's
		/// first cell flips its Checked state.
		/// </summary>
		private void OnTreeTableViewMouseDown(object sender, MouseEventArgs e)
		{
			TreeTableViewNode treeTableViewNode = _treeTableView.GetNodeAt(e.X, e.Y);
			ImportObjectNode node = _treeTableView.GetModelNode(treeTableViewNode) as ImportObjectNode;
			if (node != null)
			{
				Rectangle cellBounds = treeTableViewNode.GetBounds(0, CellBoundsPortion.Cell);
				Rectangle checkboxBounds = new Rectangle(cellBounds.X, cellBounds.Y, 20, cellBounds.Height);
				if (checkboxBounds.Contains(e.X, e.Y))
				{
					bool check = !node.Checked;
					node.Checked = check;
					try
					{
						// BeginUpdate and the EndUpdate in finally batch the redraw while several
						// nodes change.
						_treeTableView.BeginUpdate();
						// When the clicked node is part of the selection, every selected node gets
						// the same new state. For example, clicking the unchecked box of one of
						// three selected nodes checks all three.
						if (treeTableViewNode.Selected)
						{
							foreach (TreeTableViewNode otherTreeTableViewNode in _treeTableView.SelectedNodes)
							{
								ImportObjectNode otherNode = _treeTableView.GetModelNode(otherTreeTableViewNode) as ImportObjectNode;
								if (otherNode != null)
								{
									otherNode.Checked = check;
								}
							}
						}
						UpdateControlStates();
					}
					finally
					{
						_treeTableView.EndUpdate();
					}
				}
			}
		}

		private void _timer_Tick(object sender, EventArgs e)
		{
			//check for focus problems: If the user uses shortcuts to work in the pou editor
			//(like [ctrl]+[c] to copy some text) the selection changed events will not be
			//raised. So we must check this here in the timer-event.
			if (_activeNavigatorControl != SystemInstances.Engine.Frame.ActiveView)
			{
				// A non-navigator active view stores null here.
				_activeNavigatorControl = SystemInstances.Engine.Frame.ActiveView as INavigatorControl;
				UpdateSelectedPSNodes();
			}
		}

		private void OnShowContentsButtonClick(object sender, EventArgs e)
		{
			// The contents dialog gets every entry of the model, not only the checked ones. It is
			// disposed when closed.
			using (ShowContentsDialog dlg = new ShowContentsDialog())
			{
				dlg.Initialize(_model.ProjectHandle, _model.Entries);
				dlg.ShowDialog(this);
			}
		}

	}
}
