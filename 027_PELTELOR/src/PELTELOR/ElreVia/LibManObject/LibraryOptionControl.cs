/*
 * Options page that lists library mappings in a two-column table; its model loads the current
 * mappings from the library manager. The source column gets two thirds of the view width and the
 * target column one third, computed once after the designer layout is applied. Pressing Delete
 * removes every selected row through the model, which also drops those mappings from the library
 * manager.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;


namespace PELTELOR.ElreVia.LibManObject
{
	[AssociatedOnlineHelpTopic("core.Frame.Preferences.Options.chm::/Options_Libraries.htm")]
    public class LibraryOptionControl : UserControl
    {
        private IContainer components;
        private TreeTableView _mappingListView;
        private Label label1;

        public LibraryOptionControl()
        {
            InitializeComponent();

            // Set after InitializeComponent, which leaves Model null; the widths below use the
            // view width that the applied resources gave it.
            this._mappingListView.Model = new MappingModel();
            // A 300-pixel-wide view gives columns of 200 and 100 pixels; integer division can
            // leave a pixel or two unused.
            this._mappingListView.Columns[0].Width = 2 * this._mappingListView.Width / 3;
            this._mappingListView.Columns[1].Width = this._mappingListView.Width / 3;
        }

        private void _mappingListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // Converts the view selection into model nodes first, then removes them all in a
                // single call, so the model re-sorts only once.
                MappingNode[] nodes = new MappingNode[this._mappingListView.SelectedNodes.Count];
                for (int i = 0; i < nodes.Length; i++)
                {
                    nodes[i] = (MappingNode)this._mappingListView.GetModelNode(this._mappingListView.SelectedNodes[i]);
                }
                ((MappingModel)(this._mappingListView.Model)).RemoveMappings(nodes);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Visual Studio generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryOptionControl));
            this.label1 = new System.Windows.Forms.Label();
            this._mappingListView = new TreeTableView();
            this._selectLibraryDialog = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // _mappingListView
            // 
            this._mappingListView.AccessibleDescription = null;
            this._mappingListView.AccessibleName = null;
            resources.ApplyResources(this._mappingListView, "_mappingListView");
            this._mappingListView.BackColor = System.Drawing.SystemColors.Window;
            this._mappingListView.BackgroundImage = null;
            this._mappingListView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._mappingListView.DoNotShrinkColumnsAutomatically = false;
            this._mappingListView.Font = null;
            this._mappingListView.GridLines = true;
            this._mappingListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._mappingListView.HideSelection = false;
            this._mappingListView.ImmediateEdit = false;
            this._mappingListView.Indent = 20;
            this._mappingListView.KeepColumnWidthsAdjusted = false;
            this._mappingListView.Model = null;
            this._mappingListView.MultiSelect = true;
            this._mappingListView.Name = "_mappingListView";
            this._mappingListView.OpenEditOnDblClk = true;
            this._mappingListView.ReadOnly = false;
            this._mappingListView.Scrollable = true;
            this._mappingListView.ShowLines = false;
            this._mappingListView.ShowPlusMinus = false;
            this._mappingListView.ShowRootLines = false;
            this._mappingListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this._mappingListView_KeyDown);
            // 
            // _selectLibraryDialog
            // 
            resources.ApplyResources(this._selectLibraryDialog, "_selectLibraryDialog");
            // 
            // LibraryOptionControl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this._mappingListView);
            this.Controls.Add(this.label1);
            this.Name = "LibraryOptionControl";
            this.ResumeLayout(false);
        }

        private OpenFileDialog _selectLibraryDialog;

        #endregion
    }
}
