/*
 * Modal form hosting an AxisSettingsCtrl that edits a non-empty list of Y-axis settings. The
 * control's ErrorSet and ErrorCleared events switch the OK button off and on, so the dialog can be
 * accepted only while the control reports no error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace
{
    [AssociatedOnlineHelpTopic("core.TraceEditor.Editor.chm::/trace_appearance_of_the_Y_axis.htm")]
    public class VariableAppearanceDialog : Form
    {
        System.Collections.Generic.List<IAxisSettings2> _acList;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.Button OK;
        private AxisSettingsCtrl _avs;

        /// <summary>
        /// Rejects a null or empty list with ArgumentException before any control is created.
        /// InitializeComponent must run before InitDialog, since it creates _avs.
        /// </summary>
        public VariableAppearanceDialog(System.Collections.Generic.List<IAxisSettings2> acList)
        {
            if (acList == null || acList.Count == 0)
            {
                throw new ArgumentException("VariableAppearanceDialog"); 
            }
            _acList = acList;
            InitializeComponent();
            InitDialog();
        }

        void InitDialog()
        {
            _avs.Init(_acList,false);
        }

        /// <summary>
        /// OK is disabled here and re-enabled only by ErrorCleared.
        /// </summary>
        void OnAxisConfigErrorSet(object sender, EventArgs args)
        {
            OK.Enabled = false;
        }
        void OnAxisConfigErrorCleared(object sender, EventArgs args)
        {
            OK.Enabled = true;
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VariableAppearanceDialog));
            this.Cancel = new System.Windows.Forms.Button();
            this.OK = new System.Windows.Forms.Button();
            this._avs = new AxisSettingsCtrl();
            this.SuspendLayout();
            // 
            // Cancel
            // 
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.Cancel, "Cancel");
            this.Cancel.Name = "Cancel";
            // 
            // OK
            // 
            this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.OK, "OK");
            this.OK.Name = "OK";
            // 
            // _avs
            // 
            resources.ApplyResources(this._avs, "_avs");
            this._avs.IsTimeAxis = false;
            this._avs.Name = "_avs";
            this._avs.ErrorCleared += new System.EventHandler(this.OnAxisConfigErrorCleared);
            this._avs.ErrorSet += new System.EventHandler(this.OnAxisConfigErrorSet);
            // 
            // VariableAppearanceDialog
            // 
            this.AcceptButton = this.OK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Cancel;
            this.Controls.Add(this._avs);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VariableAppearanceDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }
    }
}
