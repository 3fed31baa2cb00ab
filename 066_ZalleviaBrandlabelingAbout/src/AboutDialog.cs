/*
 * Shows a borderless About window whose layout and texts come from the form's resources. When it
 * loads, it puts the active profile name from the shared ComponentManager into the profile label.
 * Clicking the details link opens the detailed version dialog modally.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace Zallevia.Brandlabeling.About
{
  public class AboutDialog : Form
  {
    #region Construction

    public AboutDialog()
    {
      InitializeComponent();
    }

    #endregion
    #region Overrides

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // The profile name is read at load time, so it replaces whatever text the designer resources
      // gave this label.
      profileLabel.Text = ComponentManager.Singleton.ActiveProfileName;
    }

    #endregion
    #region Event Handling

    private void detailsLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // The using block disposes the detailed dialog after ShowDialog returns, because a form
      // shown modally is not disposed when it closes.
      using (DetailedAboutDialog dlg = new DetailedAboutDialog())
      {
        dlg.ShowDialog();
      }
    }

    #endregion

    #region Dispose & Initialize Component

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.Windows.Forms.PictureBox pictureBox1;
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutDialog));
      this.profileLabel = new System.Windows.Forms.Label();
      this.copyrightLabel = new System.Windows.Forms.Label();
      this.closeButton = new System.Windows.Forms.Button();
      this.detailsLinkLabel = new System.Windows.Forms.LinkLabel();
      this.panel1 = new System.Windows.Forms.Panel();
      this.label1 = new System.Windows.Forms.Label();
      pictureBox1 = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // pictureBox1
      // 
      pictureBox1.Image = global::Zallevia.Brandlabeling.About.Properties.Resources.SplashScreenV3;
      resources.ApplyResources(pictureBox1, "pictureBox1");
      pictureBox1.Name = "pictureBox1";
      pictureBox1.TabStop = false;
      // 
      // profileLabel
      // 
      resources.ApplyResources(this.profileLabel, "profileLabel");
      this.profileLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.profileLabel.Name = "profileLabel";
      // 
      // copyrightLabel
      // 
      resources.ApplyResources(this.copyrightLabel, "copyrightLabel");
      this.copyrightLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.copyrightLabel.Name = "copyrightLabel";
      // 
      // closeButton
      // 
      resources.ApplyResources(this.closeButton, "closeButton");
      this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.closeButton.Name = "closeButton";
      this.closeButton.UseVisualStyleBackColor = true;
      // 
      // detailsLinkLabel
      // 
      resources.ApplyResources(this.detailsLinkLabel, "detailsLinkLabel");
      this.detailsLinkLabel.Name = "detailsLinkLabel";
      this.detailsLinkLabel.TabStop = true;
      this.detailsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.detailsLinkLabel_LinkClicked);
      // 
      // panel1
      // 
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel1.Controls.Add(this.label1);
      this.panel1.Controls.Add(pictureBox1);
      this.panel1.Controls.Add(this.detailsLinkLabel);
      this.panel1.Controls.Add(this.profileLabel);
      this.panel1.Controls.Add(this.closeButton);
      this.panel1.Controls.Add(this.copyrightLabel);
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.Name = "panel1";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // AboutDialog
      // 
      this.AcceptButton = this.closeButton;
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.BackColor = System.Drawing.Color.White;
      this.CancelButton = this.closeButton;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.panel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AboutDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);

    }

    private readonly System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label profileLabel;
    private System.Windows.Forms.Label copyrightLabel;
    private System.Windows.Forms.Button closeButton;
    private System.Windows.Forms.LinkLabel detailsLinkLabel;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label label1;

    #endregion
  }
}
