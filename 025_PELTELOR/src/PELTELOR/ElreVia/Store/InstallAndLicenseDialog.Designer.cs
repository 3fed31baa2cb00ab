using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Store
{
    partial class InstallAndLicenseDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _installButton;
        private System.Windows.Forms.CheckedListBox _productListBox;
        private System.Windows.Forms.Label _installLabel1;
        private System.Windows.Forms.ComboBox _dongleCombobox;
        private System.Windows.Forms.Label _dongleLabel;
        private System.Windows.Forms.Button _refreshButton;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallAndLicenseDialog));
            this._cancelButton = new System.Windows.Forms.Button();
            this._installButton = new System.Windows.Forms.Button();
            this._productListBox = new System.Windows.Forms.CheckedListBox();
            this._installLabel1 = new System.Windows.Forms.Label();
            this._dongleCombobox = new System.Windows.Forms.ComboBox();
            this._dongleLabel = new System.Windows.Forms.Label();
            this._refreshButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _installButton
            // 
            resources.ApplyResources(this._installButton, "_installButton");
            this._installButton.Name = "_installButton";
            this._installButton.UseVisualStyleBackColor = true;
            this._installButton.Click += new System.EventHandler(this._installButton_Click);
            // 
            // _productListBox
            // 
            this._productListBox.FormattingEnabled = true;
            resources.ApplyResources(this._productListBox, "_productListBox");
            this._productListBox.Name = "_productListBox";
            // 
            // _installLabel1
            // 
            resources.ApplyResources(this._installLabel1, "_installLabel1");
            this._installLabel1.Name = "_installLabel1";
            // 
            // _dongleCombobox
            // 
            this._dongleCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._dongleCombobox.FormattingEnabled = true;
            resources.ApplyResources(this._dongleCombobox, "_dongleCombobox");
            this._dongleCombobox.Name = "_dongleCombobox";
            // 
            // _dongleLabel
            // 
            resources.ApplyResources(this._dongleLabel, "_dongleLabel");
            this._dongleLabel.Name = "_dongleLabel";
            // 
            // _refreshButton
            // 
            resources.ApplyResources(this._refreshButton, "_refreshButton");
            this._refreshButton.Name = "_refreshButton";
            this._refreshButton.UseVisualStyleBackColor = true;
            this._refreshButton.Click += new System.EventHandler(this._refreshButton_Click);
            // 
            // InstallAndLicenseDialog
            // 
            this.AcceptButton = this._installButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._refreshButton);
            this.Controls.Add(this._dongleLabel);
            this.Controls.Add(this._dongleCombobox);
            this.Controls.Add(this._installLabel1);
            this.Controls.Add(this._productListBox);
            this.Controls.Add(this._installButton);
            this.Controls.Add(this._cancelButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallAndLicenseDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
