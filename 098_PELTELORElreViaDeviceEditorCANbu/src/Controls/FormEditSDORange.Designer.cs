namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    partial class FormEditSDORange
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEditSDORange));
            this._lblOverview = new System.Windows.Forms.Label();
            this._treeOverview = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._btAddArea = new System.Windows.Forms.Button();
            this._btDelete = new System.Windows.Forms.Button();
            this._btOk = new System.Windows.Forms.Button();
            this._btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _lblOverview
            // 
            resources.ApplyResources(this._lblOverview, "_lblOverview");
            this._lblOverview.Name = "_lblOverview";
            // 
            // _treeOverview
            // 
            resources.ApplyResources(this._treeOverview, "_treeOverview");
            this._treeOverview.BackColor = System.Drawing.SystemColors.Window;
            this._treeOverview.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeOverview.DoNotShrinkColumnsAutomatically = false;
            this._treeOverview.ForceFocusOnClick = false;
            this._treeOverview.GridLines = false;
            this._treeOverview.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
            this._treeOverview.HideSelection = true;
            this._treeOverview.ImmediateEdit = false;
            this._treeOverview.Indent = 20;
            this._treeOverview.KeepColumnWidthsAdjusted = false;
            this._treeOverview.Model = null;
            this._treeOverview.MultiSelect = true;
            this._treeOverview.Name = "_treeOverview";
            this._treeOverview.NoSearchStrings = false;
            this._treeOverview.OpenEditOnDblClk = false;
            this._treeOverview.ReadOnly = false;
            this._treeOverview.Scrollable = true;
            this._treeOverview.ShowLines = true;
            this._treeOverview.ShowPlusMinus = true;
            this._treeOverview.ShowRootLines = true;
            this._treeOverview.ToggleOnDblClk = false;
            this._treeOverview.SelectionChanged += new System.EventHandler(this._treeOverview_SelectionChanged);
            // 
            // _btAddArea
            // 
            resources.ApplyResources(this._btAddArea, "_btAddArea");
            this._btAddArea.Name = "_btAddArea";
            this._btAddArea.UseVisualStyleBackColor = true;
            this._btAddArea.Click += new System.EventHandler(this._btAddArea_Click);
            // 
            // _btDelete
            // 
            resources.ApplyResources(this._btDelete, "_btDelete");
            this._btDelete.Name = "_btDelete";
            this._btDelete.UseVisualStyleBackColor = true;
            this._btDelete.Click += new System.EventHandler(this._btDelete_Click);
            // 
            // _btOk
            // 
            resources.ApplyResources(this._btOk, "_btOk");
            this._btOk.Name = "_btOk";
            this._btOk.UseVisualStyleBackColor = true;
            this._btOk.Click += new System.EventHandler(this._btOk_Click);
            // 
            // _btCancel
            // 
            resources.ApplyResources(this._btCancel, "_btCancel");
            this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btCancel.Name = "_btCancel";
            this._btCancel.UseVisualStyleBackColor = true;
            // 
            // FormEditSDORange
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btCancel;
            this.Controls.Add(this._btCancel);
            this.Controls.Add(this._btOk);
            this.Controls.Add(this._btDelete);
            this.Controls.Add(this._btAddArea);
            this.Controls.Add(this._treeOverview);
            this.Controls.Add(this._lblOverview);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEditSDORange";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.FormEditSDORange_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label _lblOverview;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _treeOverview;
        private System.Windows.Forms.Button _btAddArea;
        private System.Windows.Forms.Button _btDelete;
        private System.Windows.Forms.Button _btOk;
        private System.Windows.Forms.Button _btCancel;
    }
}
