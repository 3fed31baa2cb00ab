/*
 * Shows managed libraries in a tree view backed by a LibraryBrowserModel, filtered by company,
 * grouped by category or not, and shown in simple or expert mode, and can lay a full-text search
 * list over itself. Initialize must run first: it creates the model and fills the company list,
 * and DoRefill returns early while the model is null. Selection results are built lazily from
 * whichever view is active and cached in three fields, which both selection handlers clear before
 * raising SelectionChanged. In insert mode a 250 ms timer turns a finished click into menu-like
 * expansion of the selected node. Settings are loaded and stored through OptionsHelper under a
 * persistency key unless that key is Guid.Empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
	public partial class LibraryBrowserControl : UserControl
	{
		#region Fields
		
		/// <summary>
		/// Set only by Initialize; when true, GetSelectedLibraries throws and the tree hides its
		/// lines and plus/minus buttons.
		/// </summary>
		private		bool								_bInsertMode;
		/// <summary>
		/// Guid.Empty means settings are neither loaded at start nor stored after a refill.
		/// </summary>
		private		Guid								_persistencyKey;
		
		/// <summary>
		/// Passed to every Refill; stays null until SetRepositoryFilter is called.
		/// </summary>
		private		IManagedLibraryRepository			_repositoryFilter;

		private		LibraryBrowserFilterCallback		_filterCallback;
		
		/// <summary>
		/// Selection caches: null means stale, so the next read rebuilds them from the tree or the
		/// search list.
		/// </summary>
		private		string[]							_selectedDisplayNames;
		private		IManagedLibrary[]					_selectedLibraries;
		private		IManagedLibraryRepository[]			_selectedRepositories;
		
		private		LibraryBrowserModel					_model;

		/// <summary>
		/// Set by the tree's selection handler in insert mode and cleared by _timer_Tick once it
		/// has expanded the selection.
		/// </summary>
		private		bool								_bMenulikeSelectionPending;

		/// <summary>
		/// Non-null only while a search string is active; it covers this control in the parent and
		/// becomes the source of SelectedDisplayNames.
		/// </summary>
		private		FulltextSearchControl				_fulltextSearchControl;

		#endregion

		#region Constructors
		
		public LibraryBrowserControl()
		{
			InitializeComponent();
		}

		#endregion

		#region Methods
		
		internal void Initialize(bool bInsertMode, bool bEnableSimpleMode, Guid persistencyKey, LibraryBrowserFilterCallback filterCallback)
		{
			this._bInsertMode = bInsertMode;
			this._persistencyKey = persistencyKey;
			this._filterCallback = filterCallback;

			// Setting Checked here fires CheckedChanged and so DoRefill, but that returns at once
			// because _model is still null.
			if (persistencyKey != Guid.Empty)
			{
				_groupByCategoryCheckBox.Checked = OptionsHelper.GetGroupByCategory(persistencyKey);
				_expertModeCheckBox.Checked = OptionsHelper.GetExpertMode(persistencyKey);
			}
			else
			{
				_groupByCategoryCheckBox.Checked = true;
				_expertModeCheckBox.Checked = false;
			}
			
			// MultiSelect is turned off only in insert mode with expert mode on. It is computed
			// from the loaded checkbox state, before the overrides near the end of this method.
			_libraryView.MultiSelect = !_bInsertMode || !_expertModeCheckBox.Checked;
			_libraryView.ShowLines = !_bInsertMode;
			_libraryView.ShowPlusMinus = !_bInsertMode;
			_libraryView.ShowRootLines = !_bInsertMode;

			// The second argument is true only when simplified handling is enabled and the control
			// is in insert mode.
			_model = new LibraryBrowserModel(_bInsertMode, Common.EnableSimplifiedLibraryHandling ? bInsertMode : false);
			_model.AttachToEvents();
			
			// A null company gets the unfiltered set, and the returned names feed the combo box.
			string[] companies = _model.Refill(_repositoryFilter, null, _groupByCategoryCheckBox.Checked, _expertModeCheckBox.Checked, _filterCallback);
			System.Diagnostics.Debug.Assert(companies != null);
			
			Array.Sort(companies);
			
			_companyComboBox.Items.Clear();
			_companyComboBox.Items.Add(Strings.AllCompanies);
			foreach (string company in companies)
				_companyComboBox.Items.Add(company);
			
			if (persistencyKey != Guid.Empty)
			{
				// Select previously used company from persistency
				string previousCompany = OptionsHelper.GetCompanyFilter(persistencyKey);
				// A saved company missing from the list gives -1, so index + 1 picks entry 0, the
				// "all companies" item; a company at sorted position 2 selects combo entry 3. The
				// change fires SelectedIndexChanged, which refills with that company now that the
				// model exists.
				int index = Array.IndexOf(companies, previousCompany);
				_companyComboBox.SelectedIndex = index + 1;
			}
			else
				_companyComboBox.SelectedIndex = 0;

			_libraryView.Model = _model;

			// Without simple mode, expert mode is forced on and hidden; if this changes the
			// checkbox, it triggers another refill.
			if (!bEnableSimpleMode)
			{
				_expertModeCheckBox.Checked = true;
				_expertModeCheckBox.Visible = false;
			}
			// Runs after the block above, so in insert mode with simplified handling, expert mode
			// ends up off and hidden whatever bEnableSimpleMode says.
			if (Common.EnableSimplifiedLibraryHandling)
			{
				if (bInsertMode)
				{
					_expertModeCheckBox.Checked = false;
					_expertModeCheckBox.Visible = false;
				}
			}
		}

		/// <summary>
		/// A null, empty or whitespace string removes the overlay, and any other string creates it
		/// once and forwards the text. Both paths use Parent.Controls, so the control must already
		/// have a parent.
		/// </summary>
		internal void SetFulltextSearchString(string findWhat, string[] libraryFilter)
		{
			if (string.IsNullOrWhiteSpace(findWhat))
			{
				if (_fulltextSearchControl != null)
				{
					// ListControl: Remove
					_fulltextSearchControl.SelectionChanged -= OnFulltextSearchControlSelectionChanged;
					_fulltextSearchControl.ListDoubleClick -= OnFulltextSearchControlListDoubleClick;
					Parent.Controls.Remove(_fulltextSearchControl);
					_fulltextSearchControl.Dispose();
					_fulltextSearchControl = null;

					// Clears the selection caches and raises SelectionChanged so listeners read
					// the tree selection again.
					_libraryView_SelectionChanged(this, EventArgs.Empty);
				}
			}
			else
			{
				if (_fulltextSearchControl == null)
				{
					// ListControl: Create
					_fulltextSearchControl = new FulltextSearchControl();
					// Takes this control's bounds in the parent's coordinates and anchors on all
					// sides, so the overlay exactly covers the tree and resizes with it.
					_fulltextSearchControl.Bounds = Bounds;
					_fulltextSearchControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
					_fulltextSearchControl.SelectionChanged += OnFulltextSearchControlSelectionChanged;
					_fulltextSearchControl.ListDoubleClick += OnFulltextSearchControlListDoubleClick;
					Parent.Controls.Add(_fulltextSearchControl);
					_fulltextSearchControl.BringToFront();

					_libraryView_SelectionChanged(this, EventArgs.Empty);
				}

				_fulltextSearchControl.SetFulltextSearchString(findWhat, libraryFilter);
			}
		}

		/// <summary>
		/// Does nothing unless a search overlay exists.
		/// </summary>
		internal void Cancel()
		{
			if (_fulltextSearchControl != null)
			{
				_fulltextSearchControl.Cancel();
			}
		}
		
		private void OnFulltextSearchControlListDoubleClick(object sender, EventArgs e)
		{
			OnListDoubleClick(EventArgs.Empty);
		}

		/// <summary>
		/// Unlike the tree handler, this never sets the menu-like pending flag.
		/// </summary>
		private void OnFulltextSearchControlSelectionChanged(object sender, EventArgs e)
		{
			_selectedDisplayNames = null;
			_selectedLibraries = null;
			_selectedRepositories = null;

			OnSelectionChanged(EventArgs.Empty);
		}

		/// <summary>
		/// With the overlay, the result has one name or none. Otherwise each selected version node
		/// under a title/company node, or each complete node, gives "Title, Version (Company)", so
		/// title Std, version 1.0 and company X give "Std, 1.0 (X)". Other nodes such as category
		/// nodes are skipped.
		/// </summary>
		public string[]	SelectedDisplayNames
		{
			get
			{
				if (_selectedDisplayNames == null)
				{
					if (_fulltextSearchControl != null)
					{
						string sel = _fulltextSearchControl.SelectedDisplayName;
						if (sel != null)
						{
							_selectedDisplayNames = new string[] { sel };
						}
						else
						{
							_selectedDisplayNames = new string[] { };
						}
					}
					else
					{
						LList<string>	displayNames = new LList<string>();
						
						foreach (TreeTableViewNode node in _libraryView.SelectedNodes)
						{
							LibraryVersionNode verNode;
							verNode = _libraryView.GetModelNode(node) as LibraryVersionNode;
							if (verNode != null)
							{
								LibraryTitleCompanyNode titleNode;
								titleNode = verNode.Parent as LibraryTitleCompanyNode;
								if (titleNode != null)
								{
									string title = titleNode.Title;
									string company = titleNode.Company;
									string version = verNode.Version;
									
									string displayName = string.Format("{0}, {1} ({2})", title, version, company);
									
									displayNames.Add(displayName);
									// Skips the second type test, which cannot match a node
									// already handled.
									continue;
								}
							}
							
							LibraryTitleVersionCompanyNode completeNode;
							completeNode = _libraryView.GetModelNode(node) as LibraryTitleVersionCompanyNode;
							if (completeNode != null)
							{
								string title = completeNode.Title;
								string company = completeNode.Company;
								string version = completeNode.Version;
								
								string displayName = string.Format("{0}, {1} ({2})", title, version, company);
								
								displayNames.Add(displayName);
								continue;
							}
						}
						
						_selectedDisplayNames = displayNames.ToArray();
					}
				}
				
				return _selectedDisplayNames;
			}
		}
		
		/// <summary>
		/// Reads only the tree selection, even while the search overlay is shown. Both arrays are
		/// filled in step, so index i of libraries pairs with index i of repositories.
		/// </summary>
		public void GetSelectedLibraries(out IManagedLibrary[] libraries, out IManagedLibraryRepository[] repositories)
		{
			if (_bInsertMode)
				throw new InvalidOperationException("This method only works if InsertMode is switched off");
			
			if ((_selectedLibraries == null) || (_selectedRepositories == null))
			{
				LList<IManagedLibrary> lilist = new LList<IManagedLibrary>();
				LList<IManagedLibraryRepository> stlist = new LList<IManagedLibraryRepository>();
				foreach (TreeTableViewNode node in _libraryView.SelectedNodes)
				{
					LibraryVersionNode verNode;
					verNode = _libraryView.GetModelNode(node) as LibraryVersionNode;
					if (verNode != null)
					{
						Debug.Assert(verNode.Library != null);
						Debug.Assert(verNode.Repository != null);
						
						lilist.Add(verNode.Library);
						stlist.Add(verNode.Repository);
					}
					else
					{
						LibraryTitleVersionCompanyNode versionNode;
						versionNode = _libraryView.GetModelNode(node) as LibraryTitleVersionCompanyNode;
						if (versionNode != null)
						{
							Debug.Assert(versionNode.Library != null);
							Debug.Assert(versionNode.Repository != null);
							
							lilist.Add(versionNode.Library);
							stlist.Add(versionNode.Repository);
						}
					}
				}
				_selectedLibraries = lilist.ToArray();
				_selectedRepositories = stlist.ToArray();
			}
			
			libraries = _selectedLibraries;
			repositories = _selectedRepositories;
		}
		
		/// <summary>
		/// Matches nodes by library DisplayName, so every node whose name is in the set is
		/// selected. Focus is left on the last match visited. A null libraries array throws in the
		/// foreach, and EndUpdate still runs.
		/// </summary>
		public void SetSelectedLibraries(IManagedLibrary[] libraries, IManagedLibraryRepository[] repositories, bool bFocus)
		{
			try
			{
				_libraryView.BeginUpdate();
				_libraryView.DeselectAll();

				LHashSet<string> titles = new LHashSet<string>();
				foreach (IManagedLibrary library in libraries)
					titles.Add(library.DisplayName);
				
				// Expert mode uses version nodes, while simple mode uses title-version-company
				// nodes, matching what Refill built.
				if (_expertModeCheckBox.Checked)
				{
					LDictionary<TreeTableViewNode, LibraryVersionNode> nodes = new LDictionary<TreeTableViewNode, LibraryVersionNode>();
					
					// Locate the nodes to select
					CollectLibraryVersionNodes(_libraryView.Nodes, nodes);
					foreach (KeyValuePair<TreeTableViewNode, LibraryVersionNode> pair in nodes)
					{
						if (pair.Value.Library != null)
						{
							if (titles.Contains(pair.Value.Library.DisplayName))
							{
								pair.Key.Selected = true;
								pair.Key.Focus(0);
								pair.Key.EnsureVisible(0);
							}
						}
					}
				}
				else
				{
					LDictionary<TreeTableViewNode, LibraryTitleVersionCompanyNode> nodes = new LDictionary<TreeTableViewNode, LibraryTitleVersionCompanyNode>();
					
					// Locate the nodes to select
					CollectLibraryTitleCompanyVersionNodes(_libraryView.Nodes, nodes);
					foreach (KeyValuePair<TreeTableViewNode, LibraryTitleVersionCompanyNode> pair in nodes)
					{
						if (pair.Value.Library != null)
						{
							if (titles.Contains(pair.Value.Library.DisplayName))
							{
								pair.Key.Selected = true;
								pair.Key.Focus(0);
								pair.Key.EnsureVisible(0);
							}
						}
					}
				}
			}
			finally
			{
				_libraryView.EndUpdate();
			}
			
			if (bFocus)
				_libraryView.Focus();
		}
		
		/// <summary>
		/// Covers the whole tree, collapsed branches included, and skips nodes that lack a library
		/// or a repository; the two arrays stay index-aligned.
		/// </summary>
		public void GetDisplayedLibraries(out IManagedLibrary[] libraries, out IManagedLibraryRepository[] repositories)
		{
			try
			{
				_libraryView.BeginUpdate();
				LList<IManagedLibrary> lilist = new LList<IManagedLibrary>();
				LList<IManagedLibraryRepository> stlist = new LList<IManagedLibraryRepository>();
				if (_expertModeCheckBox.Checked)
				{
					LDictionary<TreeTableViewNode, LibraryVersionNode> nodes = new LDictionary<TreeTableViewNode, LibraryVersionNode>();
					// Collect LibraryVersionNodes
					CollectLibraryVersionNodes(_libraryView.Nodes, nodes);
					foreach (LibraryVersionNode node in nodes.Values)
					{
						if (node.Library != null && node.Repository != null)
						{
							lilist.Add(node.Library);
							stlist.Add(node.Repository);
						}
					}
				}
				else
				{
					LDictionary<TreeTableViewNode, LibraryTitleVersionCompanyNode> nodes = new LDictionary<TreeTableViewNode, LibraryTitleVersionCompanyNode>();
					// Collect LibraryTitleVersionCompanyNode
					CollectLibraryTitleCompanyVersionNodes(_libraryView.Nodes, nodes);
					foreach (LibraryTitleVersionCompanyNode node in nodes.Values)
					{
						if (node.Library != null && node.Repository != null)
						{
							lilist.Add(node.Library);
							stlist.Add(node.Repository);
						}
					}
				}
				libraries = lilist.ToArray();
				repositories = stlist.ToArray();
			}
			finally
			{
				_libraryView.EndUpdate();
			}
		}
		
		/// <summary>
		/// Walks the tree depth-first and expands each node first so that its child collection can
		/// be walked. The finally block collapses only nodes that were collapsed before, so the
		/// visible state comes back even if an exception occurs. The indexer store overwrites
		/// instead of throwing on a repeated key.
		/// </summary>
		private void CollectLibraryVersionNodes(TreeTableViewNodeCollection coll, IDictionary<TreeTableViewNode, LibraryVersionNode> dictToFill)
		{
			Debug.Assert(coll != null);
			Debug.Assert(dictToFill != null);
			
			foreach (TreeTableViewNode node in coll)
			{
				bool expanded = node.Expanded;
				try
				{
					node.Expand();
					LibraryVersionNode verNode;
					verNode = _libraryView.GetModelNode(node) as LibraryVersionNode;
					if (verNode != null)
					{
						dictToFill[node] = verNode;
					}
					CollectLibraryVersionNodes(node.Nodes, dictToFill);
				}
				finally
				{
					if (!expanded)
						node.Collapse();
				}
			}
		}
		
		/// <summary>
		/// Same walk as CollectLibraryVersionNodes, but it collects title-version-company nodes.
		/// </summary>
		private void CollectLibraryTitleCompanyVersionNodes(TreeTableViewNodeCollection coll, IDictionary<TreeTableViewNode, LibraryTitleVersionCompanyNode> dictToFill)
		{
			Debug.Assert(coll != null);
			Debug.Assert(dictToFill != null);
			
			foreach (TreeTableViewNode node in coll)
			{
				bool expanded = node.Expanded;
				try
				{
					node.Expand();
					LibraryTitleVersionCompanyNode verNode;
					verNode = _libraryView.GetModelNode(node) as LibraryTitleVersionCompanyNode;
					if (verNode != null)
						dictToFill[node] = verNode;
					CollectLibraryTitleCompanyVersionNodes(node.Nodes, dictToFill);
				}
				finally
				{
					if (!expanded)
						node.Collapse();
				}
			}
		}
		
		/// <summary>
		/// Refills at once with the new filter; before Initialize only the field is stored.
		/// </summary>
		public void SetRepositoryFilter(IManagedLibraryRepository repositoryFilter)
		{
			_repositoryFilter = repositoryFilter;
			DoRefill();
		}
		
		/// <summary>
		/// _model is dereferenced directly, so this and ResumeUpdate need Initialize to have run.
		/// </summary>
		public void SuspendUpdate()
		{
			_model.SuspendUpdate();
		}
		
		public void ResumeUpdate()
		{
			_model.ResumeUpdate();
		}
		
		/// <summary>
		/// Detaches, then re-attaches the model's event subscriptions; before Initialize it does
		/// nothing.
		/// </summary>
		public void AddedOrRemovedLibraryRepository()
		{
			if (_model != null)
			{
				_model.DetachFromEvents();
				_model.AttachToEvents();
			}
		}
		
		#endregion
		
		#region Events
		
		public event EventHandler SelectionChanged;
		public event EventHandler ListDoubleClick;
		
		#endregion
		
		#region Overrides
		
		/// <summary>
		/// Detaches the model when the window handle is destroyed.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			if (_model != null)
				_model.DetachFromEvents();
		}
		
		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}
		
		protected virtual void OnListDoubleClick(EventArgs e)
		{
			if (ListDoubleClick != null)
				ListDoubleClick(this, e);
		}
		
		#endregion
		
		#region Private Methods
		
		/// <summary>
		/// Refills the model with the current combo and checkbox values, then stores them under the
		/// persistency key if one is set.
		/// </summary>
		private void DoRefill()
		{
			if (_model == null)
				return;
			
			try
			{
				Cursor = Cursors.WaitCursor;
				_libraryView.BeginUpdate();
				string company = _companyComboBox.SelectedItem != null ? _companyComboBox.SelectedItem.ToString() : null;
				// The "all companies" entry maps to null, which Refill takes as no company filter.
				if (company == Strings.AllCompanies)
					company = null;
				_model.Refill(_repositoryFilter, company, _groupByCategoryCheckBox.Checked, _expertModeCheckBox.Checked, _filterCallback);
				
				// Store the settings
				if (_persistencyKey != Guid.Empty)
				{
					// Settings are stored only after Refill returns; if it throws, the catch skips
					// this step.
					OptionsHelper.SetCompanyFilter(_persistencyKey, company);
					OptionsHelper.SetGroupByCategory(_persistencyKey, _groupByCategoryCheckBox.Checked);
					OptionsHelper.SetExpertMode(_persistencyKey, _expertModeCheckBox.Checked);
				}
			}
			catch
			{
				// Don't allow any exceptions to pass through because of possible Deadlocks
			}
			finally
			{
				_libraryView.EndUpdate();
				// The cursor is reset in finally, so a failed refill never leaves the wait cursor
				// showing.
				Cursor = Cursors.Default;
			}
		}
		
		private void _companyComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			DoRefill();
		}
		
		/// <summary>
		/// Any tree selection change clears all three caches before listeners are notified.
		/// </summary>
		private void _libraryView_SelectionChanged(object sender, EventArgs e)
		{
			if (_bInsertMode)
				_bMenulikeSelectionPending = true;

			_selectedDisplayNames = null;
			_selectedLibraries = null;
			_selectedRepositories = null;

			OnSelectionChanged(EventArgs.Empty);
		}
		
		private void _groupByCategoryCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			DoRefill();
		}
		
		#endregion
		
		/// <summary>
		/// Runs every 250 ms and acts only in insert mode after a selection change. It collapses
		/// the selected node and all its siblings, expands the selected node, then scrolls its last
		/// child and then the node itself into view, so that as much of its child list shows as
		/// fits.
		/// </summary>
		private void _timer_Tick(object sender, EventArgs e)
		{
			if (_bInsertMode && _bMenulikeSelectionPending)
			{
				// Waits while a mouse button is still held; the flag stays set, so a later tick
				// retries.
				if (Control.MouseButtons != MouseButtons.None)
					return;
				
				try
				{
					_libraryView.BeginUpdate();
					TreeTableViewNode selected = _libraryView.SelectedNodes.Count > 0 ? _libraryView.SelectedNodes[0] : null;
					if (selected != null)
					{
						TreeTableViewNodeCollection parentNodes = selected.Parent != null ? selected.Parent.Nodes : _libraryView.Nodes;
						foreach (TreeTableViewNode parent in parentNodes)
							parent.CollapseAll();
						selected.Expand();
						TreeTableViewNode lastChild = selected.Nodes.Count > 0 ? selected.Nodes[selected.Nodes.Count - 1] : null;
						if (lastChild != null)
							lastChild.EnsureVisible(0);
						selected.EnsureVisible(0);
					}
					// Cleared even when nothing is selected, so one selection change gives at most
					// one expansion.
					_bMenulikeSelectionPending = false;
				}
				finally
				{
					_libraryView.EndUpdate();
				}
			}
		}
				
		/// <summary>
		/// Tree double-clicks are raised as ListDoubleClick, just like double-clicks on the search
		/// list.
		/// </summary>
		private void _libraryView_DoubleClick(object sender, EventArgs e)
		{
			OnListDoubleClick(EventArgs.Empty);
		}
		
		/// <summary>
		/// Switching modes refills the tree with the other node types, which the selection and
		/// display methods then look for.
		/// </summary>
		private void _expertModeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			DoRefill();
		}
	}
}
