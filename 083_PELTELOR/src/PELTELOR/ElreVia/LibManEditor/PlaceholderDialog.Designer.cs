namespace PELTELOR.ElreVia.LibManEditor
{
    partial class PlaceholderDialog
    {
        private System.ComponentModel.IContainer components;
        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _view;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Label _resolutionLabel;
        private System.Windows.Forms.ComboBox _resolutionComboBox;
        private System.Windows.Forms.Label _defaultResolutionLabel;
        private System.Windows.Forms.TextBox _defaultResolutionTextBox;
        private System.Windows.Forms.TextBox _resolutionInfoTextBox;
        private System.Windows.Forms.Label _divider2;
        private System.Windows.Forms.Label _resolutionInfoLabel;
        private System.Windows.Forms.PictureBox _warningPictureBox;
        private System.Windows.Forms.Label _warningLabel;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Timer delayedResolutionComboBoxTextTimer;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlaceholderDialog));
            this._resolutionInfoLabel = new System.Windows.Forms.Label();
            this._view = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._resolutionLabel = new System.Windows.Forms.Label();
            this._resolutionComboBox = new System.Windows.Forms.ComboBox();
            this._defaultResolutionLabel = new System.Windows.Forms.Label();
            this._defaultResolutionTextBox = new System.Windows.Forms.TextBox();
            this._resolutionInfoTextBox = new System.Windows.Forms.TextBox();
            this._divider2 = new System.Windows.Forms.Label();
            this._warningPictureBox = new System.Windows.Forms.PictureBox();
            this._warningLabel = new System.Windows.Forms.Label();
            delayedResolutionComboBoxTextTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._warningPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // delayedResolutionComboBoxTextTimer
            // 
            delayedResolutionComboBoxTextTimer.Enabled = true;
            delayedResolutionComboBoxTextTimer.Interval = 200;
            delayedResolutionComboBoxTextTimer.Tick += new System.EventHandler(this._delayedResolutionComboBoxTextTimer_Tick);
            // 
            // _resolutionInfoLabel
            // 
            resources.ApplyResources(this._resolutionInfoLabel, "_resolutionInfoLabel");
            this._resolutionInfoLabel.Name = "_resolutionInfoLabel";
            // 
            // _view
            // 
            resources.ApplyResources(this._view, "_view");
            this._view.BackColor = System.Drawing.SystemColors.Window;
            this._view.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._view.DoNotShrinkColumnsAutomatically = false;
            this._view.ForceFocusOnClick = false;
            this._view.GridLines = false;
            this._view.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._view.HideSelection = false;
            this._view.ImmediateEdit = false;
            this._view.Indent = 20;
            this._view.KeepColumnWidthsAdjusted = true;
            this._view.Model = null;
            this._view.MultiSelect = false;
            this._view.Name = "_view";
            this._view.OpenEditOnDblClk = false;
            this._view.ReadOnly = false;
            this._view.Scrollable = true;
            this._view.ShowLines = true;
            this._view.ShowPlusMinus = true;
            this._view.ShowRootLines = true;
            this._view.SelectionChanged += new System.EventHandler(this._view_SelectionChanged);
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
            this._okButton.Name = "_okButton";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this._okButton_Click);
            // 
            // _resolutionLabel
            // 
            resources.ApplyResources(this._resolutionLabel, "_resolutionLabel");
            this._resolutionLabel.Name = "_resolutionLabel";
            // 
            // _resolutionComboBox
            // 
            resources.ApplyResources(this._resolutionComboBox, "_resolutionComboBox");
            this._resolutionComboBox.FormattingEnabled = true;
            this._resolutionComboBox.Name = "_resolutionComboBox";
            this._resolutionComboBox.SelectionChangeCommitted += new System.EventHandler(this._resolutionComboBox_SelectionChangeCommitted);
            this._resolutionComboBox.TextChanged += new System.EventHandler(this._resolutionComboBox_TextChanged);
            // 
            // _defaultResolutionLabel
            // 
            resources.ApplyResources(this._defaultResolutionLabel, "_defaultResolutionLabel");
            this._defaultResolutionLabel.Name = "_defaultResolutionLabel";
            // 
            // _defaultResolutionTextBox
            // 
            resources.ApplyResources(this._defaultResolutionTextBox, "_defaultResolutionTextBox");
            this._defaultResolutionTextBox.Name = "_defaultResolutionTextBox";
            this._defaultResolutionTextBox.ReadOnly = true;
            // 
            // _resolutionInfoTextBox
            // 
            resources.ApplyResources(this._resolutionInfoTextBox, "_resolutionInfoTextBox");
            this._resolutionInfoTextBox.Name = "_resolutionInfoTextBox";
            this._resolutionInfoTextBox.ReadOnly = true;
            // 
            // _divider2
            // 
            resources.ApplyResources(this._divider2, "_divider2");
            this._divider2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider2.Name = "_divider2";
            // 
            // _warningPictureBox
            // 
            resources.ApplyResources(this._warningPictureBox, "_warningPictureBox");
            this._warningPictureBox.Name = "_warningPictureBox";
            this._warningPictureBox.TabStop = false;
            // 
            // _warningLabel
            // 
            resources.ApplyResources(this._warningLabel, "_warningLabel");
            this._warningLabel.Name = "_warningLabel";
            // 
            // PlaceholderDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._warningLabel);
            this.Controls.Add(this._warningPictureBox);
            this.Controls.Add(this._divider2);
            this.Controls.Add(this._resolutionInfoTextBox);
            this.Controls.Add(this._defaultResolutionTextBox);
            this.Controls.Add(this._defaultResolutionLabel);
            this.Controls.Add(this._resolutionComboBox);
            this.Controls.Add(this._resolutionLabel);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._view);
            this.Controls.Add(this._resolutionInfoLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PlaceholderDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this._warningPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
