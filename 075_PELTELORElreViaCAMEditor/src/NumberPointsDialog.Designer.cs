namespace PELTELOR.ElreVia.CAMEditor
{
 partial class NumberPointsDialog
 {
  /// <summary>
  /// Required designer variable.
  /// </summary>
  private System.ComponentModel.IContainer components = null;
  private System.Windows.Forms.Label label1;
  private System.Windows.Forms.Button bCancel;
  /// <summary>
  /// The DialogResult on bOK and bCancel closes the dialog with that result. AcceptButton and
  /// CancelButton map Enter and Escape to them.
  /// </summary>
  private System.Windows.Forms.Button bOK;
  private System.Windows.Forms.NumericUpDown nudValue;

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
  protected override void Dispose(bool disposing)
  {
   // components stays null when the designer adds no components.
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
   System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NumberPointsDialog));
   this.label1 = new System.Windows.Forms.Label();
   this.bCancel = new System.Windows.Forms.Button();
   this.bOK = new System.Windows.Forms.Button();
   this.nudValue = new System.Windows.Forms.NumericUpDown();
   ((System.ComponentModel.ISupportInitialize)(this.nudValue)).BeginInit();
   this.SuspendLayout();
   // 
   // label1
   // 
   resources.ApplyResources(this.label1, "label1");
   this.label1.Name = "label1";
   // 
   // bCancel
   // 
   this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
   resources.ApplyResources(this.bCancel, "bCancel");
   this.bCancel.Name = "bCancel";
   this.bCancel.UseVisualStyleBackColor = true;
   // 
   // bOK
   // 
   this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
   resources.ApplyResources(this.bOK, "bOK");
   this.bOK.Name = "bOK";
   this.bOK.UseVisualStyleBackColor = true;
   // 
   // nudValue
   // 
   resources.ApplyResources(this.nudValue, "nudValue");
   this.nudValue.Name = "nudValue";
   // 
   // NumberPointsDialog
   // 
   this.AcceptButton = this.bOK;
   resources.ApplyResources(this, "$this");
   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
   this.CancelButton = this.bCancel;
   this.ControlBox = false;
   this.Controls.Add(this.nudValue);
   this.Controls.Add(this.bOK);
   this.Controls.Add(this.bCancel);
   this.Controls.Add(this.label1);
   this.MaximizeBox = false;
   this.MinimizeBox = false;
   this.Name = "NumberPointsDialog";
   this.ShowIcon = false;
   this.ShowInTaskbar = false;
   ((System.ComponentModel.ISupportInitialize)(this.nudValue)).EndInit();
   this.ResumeLayout(false);
   this.PerformLayout();

  }

  #endregion
 }
}
