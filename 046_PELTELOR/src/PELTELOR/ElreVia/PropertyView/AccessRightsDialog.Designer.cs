namespace PELTELOR.ElreVia.PropertyView
{
    partial class AccessRightsDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PELTELOR.ElreVia.PropertyView.AccessRightsDialog));
            this._ttvElementRights = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._BoxStufenModell = new System.Windows.Forms.CheckBox();
            this.button_cancel = new System.Windows.Forms.Button();
            this.button_ok = new System.Windows.Forms.Button();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._errorProviderHierarchy = new System.Windows.Forms.ErrorProvider(this.components);
            this._toolTipHierarchy = new System.Windows.Forms.ToolTip(this.components);
            this._labelCheckbox = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._errorProviderHierarchy)).BeginInit();
            this.SuspendLayout();
            // 
            // _ttvElementRights
            // 
            this._ttvElementRights.BackColor = System.Drawing.SystemColors.Window;
            this._ttvElementRights.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._ttvElementRights.DoNotShrinkColumnsAutomatically = true;
            this._ttvElementRights.ForceFocusOnClick = false;
            this._ttvElementRights.GridLines = false;
            this._ttvElementRights.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._ttvElementRights.HideSelection = true;
            this._ttvElementRights.ImmediateEdit = true;
            this._ttvElementRights.Indent = 20;
            this._ttvElementRights.KeepColumnWidthsAdjusted = true;
            resources.ApplyResources(this._ttvElementRights, "_ttvElementRights");
            this._ttvElementRights.Model = null;
            this._ttvElementRights.MultiSelect = false;
            this._ttvElementRights.Name = "_ttvElementRights";
            this._ttvElementRights.OpenEditOnDblClk = false;
            this._ttvElementRights.ReadOnly = false;
            this._ttvElementRights.Scrollable = true;
            this._ttvElementRights.ShowLines = true;
            this._ttvElementRights.ShowPlusMinus = true;
            this._ttvElementRights.ShowRootLines = true;
            this._ttvElementRights.AfterEdit += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this._ttvElementRights_AfterEdit);
            // 
            // _BoxStufenModell
            // 
            this._BoxStufenModell.AutoCheck = false;
            resources.ApplyResources(this._BoxStufenModell, "_BoxStufenModell");
            this._BoxStufenModell.CausesValidation = false;
            this._BoxStufenModell.Name = "_BoxStufenModell";
            this._BoxStufenModell.TabStop = false;
            this._BoxStufenModell.UseVisualStyleBackColor = true;
            // 
            // button_cancel
            // 
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.button_cancel, "button_cancel");
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            // 
            // button_ok
            // 
            this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._errorProvider.SetIconAlignment(this.button_ok, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("button_ok.IconAlignment"))));
            this._errorProvider.SetIconPadding(this.button_ok, ((int)(resources.GetObject("button_ok.IconPadding"))));
            resources.ApplyResources(this.button_ok, "button_ok");
            this.button_ok.Name = "button_ok";
            this.button_ok.UseVisualStyleBackColor = true;
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // _errorProviderHierarchy
            // 
            this._errorProviderHierarchy.ContainerControl = this;
            // 
            // _labelCheckbox
            // 
            resources.ApplyResources(this._labelCheckbox, "_labelCheckbox");
            this._labelCheckbox.ForeColor = System.Drawing.SystemColors.ControlText;
            this._labelCheckbox.Name = "_labelCheckbox";
            // 
            // AccessRightsDialog
            // 
            this.AcceptButton = this.button_ok;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_cancel;
            this.Controls.Add(this._labelCheckbox);
            this.Controls.Add(this._BoxStufenModell);
            this.Controls.Add(this.button_ok);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this._ttvElementRights);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AccessRightsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._errorProviderHierarchy)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

		private System.Windows.Forms.CheckBox _BoxStufenModell;
		private Controls.Controls.TreeTableView _ttvElementRights;
		private System.Windows.Forms.Button button_cancel;
		private System.Windows.Forms.Button button_ok;
		private AccessRightsModel _accesModel;
		private System.Windows.Forms.ErrorProvider _errorProvider;
		private System.Collections.ArrayList _groupsAndRights;
		private System.Windows.Forms.ErrorProvider _errorProviderHierarchy;
		private System.Windows.Forms.Label _labelCheckbox;
		private System.Windows.Forms.ToolTip _toolTipHierarchy;
    }
}
