using System.ComponentModel;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
  partial class SymbolConfigTypeEditor
  {
    private System.ComponentModel.IContainer components = null;
    private Button _cancelButton;
    private Button _okButton;

    private SymbolConfigEditor _symbolConfigEditorWidget;
    private Label _SelectionExplanationLabel;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows vorm Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymbolConfigTypeEditor));
      this._cancelButton = new System.Windows.Forms.Button();
      this._okButton = new System.Windows.Forms.Button();
      this._SelectionExplanationLabel = new System.Windows.Forms.Label();
      this._symbolConfigEditorWidget = new PELTELOR.ElreVia.SymbolConfigEditor.SymbolConfigEditor();
      this.SuspendLayout();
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
      this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this._okButton.Name = "_okButton";
      this._okButton.UseVisualStyleBackColor = true;
      // 
      // _SelectionExplanationLabel
      // 
      resources.ApplyResources(this._SelectionExplanationLabel, "_SelectionExplanationLabel");
      this._SelectionExplanationLabel.Name = "_SelectionExplanationLabel";
      // 
      // _symbolConfigEditorWidget
      // 
      resources.ApplyResources(this._symbolConfigEditorWidget, "_symbolConfigEditorWidget");
      this._symbolConfigEditorWidget.Name = "_symbolConfigEditorWidget";
      // 
      // SymbolConfigTypeEditor
      // 
      this.AcceptButton = this._okButton;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this._cancelButton;
      this.Controls.Add(this._SelectionExplanationLabel);
      this.Controls.Add(this._symbolConfigEditorWidget);
      this.Controls.Add(this._okButton);
      this.Controls.Add(this._cancelButton);
      this.Name = "SymbolConfigTypeEditor";
      this.ResumeLayout(false);
    }
    
    #endregion
  }
}
