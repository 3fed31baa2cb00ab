/*
 * Provides the wizard page, which shows the object's localized display name and its base name in
 * two read-only text boxes. Layout and label text come from the control's resources. The name box
 * is exposed so the factory can offer it as the object name control.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    [AssociatedOnlineHelpTopic("core.symbolconfigobject.symbolconfiguration.chm::/core_symbolconfigobject_symbolconfiguration_home.htm")]
    public class SymbolConfigObjectWizard : UserControl
    {
        private TextBox cDisplayNameControl;
        private Label label1;
        private TextBox cObjectNameControl;
        private System.ComponentModel.Container components = null;
        public TextBox NameControl
        {
            get { return cObjectNameControl; }
        }
        

        public SymbolConfigObjectWizard()
        {
            InitializeComponent();
            // Set after InitializeComponent so that these values overwrite any text the resources
            // applied.
            this.cDisplayNameControl.Text = Strings.GetString("SymbolConfig.Object.Name");
            this.cObjectNameControl.Text = SymbolConfigObjectFactory.OBJECT_BASENAME;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymbolConfigObjectWizard));
            this.cDisplayNameControl = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cObjectNameControl = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // cDisplayNameControl
            // 
            resources.ApplyResources(this.cDisplayNameControl, "cDisplayNameControl");
            this.cDisplayNameControl.Name = "cDisplayNameControl";
            this.cDisplayNameControl.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cObjectNameControl
            // 
            resources.ApplyResources(this.cObjectNameControl, "cObjectNameControl");
            this.cObjectNameControl.Name = "cObjectNameControl";
            this.cObjectNameControl.ReadOnly = true;
            // 
            // SymbolConfigObjectWizard
            // 
            this.Controls.Add(this.cObjectNameControl);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cDisplayNameControl);
            resources.ApplyResources(this, "$this");
            this.Name = "SymbolConfigObjectWizard";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
