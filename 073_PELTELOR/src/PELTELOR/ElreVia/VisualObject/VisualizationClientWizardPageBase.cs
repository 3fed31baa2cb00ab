using System;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;

namespace  PELTELOR.ElreVia.VisualObject
{
  /// <summary>
  /// Wizard page shared by both client types, holding only the name field.
  /// </summary>
  public abstract class VisualizationClientWizardPageBase : System.Windows.Forms.UserControl, PELTELOR.ElreVia.Core.Views.IValidateableControl
  {
    private System.Resources.ResourceManager _resourceMgr = new System.Resources.ResourceManager(typeof(PELTELOR.ElreVia.VisualObject.Strings));
    private System.Windows.Forms.Label _nameLabel;
    private System.Windows.Forms.TextBox _nameTextBox;
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public VisualizationClientWizardPageBase()
    {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();
    }

    /// <summary>
    /// Exposed so the factories can return the name box as their ObjectNameControl.
    /// </summary>
    internal System.Windows.Forms.Control ObjectNameControl
    {
      get
      {
        return _nameTextBox;
      }
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // The designer container is released only on explicit disposal. The base class is called on
      // both paths.
      if( disposing )
      {
        if (components != null) 
          components.Dispose();
      }
      base.Dispose( disposing );
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad (e);
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualizationClientWizardPageBase));
      this._nameLabel = new System.Windows.Forms.Label();
      this._nameTextBox = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // _nameLabel
      // 
      resources.ApplyResources(this._nameLabel, "_nameLabel");
      this._nameLabel.Name = "_nameLabel";
      // 
      // _nameTextBox
      // 
      resources.ApplyResources(this._nameTextBox, "_nameTextBox");
      this._nameTextBox.Name = "_nameTextBox";
      // 
      // VisualizationClientWizardPageBase
      // 
      this.Controls.Add(this._nameTextBox);
      this.Controls.Add(this._nameLabel);
      resources.ApplyResources(this, "$this");
      this.Name = "VisualizationClientWizardPageBase";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion

    #region IValidateableControl implementation

    /// <summary>
    /// Validate all sub-controls to prevent closing the wizard 
    /// before correct user input.
    /// </summary>
    public bool Validate(ref string stMessage, ref System.Windows.Forms.Control failedControl)
    {
      // Always accepts. stMessage and failedControl are left unchanged, so this page never holds
      // the wizard open.
      return true;
    }

    #endregion
  }
}
