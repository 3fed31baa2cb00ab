using PELTELOR.ElreVia.Core.OnlineHelp;
namespace PELTELOR.ElreVia.ProjectArchive
{
    [AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/Project_Archive_Save_Send_Archive.htm")]
    partial class SaveProjectArchiveDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveProjectArchiveDialog));
            this._commentButton = new System.Windows.Forms.Button();
            this._additionalFilesButton = new System.Windows.Forms.Button();
            this._contentView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._saveButton = new System.Windows.Forms.Button();
            this._sendButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            System.Windows.Forms.GroupBox groupBox1 = new System.Windows.Forms.GroupBox();
            groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Controls.Add(this._commentButton);
            groupBox1.Controls.Add(this._additionalFilesButton);
            groupBox1.Controls.Add(this._contentView);
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // _commentButton
            // 
            resources.ApplyResources(this._commentButton, "_commentButton");
            this._commentButton.Name = "_commentButton";
            this._commentButton.UseVisualStyleBackColor = true;
            this._commentButton.Click += new System.EventHandler(this._commentButton_Click);
            // 
            // _additionalFilesButton
            // 
            resources.ApplyResources(this._additionalFilesButton, "_additionalFilesButton");
            this._additionalFilesButton.Name = "_additionalFilesButton";
            this._additionalFilesButton.UseVisualStyleBackColor = true;
            this._additionalFilesButton.Click += new System.EventHandler(this._additionalFilesButton_Click);
            // 
            // _contentView
            // 
            resources.ApplyResources(this._contentView, "_contentView");
            this._contentView.BackColor = System.Drawing.SystemColors.Window;
            this._contentView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._contentView.DoNotShrinkColumnsAutomatically = false;
            this._contentView.ForceFocusOnClick = false;
            this._contentView.GridLines = false;
            this._contentView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this._contentView.HideSelection = false;
            this._contentView.ImmediateEdit = false;
            this._contentView.Indent = 20;
            this._contentView.KeepColumnWidthsAdjusted = true;
            this._contentView.Model = null;
            this._contentView.MultiSelect = true;
            this._contentView.Name = "_contentView";
            this._contentView.OpenEditOnDblClk = false;
            this._contentView.ReadOnly = false;
            this._contentView.Scrollable = true;
            this._contentView.ShowLines = true;
            this._contentView.ShowPlusMinus = true;
            this._contentView.ShowRootLines = true;
            this._contentView.MouseDown += new System.Windows.Forms.MouseEventHandler(this._contentView_MouseDown);
            // 
            // _saveButton
            // 
            resources.ApplyResources(this._saveButton, "_saveButton");
            this._saveButton.Name = "_saveButton";
            this._saveButton.UseVisualStyleBackColor = true;
            this._saveButton.Click += new System.EventHandler(this._saveButton_Click);
            // 
            // _sendButton
            // 
            resources.ApplyResources(this._sendButton, "_sendButton");
            this._sendButton.Name = "_sendButton";
            this._sendButton.UseVisualStyleBackColor = true;
            this._sendButton.Click += new System.EventHandler(this._sendButton_Click);
            // 
            // _cancelButton
            // 
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _saveFileDialog
            // 
            this._saveFileDialog.DefaultExt = "projectarchive";
            resources.ApplyResources(this._saveFileDialog, "_saveFileDialog");
            // 
            // SaveProjectArchiveDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(groupBox1);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._sendButton);
            this.Controls.Add(this._saveButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SaveProjectArchiveDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private PELTELOR.ElreVia.Controls.Controls.TreeTableView _contentView;
        private System.Windows.Forms.Button _saveButton;
        private System.Windows.Forms.Button _sendButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _additionalFilesButton;
        private System.Windows.Forms.Button _commentButton;
        private System.Windows.Forms.SaveFileDialog _saveFileDialog;
    }
}
