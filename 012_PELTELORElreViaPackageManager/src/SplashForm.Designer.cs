namespace PELTELOR.ElreVia.PackageManager {
  partial class SplashForm {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashForm));
      this._progressBar = new System.Windows.Forms.ProgressBar();
      this.label1 = new System.Windows.Forms.Label();
      System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
      panel.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      panel.BackColor = System.Drawing.Color.White;
      panel.Controls.Add(this._progressBar);
      panel.Controls.Add(this.label1);
      resources.ApplyResources(panel, "panel1");
      panel.Name = "panel1";
      // 
      // _progressBar
      // 
      resources.ApplyResources(this._progressBar, "_progressBar");
      this._progressBar.Name = "_progressBar";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // SplashForm
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.Black;
      this.Controls.Add(panel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "SplashForm";
      panel.ResumeLayout(false);
      panel.PerformLayout();
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.ProgressBar _progressBar;
    private System.Windows.Forms.Label label1;
  }
}
