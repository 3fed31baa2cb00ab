/*
 * Dialog with a read-only text box and Export and Cancel buttons. The buttons close it with OK or
 * Cancel, and Enter and Escape map to them. Text and layout come from the form's resources.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.Trace {
    [AssociatedOnlineHelpTopic(@"core.TraceEditor.Trace.chm::/export_symbolic_trace_config.htm")]
    public class ExportSymbolicTraceConfig : Form {
        public ExportSymbolicTraceConfig() {
            InitializeComponent();
        }

        /// <summary>
        /// Frees the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code
        private IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportSymbolicTraceConfig));
            this.m_btExport = new System.Windows.Forms.Button();
            this.m_btCancel = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_btExport
            // 
            resources.ApplyResources(this.m_btExport, "m_btExport");
            this.m_btExport.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btExport.Name = "m_btExport";
            this.m_btExport.UseVisualStyleBackColor = true;
            // 
            // m_btCancel
            // 
            resources.ApplyResources(this.m_btCancel, "m_btCancel");
            this.m_btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btCancel.Name = "m_btCancel";
            this.m_btCancel.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // $this
            // 
            this.AcceptButton = this.m_btExport;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.m_btCancel);
            this.Controls.Add(this.m_btExport);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportSymbolicTraceConfig";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Button m_btExport;
        private System.Windows.Forms.Button m_btCancel;
        private System.Windows.Forms.TextBox textBox1;
    }
}
