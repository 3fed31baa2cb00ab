namespace PELTELOR.ElreVia.VisualStyles
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using PELTELOR.ElreVia.Controls.Controls;

	/// <summary>
	/// UserControl to select ElreVia visualization styles. This control can be used by the visualization manager.
	/// It provides the ability to initialize the dialog with a given set of styles and write back the set
	/// that has been chosen by the user.
	/// </summary>
	public class StyleBrowserControl : UserControl
	{
		#region constant definitions
		/// <summary>
		/// String that will be displayed in the company combo box to indicate that no filter should be used.
		/// </summary>
		private static readonly string ALL_COMPANIES;

		/// <summary>
		/// If the resource lookup throws, ALL_COMPANIES stays null.
		/// </summary>
		static StyleBrowserControl()
		{
			try
			{
				ALL_COMPANIES = Resources.Strings.AllCompanies;
			}
			// just as a fail safe if the resources are not available
			catch { }
		}
		#endregion

		/// <summary>
		/// Constructs a StyleBrowserControl.
		/// </summary>
		public StyleBrowserControl()
		{
			InitializeComponent();
		}

		#region style selection
		/// <summary>
		/// Initialize the control.
		/// </summary>
		/// <param name="repository">The source of the visualization styles to be displayed in the control.</param>
		/// <param name="bSelectMode">True: the control is used in a dialog to select styles.</param>
		/// <param name="bEnableSimpleMode">True: enable simple mode (display based on product names)</param>
		/// <param name="persistencyKey">Key to get expert mode persistent setting</param>
		internal void Initialize(IVisualizationStylesRepository repository, bool bSelectMode, bool bEnableSimpleMode, Guid persistencyKey)
		{
			_bSelectMode = bSelectMode;
			_persistencyKey = persistencyKey;

			// Management mode always allows multi-select. Select mode allows it only while the
			// expert box is unchecked at this point, which is before any persisted value is
			// applied below.
			_ttvStyles.MultiSelect = (!_bSelectMode || !_expertModeCheckBox.Checked);
			_ttvStyles.ShowLines = (!_bSelectMode);
			_ttvStyles.ShowPlusMinus = (!_bSelectMode);
			_ttvStyles.ShowRootLines = (!_bSelectMode);

			// The last argument is true only when both select mode and simplified style handling
			// are on.
			_model = new StyleBrowserModel(repository, _bSelectMode, _bSelectMode && Common.EnableSimplifiedStylesHandling);
			_model.AttachToEvents();

			// no company filter here
			string[] companies = _model.Refill(_repositoryFilter, null, _expertModeCheckBox.Checked, _localizedNamesCheckbox.Checked);
			// Sorting must happen before the combo box is filled, because the restore below relies
			// on combo box index being exactly array index + 1.
			Array.Sort(companies);
			_companyComboBox.Items.Add(ALL_COMPANIES);
			foreach (string strCompany in companies)
			{
				_companyComboBox.Items.Add(strCompany);
			}

			try
			{
				// While set, the checkbox and combo box handlers skip DoRefill, so restoring three
				// settings causes one refill at the end instead of one per change.
				_bDuringLoad = true;

				// set settings last used for the instance
				if (persistencyKey != Guid.Empty)
				{
					_expertModeCheckBox.Checked = OptionsHelper.GetExpertMode(persistencyKey);
					_localizedNamesCheckbox.Checked = OptionsHelper.GetDisplayLocalizedNames(persistencyKey);

					string companyFilter = OptionsHelper.GetCompanyFilter(persistencyKey);
					int indexOfCompanyFilter = Array.IndexOf<string>(companies, companyFilter);
					// IndexOf returns -1 when the stored filter is null or no longer in the list,
					// so the index becomes 0 and ALL_COMPANIES is selected. For example, "B" in
					// the sorted {"A","B"} gives 1 + 1 = 2, its combo box position.
					_companyComboBox.SelectedIndex = indexOfCompanyFilter + 1;	// keep in mind that first entry is ALL_COMPANIES
				}

				else
				{
					_expertModeCheckBox.Checked = false;
					_localizedNamesCheckbox.Checked = true;
					_companyComboBox.SelectedIndex = 0;
				}
			}
			finally
			{
				_bDuringLoad = false;
			}

			// This one refill also writes the restored settings back under the persistency key.
			DoRefill();

			this._ttvStyles.Model = _model;

			// These changes happen after loading is over, so if a value actually changes,
			// CheckedChanged refills the list and persists the forced expert mode value.
			if (!bEnableSimpleMode)
			{
				_expertModeCheckBox.Checked = true;		// no simple mode -> expert mode always on
				_expertModeCheckBox.Visible = false;	// no simple mode -> expert mode checkbox always invisible
			}
			if (_bSelectMode && Common.EnableSimplifiedStylesHandling)
			{
				_expertModeCheckBox.Checked = false;	// turned on or off within IDE
				_expertModeCheckBox.Visible = false;	// User may not modify
			}
		}

		/// <summary>
		/// Get the style that has been selected.
		/// </summary>
		/// <param name="styles">The selected styles.</param>
		/// <param name="repositories">The selected style repository.</param>
		public void GetSelectedStyles(out IVisualizationStyleIdentification[] styles, out IRepositorySource[] repositories)
		{
			if (_bSelectMode)
			{
				throw new InvalidOperationException("This method only works if SelectMode is switched off");
			}

			// The result is cached until a selection change or a refill clears both arrays. Both
			// arrays are parallel: the repository at index i belongs to the style at index i.
			if (_selectedStyles == null || _selectedRepositories == null)
			{
				var styleList = new List<IVisualizationStyleIdentification>();
				var repoList = new List<IRepositorySource>();

				foreach (TreeTableViewNode node in _ttvStyles.SelectedNodes)
				{
					StyleVersionNode styleVersionNode = _ttvStyles.GetModelNode(node) as StyleVersionNode;
					if (styleVersionNode != null)
					{
						styleList.Add(styleVersionNode.Style);
						repoList.Add(styleVersionNode.Repository);
					}
					else
					{
						// Nodes of any other model type contribute nothing to the result.
						StyleNameVersionCompanyNode styleNameNode = _ttvStyles.GetModelNode(node) as StyleNameVersionCompanyNode;
						if (styleNameNode != null)
						{
							styleList.Add(styleNameNode.Style);
							repoList.Add(styleNameNode.Repository);
						}
					}
				}

				_selectedStyles = styleList.ToArray();
				_selectedRepositories = repoList.ToArray();
			}

			styles = _selectedStyles;
			repositories = _selectedRepositories;
		}

		/// <summary>
		/// Select the given styles list. This is normally used to put the selected styles from an
		/// existing management dialog to a dialog which is created new for browser usage.
		/// </summary>
		/// <param name="styles">Styles which are selected.</param>
		/// <param name="repositories">Repositories which are selected.</param>
		/// <param name="bFocus">True: the style list gets the focus afterwards.</param>
		public void SetSelectedStyles(IEnumerable<IVisualizationStyleIdentification> styles, IEnumerable<IRepositorySource> repositories, bool bFocus)
		{
			try
			{
				_ttvStyles.BeginUpdate();
				_ttvStyles.DeselectAll();

				// Only the keys are used, so the dictionary acts as a set and duplicate display
				// names collapse into one. Matching is by display name only.
				var dictStyleNames = new Dictionary<string, object>();
				foreach (var style in styles)
				{
					dictStyleNames[style.DisplayName] = null;
				}

				// Expert mode shows StyleVersionNode entries and simple mode shows
				// StyleNameVersionCompanyNode entries, so only the type that is visible gets
				// matched.
				if (_expertModeCheckBox.Checked)
				{
					var dictStyleVersions = new Dictionary<TreeTableViewNode, StyleVersionNode>();
					CollectStyleVersionNodes(_ttvStyles.Nodes, dictStyleVersions);
					foreach (var kvp in dictStyleVersions)
					{
						if (kvp.Value.Style != null && dictStyleNames.ContainsKey(kvp.Value.Style.DisplayName))
						{
							kvp.Key.Selected = true;
							// Every match takes the focus in turn, so the last match in
							// enumeration order ends up focused.
							kvp.Key.Focus();
							kvp.Key.EnsureVisible();
						}
					}
				}
				else
				{
					var dictStyleNameVersionTypes = new Dictionary<TreeTableViewNode, StyleNameVersionCompanyNode>();
					CollectStyleNameCompanyVersionNodes(_ttvStyles.Nodes, dictStyleNameVersionTypes);
					foreach (var kvp in dictStyleNameVersionTypes)
					{
						if (kvp.Value.Style != null && dictStyleNames.ContainsKey(kvp.Value.Style.DisplayName))
						{
							kvp.Key.Selected = true;
							kvp.Key.Focus();
							kvp.Key.EnsureVisible();
						}
					}
				}
			}
			finally
			{
				_ttvStyles.EndUpdate();
			}

			if (bFocus)
			{
				_ttvStyles.Focus();
			}
		}

		/// <summary>
		/// Gets all style which are displayed.
		/// </summary>
		/// <param name="styles">Array with all displayed style names.</param>
		/// <param name="repositories">Array with all displayed repositories which correspond to the style names.</param>
		public void GetDisplayedStyles(out IVisualizationStyleIdentification[] styles, out IRepositorySource[] repositories)
		{
			try
			{
				// Collecting expands and collapses nodes, so updates are suspended to avoid
				// visible flicker.
				_ttvStyles.BeginUpdate();
				List<IVisualizationStyleIdentification> styleList = new List<IVisualizationStyleIdentification>();
				List<IRepositorySource> repoList = new List<IRepositorySource>();

				if (_expertModeCheckBox.Checked)
				{
					var dictStyleVersions = new Dictionary<TreeTableViewNode, StyleVersionNode>();
					CollectStyleVersionNodes(_ttvStyles.Nodes, dictStyleVersions);
					foreach (StyleVersionNode node in dictStyleVersions.Values)
					{
						// Nodes without a style or a repository are left out, which keeps both
						// arrays the same length.
						if (node.Style != null && node.Repository != null)
						{
							styleList.Add(node.Style);
							repoList.Add(node.Repository);
						}
					}
				}
				else
				{
					var dictStyleNameVersionTypes = new Dictionary<TreeTableViewNode, StyleNameVersionCompanyNode>();
					CollectStyleNameCompanyVersionNodes(_ttvStyles.Nodes, dictStyleNameVersionTypes);
					foreach (StyleNameVersionCompanyNode node in dictStyleNameVersionTypes.Values)
					{
						if (node.Style != null && node.Repository != null)
						{
							styleList.Add(node.Style);
							repoList.Add(node.Repository);
						}
					}
				}

				styles = styleList.ToArray();
				repositories = repoList.ToArray();
			}
			finally
			{
				_ttvStyles.EndUpdate();
			}
		}

		private void CollectStyleVersionNodes(TreeTableViewNodeCollection coll, Dictionary<TreeTableViewNode, StyleVersionNode> dictToFill)
		{
			foreach (TreeTableViewNode node in coll)
			{
				bool bExpanded = node.Expanded;

				try
				{
					// The node is expanded before its children are read. Afterwards it is
					// collapsed again only if it was collapsed before, so the user's expansion
					// state is kept even when an exception occurs.
					node.Expand();
					StyleVersionNode versionNode = _ttvStyles.GetModelNode(node) as StyleVersionNode;
					if (versionNode != null)
					{
						// The dictionary is keyed by view node, so visiting a node twice cannot
						// add it twice.
						dictToFill[node] = versionNode;
					}

					CollectStyleVersionNodes(node.Nodes, dictToFill);
				}
				finally
				{
					if (!bExpanded)
					{
						node.Collapse();
					}
				}
			}
		}

		private void CollectStyleNameCompanyVersionNodes(TreeTableViewNodeCollection coll, Dictionary<TreeTableViewNode, StyleNameVersionCompanyNode> dictToFill)
		{
			foreach (TreeTableViewNode node in coll)
			{
				bool bExpanded = node.Expanded;

				try
				{
					node.Expand();
					StyleNameVersionCompanyNode companyNode = _ttvStyles.GetModelNode(node) as StyleNameVersionCompanyNode;
					if (companyNode != null)
					{
						dictToFill[node] = companyNode;
					}

					CollectStyleNameCompanyVersionNodes(node.Nodes, dictToFill);
				}
				finally
				{
					if (!bExpanded)
					{
						node.Collapse();
					}
				}
			}
		}

		/// <summary>
		/// Find the visualization styles corresponding a given repository and present them in a TreeView.
		/// </summary>
		/// <param name="repositoryFilter">If not null only the visualization styles out of this repository are shown.</param>
		public void SetRepositoryFilter(IRepositorySource repositoryFilter)
		{
			_repositoryFilter = repositoryFilter;
			DoRefill();
		}
		#endregion

		/// <summary>
		/// Suspend model update.
		/// </summary>
		public void SuspendUpdate()
		{
			// Initialize must have run first, because _model is null until then.
			_model.SuspendUpdate();
		}

		/// <summary>
		/// Resume model update.
		/// </summary>
		public void ResumeUpdate()
		{
			_model.ResumeUpdate();
		}

		#region event handling
		/// <summary>
		/// This event will be fired if the selection within the control will be changed.
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// This event will be fired if the double click on the styles list.
		/// </summary>
		public event EventHandler ListDoubleClick;
		#endregion

		/// <summary>
		/// Called if this control has been detached from its parent. Detach from global events.
		/// </summary>
		/// <param name="e">Further event arguments.</param>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);

			// _model is null if Initialize was never called.
			if (_model != null)
			{
				_model.DetachFromEvents();
			}
		}

		/// <summary>
		/// Fire the SelectionChanged event.
		/// </summary>
		/// <param name="args">Further event arguments.</param>
		protected virtual void OnSelectionChanged(EventArgs args)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, args);
		}

		/// <summary>
		/// Fire the ListDoubleClick event.
		/// </summary>
		/// <param name="args">Further event arguments.</param>
		protected virtual void OnListDoubleClick(EventArgs args)
		{
			if ( ListDoubleClick != null )
				ListDoubleClick( this, args );
		}

		#region member definitions
		/// <summary>
		/// True: used to select a style.
		/// False: management of styles.
		/// </summary>
		private bool _bSelectMode = false;
		/// <summary>
		/// persistency key for this instance (Guid.Empty == no persistency)
		/// </summary>
		private Guid _persistencyKey = Guid.Empty;
		/// <summary>
		/// The style repository to filter the displayed styles.
		/// </summary>
		private IRepositorySource _repositoryFilter = null;
		/// <summary>
		/// The selected styles or null.
		/// </summary>
		private IVisualizationStyleIdentification[] _selectedStyles = null;
		/// <summary>
		/// The repositories corresponding to the selected styles or null.
		/// </summary>
		private IRepositorySource[] _selectedRepositories = null;
		/// <summary>
		/// Model to represent visualization style repository items.
		/// </summary>
		private StyleBrowserModel _model;
		/// <summary>
		/// True: A menulike selection expand has to be done
		/// </summary>
		private bool _bMenulikeSelectionPending = false;
		/// <summary>
		/// Workaround for time intensive data update (load) call in its constructor
		/// </summary>
		private bool _bDuringLoad = false;
		#endregion

		#region control event handling
		/// <summary>
		/// Event handler for the company combo box. Selecting a filter refills
		/// the style list.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Further event arguments.</param>
		private void _companyComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_bDuringLoad == false)
			{
				DoRefill();
			}
		}

		/// <summary>
		/// Event handler for a changed selection in the style list.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Further event arguments.</param>
		private void _ttvStyles_SelectionChanged(object sender, EventArgs e)
		{
			if (_bSelectMode)
			{
				// In select mode an all-expand selected after selecting to simulate a menu like behavior
				_bMenulikeSelectionPending = true;
			}

			_selectedStyles = null;
			_selectedRepositories = null;

			OnSelectionChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Timer to virtualize menulike expansion situation
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _timer_Tick(object sender, EventArgs e)
		{
			if (_bSelectMode && _bMenulikeSelectionPending)
			{
				// The pending flag stays set, so the next tick, 250 ms later, retries once the
				// mouse buttons are released.
				if (Control.MouseButtons != MouseButtons.None)	// SelectionChanged occured while button down!
					return;

				try
				{
					_ttvStyles.BeginUpdate();
					TreeTableViewNode node = (_ttvStyles.SelectedNodes.Count > 0) ? _ttvStyles.SelectedNodes[0] : null;
					if (node != null)
					{
						// All siblings of the selection are collapsed, or all root nodes when it
						// has no parent, so only one branch is open at a time, like a menu.
						TreeTableViewNodeCollection nodes = (node.Parent != null) ? node.Parent.Nodes : _ttvStyles.Nodes;
						foreach (TreeTableViewNode nd in nodes)
						{
							nd.CollapseAll();
						}
						node.Expand();

						TreeTableViewNode lastNode = (node.Nodes.Count > 0) ? node.Nodes[node.Nodes.Count - 1] : null;
						if (lastNode != null)
						{
							// The last child is scrolled into view first and the node itself
							// second. This shows as many children as fit while keeping the
							// selected node visible.
							lastNode.EnsureVisible();
						}
						node.EnsureVisible();
					}
					// The flag is cleared even when nothing is selected, so the tick does no
					// further work until the next selection change.
					_bMenulikeSelectionPending = false;
				}
				finally
				{
					_ttvStyles.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Event handler for the expert mode check box. Selecting or deselecting this option refills
		/// the style list.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Further event arguments.</param>
		private void _expertModeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (_bDuringLoad == false)
			{
				DoRefill();
			}
		}

		/// <summary>
		/// Fire the ListDoubleClick event.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Further event arguments.</param>
		private void _ttvStyles_DoubleClick(object sender, EventArgs e)
		{
			OnListDoubleClick(EventArgs.Empty);
		}

		/// <summary>
		/// Event handler for the localized names check box. Selecting or deselecting this option refills
		/// the style list.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Further event arguments.</param>
		private void _localizedNamesCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			if (_bDuringLoad == false)
			{
				DoRefill();
			}
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; Otherwise false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Fill the contents of the TreeTableView according to the current settings (style repository and filter).
		/// </summary>
		private void DoRefill()
		{
			// In the designer there is no model to fill.
			if (this.DesignMode)
			{
				// if in designer, do not fill the list with
				// data
				return;
			}

			// The cached selection is cleared before the early return as well, because the
			// displayed nodes are about to change.
			_selectedRepositories = null;
			_selectedStyles = null;

			// SelectedItem is null until Initialize has filled the combo box and chosen an index.
			if (_companyComboBox.SelectedItem == null)
			{
				// combo box not yet initialized
				return;
			}

			try
			{
				Cursor = Cursors.WaitCursor;

				string companyFilter = _companyComboBox.SelectedItem.ToString();
				// Only the ALL_COMPANIES entry is mapped to null, and null means no company
				// filter, both for the model and for the stored setting.
				if (companyFilter == ALL_COMPANIES)
					companyFilter = null;

				_model.Refill(_repositoryFilter, companyFilter, _expertModeCheckBox.Checked, _localizedNamesCheckbox.Checked);

				// store settings locally for the instance
				if (_persistencyKey != Guid.Empty)
				{
					OptionsHelper.SetCompanyFilter(_persistencyKey, companyFilter);
					OptionsHelper.SetExpertMode(_persistencyKey, _expertModeCheckBox.Checked);
					OptionsHelper.SetDisplayLocalizedNames(_persistencyKey, _localizedNamesCheckbox.Checked);
				}

			}
			finally
			{
				// The cursor is reset to Default, not to whatever it was before the refill.
				Cursor = Cursors.Default;
			}
		}

		#region designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;
		private ComboBox _companyComboBox;
		private TreeTableView _ttvStyles;
		private Timer _timer;
		private CheckBox _expertModeCheckBox;
		private Label label1;
		private CheckBox _localizedNamesCheckbox;

		/// <summary>
		/// Required method for designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(StyleBrowserControl));
			this.label1 = new Label();
			this._companyComboBox = new ComboBox();
			this._ttvStyles = new TreeTableView();
			this._timer = new Timer(this.components);
			this._expertModeCheckBox = new CheckBox();
			this._localizedNamesCheckbox = new CheckBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _companyComboBox
			// 
			resources.ApplyResources(this._companyComboBox, "_companyComboBox");
			this._companyComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this._companyComboBox.FormattingEnabled = true;
			this._companyComboBox.Name = "_companyComboBox";
			this._companyComboBox.SelectedIndexChanged += new EventHandler(this._companyComboBox_SelectedIndexChanged);
			// 
			// _ttvStyles
			// 
			resources.ApplyResources(this._ttvStyles, "_ttvStyles");
			this._ttvStyles.BackColor = SystemColors.Window;
			this._ttvStyles.BorderStyle = BorderStyle.Fixed3D;
			this._ttvStyles.DoNotShrinkColumnsAutomatically = true;
			this._ttvStyles.GridLines = false;
			this._ttvStyles.HeaderStyle = ColumnHeaderStyle.None;
			this._ttvStyles.HideSelection = false;
			this._ttvStyles.ImmediateEdit = false;
			this._ttvStyles.Indent = 20;
			this._ttvStyles.KeepColumnWidthsAdjusted = true;
			this._ttvStyles.Model = null;
			this._ttvStyles.MultiSelect = true;
			this._ttvStyles.Name = "_ttvStyles";
			this._ttvStyles.OpenEditOnDblClk = false;
			this._ttvStyles.ReadOnly = false;
			this._ttvStyles.Scrollable = true;
			this._ttvStyles.ShowLines = true;
			this._ttvStyles.ShowPlusMinus = true;
			this._ttvStyles.ShowRootLines = true;
			this._ttvStyles.SelectionChanged += new EventHandler(this._ttvStyles_SelectionChanged);
			this._ttvStyles.DoubleClick += new EventHandler(this._ttvStyles_DoubleClick);
			// 
			// _timer
			// 
			this._timer.Enabled = true;
			this._timer.Interval = 250;
			this._timer.Tick += new EventHandler(this._timer_Tick);
			// 
			// _expertModeCheckBox
			// 
			resources.ApplyResources(this._expertModeCheckBox, "_expertModeCheckBox");
			this._expertModeCheckBox.Name = "_expertModeCheckBox";
			this._expertModeCheckBox.UseVisualStyleBackColor = true;
			this._expertModeCheckBox.CheckedChanged += new EventHandler(this._expertModeCheckBox_CheckedChanged);
			// 
			// _localizedNamesCheckbox
			// 
			resources.ApplyResources(this._localizedNamesCheckbox, "_localizedNamesCheckbox");
			this._localizedNamesCheckbox.Name = "_localizedNamesCheckbox";
			this._localizedNamesCheckbox.UseVisualStyleBackColor = true;
			this._localizedNamesCheckbox.CheckedChanged += new EventHandler(this._localizedNamesCheckbox_CheckedChanged);
			// 
			// StyleBrowserControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this._localizedNamesCheckbox);
			this.Controls.Add(this._expertModeCheckBox);
			this.Controls.Add(this._ttvStyles);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._companyComboBox);
			this.Name = "StyleBrowserControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
