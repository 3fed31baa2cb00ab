namespace PELTELOR.ElreVia.LibManEditor
{
  partial class ParameterView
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

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParameterView));
      this._signatureView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
      this._captionLabel = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // _signatureView
      // 
      resources.ApplyResources(this._signatureView, "_signatureView");
      this._signatureView.BackColor = System.Drawing.SystemColors.Window;
      this._signatureView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this._signatureView.DoNotShrinkColumnsAutomatically = false;
      this._signatureView.ForceFocusOnClick = false;
      this._signatureView.GridLines = true;
      this._signatureView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this._signatureView.HideSelection = false;
      this._signatureView.ImmediateEdit = false;
      this._signatureView.Indent = 20;
      this._signatureView.KeepColumnWidthsAdjusted = true;
      this._signatureView.Model = null;
      this._signatureView.MultiSelect = true;
      this._signatureView.Name = "_signatureView";
      this._signatureView.NoSearchStrings = false;
      this._signatureView.OpenEditOnDblClk = true;
      this._signatureView.ReadOnly = false;
      this._signatureView.Scrollable = true;
      this._signatureView.ShowLines = false;
      this._signatureView.ShowPlusMinus = false;
      this._signatureView.ShowRootLines = false;
      this._signatureView.ToggleOnDblClk = false;
      // 
      // _captionLabel
      // 
      resources.ApplyResources(this._captionLabel, "_captionLabel");
      this._captionLabel.Name = "_captionLabel";
      // 
      // ParameterView
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this._signatureView);
      this.Controls.Add(this._captionLabel);
      this.Name = "ParameterView";
      this.ResumeLayout(false);

    }

    #endregion

    private PELTELOR.ElreVia.Controls.Controls.TreeTableView _signatureView;
    private System.Windows.Forms.Label _captionLabel;
  }
}
