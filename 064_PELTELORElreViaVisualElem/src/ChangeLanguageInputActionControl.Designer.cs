using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// External visu library content: Control for ChangeLanguageInputAction.
    /// </summary>
    public partial class ChangeLanguageInputActionControl
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Method that is called upon form creation.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PELTELOR.ElreVia.VisualElem.ChangeLanguageInputActionControl));
            label1 = new System.Windows.Forms.Label();
            _tbVar = new System.Windows.Forms.TextBox();
            _btnInputAssistant = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // _tbVar
            // 
            resources.ApplyResources(_tbVar, "_tbVar");
            _tbVar.Name = "_tbVar";
            // 
            // _btnInputAssistant
            // 
            resources.ApplyResources(_btnInputAssistant, "_btnInputAssistant");
            _btnInputAssistant.Name = "_btnInputAssistant";
            _btnInputAssistant.Click += new System.EventHandler(this._btnInputAssistant_Click);
            // 
            // ChangeLanguageInputActionControl
            // 
            this.Controls.Add(_btnInputAssistant);
            this.Controls.Add(_tbVar);
            this.Controls.Add(label1);
            this.Name = "ChangeLanguageInputActionControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        private Label label1;
        private TextBox _tbVar;
        private Button _btnInputAssistant;
	}
}
