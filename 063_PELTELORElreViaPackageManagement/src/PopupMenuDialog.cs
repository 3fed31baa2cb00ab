/*
 * Dialog for editing a default text together with optional per-language texts. Callers set it up
 * with InitializeAdd or InitializeEdit before showing it and read GetResult afterwards. The
 * add-language button opens a three-level menu: first the cultures that plug-ins or online help
 * provide, then neutral cultures under "More", and then specific cultures under a nested "More".
 * The culture lists are computed once and cached in static fields shared by every dialog. Menu
 * items are built once per dialog, and each submenu is filled the first time it opens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Collections;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PackageManagement {
	public class PopupMenuDialog : Form {
		private IContainer components;
		private TextBox _defaultTextBox;
		private TreeTableView _treeTableView;
		private Button _okButton;
		private Button _cancelButton;

		/// <summary>
		/// Holds the localized rows shown in the grid; GetResult reads the texts back from here.
		/// </summary>
		private LocalizedTextsTreeTableModel _localizedTextsModel;

		/// <summary>
		/// Static caches filled on the first add-language click, then reused by every later dialog
		/// instance.
		/// </summary>
		private static IEnumerable<CultureInfo> s_firstLevelLanguages;
		private static IEnumerable<CultureInfo> s_secondLevelLanguages;
		private static IEnumerable<CultureInfo> s_thirdLevelLanguages;
		private Button _removeLanguageButton;
		private Button _addLanguageButton;
		private ContextMenuStrip _contextMenuStrip;

		/// <summary>
		/// Mirrors the default text box and is updated on each text change.
		/// </summary>
		private string _defaultText;

		public PopupMenuDialog() {
			InitializeComponent();
			_localizedTextsModel = new LocalizedTextsTreeTableModel();
			_treeTableView.Model = _localizedTextsModel;
		}

		#region public methods

		internal void InitializeAdd() {
			Text = Properties.Resources.AddPopupMenu;
		}

		internal void InitializeEdit(string defaultText, IDictionary<CultureInfo, string> localizedTexts) {
			Text = Properties.Resources.EditPopupMenuCaption;
			// Set directly as well, so the field holds the value even if assigning the same text
			// to the box raises no change event.
			_defaultText = defaultText;
			_defaultTextBox.Text = defaultText;
			_localizedTextsModel.Initialize(localizedTexts);
		}

		/// <summary>
		/// Builds a new dictionary from the grid rows. Rows with empty text are left out, so a
		/// language that was added but never typed into does not appear. Because AddCulture never
		/// duplicates a culture, each key is written once.
		/// </summary>
		internal void GetResult(out string defaultText, out IDictionary<CultureInfo, string> localizedTexts) {
			defaultText = _defaultText;
			localizedTexts = new LDictionary<CultureInfo, string>();
			for (int i = 0; i < _localizedTextsModel.Sentinel.ChildCount; i++) {
				LocalizedTextTreeTableNode node = _localizedTextsModel.Sentinel.GetChild(i) as LocalizedTextTreeTableNode;
				if (node != null && !string.IsNullOrEmpty(node.Text))
					localizedTexts[node.CultureInfo] = node.Text;
			}			
		}

		#endregion

		#region private methods

		private void OnAddLanguageButtonClick(object sender, EventArgs e) {
			// The culture lists are built only when a cache is still empty; the wait cursor is
			// restored in finally even if building fails.
			if (s_firstLevelLanguages == null || s_secondLevelLanguages == null || s_thirdLevelLanguages == null) {
				try {
					Cursor = Cursors.WaitCursor;
					// Hash sets drop cultures reported more than once, for example by several
					// plug-ins.
					LHashSet<CultureInfo> firstLevelCultures = new LHashSet<CultureInfo>();
					LHashSet<CultureInfo> secondLevelCultures = new LHashSet<CultureInfo>();
					LHashSet<CultureInfo> thirdLevelCultures = new LHashSet<CultureInfo>();
					// For each cached plug-in, the version that best fits the active profile's
					// constraint is chosen. Plug-ins with no constraint, no versions or no match
					// add no cultures.
					foreach (Guid plugInGuid in Core.Components.ComponentManager.Singleton.PlugInCache.GetPlugInsFast()) {
						Core.Components.VersionConstraint versionConstraint = Core.Components.ComponentManager.Singleton.ActiveProfile.GetVersionConstraint(plugInGuid);
						IEnumerable<Version> availableVersions = Core.Components.ComponentManager.Singleton.PlugInCache.GetPlugInVersionsFast(plugInGuid);
						if (versionConstraint != null && availableVersions != null) {
							Version bestMatchingVersion = versionConstraint.FindVersionFast(availableVersions);
							if (bestMatchingVersion != null) {
								Core.Components.PlugInName plugInName = new Core.Components.PlugInName(plugInGuid, bestMatchingVersion);
								Core.Components.PlugInInformation info = Core.Components.ComponentManager.Singleton.PlugInCache.GetPlugInInformation(plugInName);
								foreach (CultureInfo cultureInfo in info.CulturesFast) {
									if (!CultureInfo.InvariantCulture.Equals(cultureInfo))
										firstLevelCultures.Add(cultureInfo);
								}
							}
						}
					}
					Core.OnlineHelp.IOnlineHelpService2 onlineHelpService2 = Common.CreateOnlineHelpService() as Core.OnlineHelp.IOnlineHelpService2;
					if (onlineHelpService2 != null) {
						foreach (CultureInfo cultureInfo in onlineHelpService2.GetAvailableCultures()) {
							if (!CultureInfo.InvariantCulture.Equals(cultureInfo))
								firstLevelCultures.Add(cultureInfo);
						}
					}
					// Every remaining culture goes one level down. A culture whose parent is null
					// or invariant, such as neutral "fr", becomes second level; one with a real
					// parent, such as "fr-CA", becomes third level.
					foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.AllCultures)) {
						if (!CultureInfo.InvariantCulture.Equals(ci) && !firstLevelCultures.Contains(ci)) {
							if (ci.Parent == null || CultureInfo.InvariantCulture.Equals(ci.Parent))
								secondLevelCultures.Add(ci);
							else
								thirdLevelCultures.Add(ci);
						}
					}

					s_firstLevelLanguages = GetSortedCultureInfos(firstLevelCultures);
					s_secondLevelLanguages = GetSortedCultureInfos(secondLevelCultures);
					s_thirdLevelLanguages = GetSortedCultureInfos(thirdLevelCultures);
				} finally {
					Cursor = Cursors.Default;
				}
			}
			// The top-level menu is filled only on the first click for this dialog; later clicks
			// reuse the same items.
			if (_contextMenuStrip.Items.Count == 0) {
				try {
					Cursor = Cursors.WaitCursor;
					foreach (CultureInfo cultureInfo in GetSortedCultureInfos(s_firstLevelLanguages)) {
						ToolStripMenuItem menuItem = new ToolStripMenuItem(cultureInfo.DisplayName);
						menuItem.Tag = cultureInfo;
						menuItem.Click += OnAddCulture;
						_contextMenuStrip.Items.Add(menuItem);
					}
					ToolStripMenuItem moreMenuItem = new ToolStripMenuItem(Properties.Resources.More);
					moreMenuItem.DropDownOpening += OnSecondLevelDropDownOpening;
					_contextMenuStrip.Items.Add(new ToolStripSeparator());
					_contextMenuStrip.Items.Add(moreMenuItem);
				} finally {
					Cursor = Cursors.Default;
				}
			}
			// Opens the menu just to the right of the button's top edge.
			_contextMenuStrip.Show(_addLanguageButton, new Point(_addLanguageButton.Width + 1, 0));
		}

		private void OnRemoveLanguageButtonClick(object sender, EventArgs e) {
			LList<LocalizedTextTreeTableNode> nodesToRemove = new LList<LocalizedTextTreeTableNode>();
			// Every selected row is collected first, and then all of them are removed in a single
			// call.
			foreach (TreeTableViewNode node in _treeTableView.SelectedNodes) {
				LocalizedTextTreeTableNode modelNode = _treeTableView.GetModelNode(node) as LocalizedTextTreeTableNode;
				if (modelNode != null)
					nodesToRemove.Add(modelNode);
			}
			_localizedTextsModel.RemoveNodes(nodesToRemove);
		}

		/// <summary>
		/// Fills the "More" submenu on its first opening; the HasDropDownItems check keeps later
		/// openings from adding duplicates.
		/// </summary>
		private void OnSecondLevelDropDownOpening(object sender, EventArgs e) {
			ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
			if (menuItem != null && menuItem.HasDropDownItems == false) {
				foreach (CultureInfo cultureInfo in GetSortedCultureInfos(s_secondLevelLanguages)) {
					ToolStripMenuItem subMenuItem = new ToolStripMenuItem(cultureInfo.DisplayName);
					subMenuItem.Tag = cultureInfo;
					subMenuItem.Click += OnAddCulture;
					menuItem.DropDownItems.Add(subMenuItem);
				}

				ToolStripMenuItem moreMenuItem = new ToolStripMenuItem(Properties.Resources.More);
				moreMenuItem.DropDownOpening += OnThirdLevelDropDownOpening;
				menuItem.DropDownItems.Add(new ToolStripSeparator());
				menuItem.DropDownItems.Add(moreMenuItem);
			}
		}

		private void OnThirdLevelDropDownOpening(object sender, EventArgs e) {
			ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
			if (menuItem != null && menuItem.HasDropDownItems == false) {
				foreach (CultureInfo cultureInfo in GetSortedCultureInfos(s_thirdLevelLanguages)) {
					ToolStripMenuItem subMenuItem = new ToolStripMenuItem(cultureInfo.DisplayName);
					subMenuItem.Tag = cultureInfo;
					subMenuItem.Click += OnAddCulture;
					menuItem.DropDownItems.Add(subMenuItem);
				}
			}
		}

		/// <summary>
		/// The culture comes from the item's Tag. The returned row, whether new or existing, is
		/// selected alone and its text cell (column 1) is opened for editing so the user can type
		/// at once.
		/// </summary>
		private void OnAddCulture(object sender, EventArgs e) {
			ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
			CultureInfo cultureInfo = menuItem != null ? menuItem.Tag as CultureInfo : null;
			if (cultureInfo != null) {
				ITreeTableNode node = _localizedTextsModel.AddCulture(cultureInfo);
				TreeTableViewNode viewNode = _treeTableView.GetViewNode(node);
				if (viewNode != null) {
					_treeTableView.DeselectAll();
					viewNode.Selected = true;
					viewNode.Focus(1);
					viewNode.BeginEdit(1);
				}
			}
		}

		/// <summary>
		/// Returns a sorted copy and leaves the input untouched. string.Compare without options
		/// compares by the current culture and is case-sensitive.
		/// </summary>
		private static IEnumerable<CultureInfo> GetSortedCultureInfos(IEnumerable<CultureInfo> unsortedCollection) {
			LList<CultureInfo> sortedList = new LList<CultureInfo>(unsortedCollection);
			sortedList.Sort(delegate(CultureInfo ci1, CultureInfo ci2) {
				return string.Compare(ci1.DisplayName, ci2.DisplayName);
			});
			return sortedList;
		}

		private void OnDefaultTextChanged(object sender, EventArgs e) {
			_defaultText = _defaultTextBox.Text;
			UpdateControlStates();
		}

		/// <summary>
		/// OK is enabled only while the default text is non-empty, and Remove only while at least
		/// one row is selected.
		/// </summary>
		private void UpdateControlStates() {
			_okButton.Enabled = !string.IsNullOrEmpty(_defaultTextBox.Text);
			_removeLanguageButton.Enabled = _treeTableView.SelectedNodes.Count > 0;
		}

		#endregion

		#region override members

		/// <summary>
		/// Sets the initial button states once the form has loaded.
		/// </summary>
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			UpdateControlStates();
		}

		#endregion

		#region events

		private void OnTreeTableViewSelectionChanged(object sender, EventArgs e) {
			UpdateControlStates();
		}

		#endregion

		#region rest

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.GroupBox _languageGroupBox;
			System.Windows.Forms.Label _defaultTextLabel;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PopupMenuDialog));
			this._removeLanguageButton = new System.Windows.Forms.Button();
			this._addLanguageButton = new System.Windows.Forms.Button();
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._defaultTextBox = new System.Windows.Forms.TextBox();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			_defaultTextLabel = new System.Windows.Forms.Label();
			_languageGroupBox = new System.Windows.Forms.GroupBox();
			_languageGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(_defaultTextLabel, "label1");
			_defaultTextLabel.Name = "label1";
			// 
			// groupBox1
			// 
			resources.ApplyResources(_languageGroupBox, "groupBox1");
			_languageGroupBox.Controls.Add(this._removeLanguageButton);
			_languageGroupBox.Controls.Add(this._addLanguageButton);
			_languageGroupBox.Controls.Add(this._treeTableView);
			_languageGroupBox.Name = "groupBox1";
			_languageGroupBox.TabStop = false;
			// 
			// _removeLanguageButton
			// 
			resources.ApplyResources(this._removeLanguageButton, "_removeLanguageButton");
			this._removeLanguageButton.Name = "_removeLanguageButton";
			this._removeLanguageButton.UseVisualStyleBackColor = true;
			this._removeLanguageButton.Click += new System.EventHandler(this.OnRemoveLanguageButtonClick);
			// 
			// _addLanguageButton
			// 
			resources.ApplyResources(this._addLanguageButton, "_addLanguageButton");
			this._addLanguageButton.Name = "_addLanguageButton";
			this._addLanguageButton.UseVisualStyleBackColor = true;
			this._addLanguageButton.Click += new System.EventHandler(this.OnAddLanguageButtonClick);
			// 
			// _treeTableView
			// 
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.ForceFocusOnClick = false;
			this._treeTableView.GridLines = false;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = false;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = true;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = true;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = true;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = false;
			this._treeTableView.ShowPlusMinus = false;
			this._treeTableView.ShowRootLines = false;
			this._treeTableView.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
			// 
			// _defaultTextBox
			// 
			resources.ApplyResources(this._defaultTextBox, "_defaultTextBox");
			this._defaultTextBox.Name = "_defaultTextBox";
			this._defaultTextBox.TextChanged += new System.EventHandler(this.OnDefaultTextChanged);
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Name = "_okButton";
			this._okButton.UseVisualStyleBackColor = true;
			// 
			// _cancelButton
			// 
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.UseVisualStyleBackColor = true;
			// 
			// _contextMenuStrip
			// 
			this._contextMenuStrip.Name = "_contextMenuStrip";
			resources.ApplyResources(this._contextMenuStrip, "_contextMenuStrip");
			// 
			// PopupMenuDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(_languageGroupBox);
			this.Controls.Add(_defaultTextLabel);
			this.Controls.Add(this._defaultTextBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PopupMenuDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			_languageGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		#endregion
	}
}
