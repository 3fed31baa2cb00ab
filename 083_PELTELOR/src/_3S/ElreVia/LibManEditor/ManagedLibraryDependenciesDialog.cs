using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.LibManEditor
{
    [AssociatedOnlineHelpTopic("core.LibManObject.Installation.chm::/library_repository.htm")]
    public class ManagedLibraryDependenciesDialog : Form
    {
        private TreeTableView _libraryListView;
        private Label _libraryListLabel;
        private Button _closeButton;
        private Label _divider;
        private Button _detailsButton;
        private System.ComponentModel.Container components;

        public ManagedLibraryDependenciesDialog()
        {
            InitializeComponent();
        }
        public void Initialize(IManagedLibrary managedLibrary)
        {
            if (managedLibrary == null)
            {
                throw new ArgumentNullException("managedLibrary");
            }

            this.Text = String.Format("{0} - {1}", this.Text, managedLibrary.DisplayName);
            _libraryListView.Model = new ManagedLibraryDepModel(managedLibrary);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _libraryListView.ExpandAll();
        }

        private void GetSelection(out IManagedLibrary library, out IManagedLibraryRepository repos)
        {
            if (_libraryListView.SelectedNodes.Count == 1)
            {
                ManagedLibraryDepNode node = _libraryListView.GetModelNode(_libraryListView.SelectedNodes[0]) as ManagedLibraryDepNode;
#if DEBUG
                System.Diagnostics.Debug.Assert(node != null);
#endif
                if (!node.DisplayName.StartsWith("#"))
                    library = Common.ManagedLibraryMgr.FindLibrary(node.DisplayName, out repos);
                else
                {
                    library = null;
                    repos = null;
                }
            }
            else
            {
                library = null;
                repos = null;
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManagedLibraryDependenciesDialog));
            this._libraryListView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._libraryListLabel = new System.Windows.Forms.Label();
            this._closeButton = new System.Windows.Forms.Button();
            this._divider = new System.Windows.Forms.Label();
            this._detailsButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _libraryListView
            // 
            this._libraryListView.AccessibleDescription = null;
            this._libraryListView.AccessibleName = null;
            resources.ApplyResources(this._libraryListView, "_libraryListView");
            this._libraryListView.BackColor = System.Drawing.SystemColors.Window;
            this._libraryListView.BackgroundImage = null;
            this._libraryListView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._libraryListView.DoNotShrinkColumnsAutomatically = false;
            this._libraryListView.Font = null;
            this._libraryListView.GridLines = false;
            this._libraryListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._libraryListView.HideSelection = false;
            this._libraryListView.ImmediateEdit = false;
            this._libraryListView.Indent = 20;
            this._libraryListView.KeepColumnWidthsAdjusted = true;
            this._libraryListView.Model = null;
            this._libraryListView.MultiSelect = false;
            this._libraryListView.Name = "_libraryListView";
            this._libraryListView.OpenEditOnDblClk = false;
            this._libraryListView.Scrollable = true;
            this._libraryListView.ShowLines = true;
            this._libraryListView.ShowPlusMinus = true;
            this._libraryListView.ShowRootLines = true;
            this._libraryListView.SelectionChanged += new System.EventHandler(this.OnLibraryListViewSelectionChanged);
            // 
            // _libraryListLabel
            // 
            this._libraryListLabel.AccessibleDescription = null;
            this._libraryListLabel.AccessibleName = null;
            resources.ApplyResources(this._libraryListLabel, "_libraryListLabel");
            this._libraryListLabel.Font = null;
            this._libraryListLabel.Name = "_libraryListLabel";
            // 
            // _closeButton
            // 
            this._closeButton.AccessibleDescription = null;
            this._closeButton.AccessibleName = null;
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.BackgroundImage = null;
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._closeButton.Font = null;
            this._closeButton.Name = "_closeButton";
            // 
            // _divider
            // 
            this._divider.AccessibleDescription = null;
            this._divider.AccessibleName = null;
            resources.ApplyResources(this._divider, "_divider");
            this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider.Font = null;
            this._divider.Name = "_divider";
            // 
            // _detailsButton
            // 
            this._detailsButton.AccessibleDescription = null;
            this._detailsButton.AccessibleName = null;
            resources.ApplyResources(this._detailsButton, "_detailsButton");
            this._detailsButton.BackgroundImage = null;
            this._detailsButton.Font = null;
            this._detailsButton.Name = "_detailsButton";
            this._detailsButton.Click += new System.EventHandler(this.OnDetailsButtonClick);
            // 
            // ManagedLibraryDependenciesDialog
            // 
            this.AcceptButton = this._closeButton;
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.CancelButton = this._closeButton;
            this.Controls.Add(this._detailsButton);
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._divider);
            this.Controls.Add(this._libraryListView);
            this.Controls.Add(this._libraryListLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManagedLibraryDependenciesDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void OnDetailsButtonClick(object sender, EventArgs e)
        {
            IManagedLibrary library;
            IManagedLibraryRepository repos;

            GetSelection(out library, out repos);

            System.Diagnostics.Debug.Assert(library != null);
            System.Diagnostics.Debug.Assert(repos != null);

            using (ManagedLibraryDetailsDialog dlg = new ManagedLibraryDetailsDialog())
            {
                dlg.Initialize(library, repos, Guid.Empty);
                dlg.ShowDialog(this);
            }
        }

        private void OnLibraryListViewSelectionChanged(object sender, EventArgs e)
        {
            IManagedLibrary library;
            IManagedLibraryRepository repos;

            GetSelection(out library, out repos);

            _detailsButton.Enabled = library != null && repos != null;
        }
    }
}
