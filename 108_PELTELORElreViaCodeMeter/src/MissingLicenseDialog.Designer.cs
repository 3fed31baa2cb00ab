namespace PELTELOR.ElreVia.CodeMeter
{
    public partial class MissingLicenseDialog : System.Windows.Forms.Form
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MissingLicenseDialog));
            this._requiredLicenseView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._retryButton = new System.Windows.Forms.Button();
            this._continueButton = new System.Windows.Forms.Button();
            this._exitButton = new System.Windows.Forms.Button();
            System.Windows.Forms.PictureBox pictureBox1 = new System.Windows.Forms.PictureBox();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(pictureBox1, "pictureBox1");
            pictureBox1.Name = "pictureBox1";
            pictureBox1.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // _requiredLicenseView
            // 
            resources.ApplyResources(this._requiredLicenseView, "_requiredLicenseView");
            this._requiredLicenseView.BackColor = System.Drawing.SystemColors.Window;
            this._requiredLicenseView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._requiredLicenseView.DoNotShrinkColumnsAutomatically = false;
            this._requiredLicenseView.ForceFocusOnClick = false;
            this._requiredLicenseView.GridLines = false;
            this._requiredLicenseView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._requiredLicenseView.HideSelection = false;
            this._requiredLicenseView.ImmediateEdit = false;
            this._requiredLicenseView.Indent = 20;
            this._requiredLicenseView.KeepColumnWidthsAdjusted = true;
            this._requiredLicenseView.Model = null;
            this._requiredLicenseView.MultiSelect = true;
            this._requiredLicenseView.Name = "_requiredLicenseView";
            this._requiredLicenseView.OpenEditOnDblClk = false;
            this._requiredLicenseView.ReadOnly = false;
            this._requiredLicenseView.Scrollable = true;
            this._requiredLicenseView.ShowLines = false;
            this._requiredLicenseView.ShowPlusMinus = false;
            this._requiredLicenseView.ShowRootLines = false;
            // 
            // _retryButton
            // 
            resources.ApplyResources(this._retryButton, "_retryButton");
            this._retryButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._retryButton.Name = "_retryButton";
            this._retryButton.UseVisualStyleBackColor = true;
            this._retryButton.Click += new System.EventHandler(this._retryButton_Click);
            // 
            // _continueButton
            // 
            resources.ApplyResources(this._continueButton, "_continueButton");
            this._continueButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._continueButton.Name = "_continueButton";
            this._continueButton.UseVisualStyleBackColor = true;
            this._continueButton.Click += new System.EventHandler(this._continueButton_Click);
            // 
            // _exitButton
            // 
            resources.ApplyResources(this._exitButton, "_exitButton");
            this._exitButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._exitButton.Name = "_exitButton";
            this._exitButton.UseVisualStyleBackColor = true;
            this._exitButton.Click += new System.EventHandler(this._exitButton_Click);
            // 
            // MissingLicenseDialog
            // 
            this.AcceptButton = this._retryButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._exitButton;
            this.Controls.Add(this._exitButton);
            this.Controls.Add(this._continueButton);
            this.Controls.Add(this._retryButton);
            this.Controls.Add(this._requiredLicenseView);
            this.Controls.Add(label1);
            this.Controls.Add(pictureBox1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MissingLicenseDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        #endregion

        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _requiredLicenseView;
        private System.Windows.Forms.Button _retryButton;
        private System.Windows.Forms.Button _continueButton;
        private System.Windows.Forms.Button _exitButton;
    }
}
