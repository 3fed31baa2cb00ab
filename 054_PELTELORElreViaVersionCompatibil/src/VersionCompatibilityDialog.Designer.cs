namespace PELTELOR.ElreVia.VersionCompatibilityManager
{
  partial class VersionCompatibilityDialog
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VersionCompatibilityDialog));
      this._okButton = new System.Windows.Forms.Button();
      this._cancelButton = new System.Windows.Forms.Button();
      this._panel = new System.Windows.Forms.Panel();
      this._cbCheckForUpdatesOnLoad = new System.Windows.Forms.CheckBox();
      this._btSetAllToNewestVersion = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // _okButton
      // 
      resources.ApplyResources(this._okButton, "_okButton");
      this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this._okButton.Name = "_okButton";
      this._okButton.UseVisualStyleBackColor = true;
      this._okButton.Click += new System.EventHandler(this._okButton_Click);
      // 
      // _cancelButton
      // 
      resources.ApplyResources(this._cancelButton, "_cancelButton");
      this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this._cancelButton.Name = "_cancelButton";
      this._cancelButton.UseVisualStyleBackColor = true;
      this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
      // 
      // _panel
      // 
      resources.ApplyResources(this._panel, "_panel");
      this._panel.Name = "_panel";
      // 
      // _cbCheckForUpdatesOnLoad
      // 
      resources.ApplyResources(this._cbCheckForUpdatesOnLoad, "_cbCheckForUpdatesOnLoad");
      this._cbCheckForUpdatesOnLoad.Name = "_cbCheckForUpdatesOnLoad";
      this._cbCheckForUpdatesOnLoad.UseVisualStyleBackColor = true;
      // 
      // _btSetAllToNewestVersion
      // 
      resources.ApplyResources(this._btSetAllToNewestVersion, "_btSetAllToNewestVersion");
      this._btSetAllToNewestVersion.Name = "_btSetAllToNewestVersion";
      this._btSetAllToNewestVersion.UseVisualStyleBackColor = true;
      this._btSetAllToNewestVersion.Click += new System.EventHandler(this._btSetAllToNewestVersion_Click);
      // 
      // VersionCompatibilityDialog
      // 
      this.AcceptButton = this._okButton;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this._cancelButton;
      this.Controls.Add(this._btSetAllToNewestVersion);
      this.Controls.Add(this._panel);
      this.Controls.Add(this._cbCheckForUpdatesOnLoad);
      this.Controls.Add(this._okButton);
      this.Controls.Add(this._cancelButton);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "VersionCompatibilityDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
    private System.Windows.Forms.Button _okButton;
    private System.Windows.Forms.Button _cancelButton;
    private System.Windows.Forms.Panel _panel;
    private System.Windows.Forms.CheckBox _cbCheckForUpdatesOnLoad;
    private System.Windows.Forms.Button _btSetAllToNewestVersion;
  }
}
