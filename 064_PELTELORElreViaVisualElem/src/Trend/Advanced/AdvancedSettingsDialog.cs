/*
 * A WinForms dialog for two trace packet options: recording every Nth cycle, chosen from a fixed
 * list, and an additional runtime buffer in milliseconds. The constructor builds the controls and
 * then creates its controller, which immediately fills them through the
 * IAdvancedSettingsDialogModelListener methods. User edits are forwarded to the controller through
 * the view listener interface. The _bFromController flag is set around every programmatic update
 * so the change events raised by those updates are not forwarded back. Pressing OK asks the
 * controller to save before the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;


using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.VisualElem.Trace.TableModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisualElem.Trend.Advanced
{
    /// <summary>
    /// Dialog to change several options in trace tool
    /// </summary>
    internal sealed class AdvancedSettingsDialog : Form, IAdvancedSettingsDialogModelListener
    {
        /// <summary>
        /// Created in the constructor; it receives all user edits and the save request.
        /// </summary>
        IAdvancedSettingsDialogViewListener _advancedSettingsDialogViewListener;

        // indicates whether controls are updated programmatically or by user
        bool _bFromController;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedSettingsDialog));
            this.m_btCancel = new System.Windows.Forms.Button();
            this.m_btOK = new System.Windows.Forms.Button();
            this.m_tbAdditionalMilliseconds = new PELTELOR.ElreVia.VisualElem.Trace.Common.IntegerTextBox();
            this.m_lbAdditionalMilliseconds = new System.Windows.Forms.Label();
            this.m_tt = new System.Windows.Forms.ToolTip(this.components);
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_lbEveryNth = new System.Windows.Forms.Label();
            this.m_cmbEveryNth = new System.Windows.Forms.ComboBox();
            this.m_lbMilliseconds = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_btCancel
            // 
            resources.ApplyResources(this.m_btCancel, "m_btCancel");
            this.m_btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btCancel.Name = "m_btCancel";
            // 
            // m_btOK
            // 
            resources.ApplyResources(this.m_btOK, "m_btOK");
            this.m_btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btOK.Name = "m_btOK";
            this.m_btOK.Click += new System.EventHandler(this.m_btOK_Click);
            // 
            // m_tbAdditionalMilliseconds
            // 
            this.m_tbAdditionalMilliseconds.AllowNegativeValues = false;
            resources.ApplyResources(this.m_tbAdditionalMilliseconds, "m_tbAdditionalMilliseconds");
            this.m_tbAdditionalMilliseconds.Name = "m_tbAdditionalMilliseconds";
            this.m_tt.SetToolTip(this.m_tbAdditionalMilliseconds, resources.GetString("m_tbAdditionalMilliseconds.ToolTip"));
            this.m_tbAdditionalMilliseconds.TextChanged += new System.EventHandler(this.m_tbAdditionalMilliseconds_TextChanged);
            // 
            // m_lbAdditionalMilliseconds
            // 
            resources.ApplyResources(this.m_lbAdditionalMilliseconds, "m_lbAdditionalMilliseconds");
            this.m_lbAdditionalMilliseconds.Name = "m_lbAdditionalMilliseconds";
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // m_lbEveryNth
            // 
            resources.ApplyResources(this.m_lbEveryNth, "m_lbEveryNth");
            this.m_lbEveryNth.Name = "m_lbEveryNth";
            // 
            // m_cmbEveryNth
            // 
            this.m_cmbEveryNth.DisplayMember = "1";
            resources.ApplyResources(this.m_cmbEveryNth, "m_cmbEveryNth");
            this.m_cmbEveryNth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cmbEveryNth.Name = "m_cmbEveryNth";
            this.m_cmbEveryNth.ValueMember = "1";
            this.m_cmbEveryNth.SelectedIndexChanged += new System.EventHandler(this.m_cmbEveryNth_SelectedIndexChanged);
            // 
            // m_lbMilliseconds
            // 
            resources.ApplyResources(this.m_lbMilliseconds, "m_lbBufferDuration");
            this.m_lbMilliseconds.Name = "m_lbBufferDuration";
            // 
            // AdvancedSettingsDialog
            // 
            this.AcceptButton = this.m_btOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.Controls.Add(this.m_lbMilliseconds);
            this.Controls.Add(this.m_lbEveryNth);
            this.Controls.Add(this.m_cmbEveryNth);
            this.Controls.Add(this.m_tbAdditionalMilliseconds);
            this.Controls.Add(this.m_lbAdditionalMilliseconds);
            this.Controls.Add(this.m_btCancel);
            this.Controls.Add(this.m_btOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedSettingsDialog";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private Button m_btCancel;
        private Button m_btOK;
        private IntegerTextBox m_tbAdditionalMilliseconds;
        private Label m_lbAdditionalMilliseconds;
        private Dictionary<Control, bool> m_errorCtrls = new Dictionary<Control, bool>();
        private ToolTip m_tt;
        private ErrorProvider m_errorProvider;
        private Label m_lbEveryNth;
        private ComboBox m_cmbEveryNth;
        private Label m_lbMilliseconds;

        #region constructor
                
        public AdvancedSettingsDialog(Nullable<ulong> ulTaskCycleTimeMicros, ITraceMgrPacket traceMgrPacket)
        {
            // Controls must exist before the controller is created, because its Initialize call
            // writes into them.
            InitializeComponent();

            _advancedSettingsDialogViewListener = new AdvancedSettingsDialogController(this, ulTaskCycleTimeMicros, traceMgrPacket);
            _advancedSettingsDialogViewListener.Initialize();
        }
        #endregion

        #region IAdvancedSettingsDialogModelListener Members

        public void ShowCycleSteps(uint[] uiCycleSteps)
        {
            // The try/finally resets the flag even if filling the list throws, so later user edits
            // are still forwarded.
            _bFromController = true;
            try
            {
                m_cmbEveryNth.Items.Clear();
                foreach (uint cycleStep in uiCycleSteps)
                {
                    // Items are stored as boxed uint values, which is why the event handler casts
                    // SelectedItem back to uint.
                    m_cmbEveryNth.Items.Add((object)cycleStep);
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowCycleStep(uint uiCycleStep)
        {
            _bFromController = true;
            try
            {
                bool bFound = false;
                int i = 0;

                // A linear search for the value. If the value is not in the list, index 0 is
                // selected. For example, a stored 16 shows the first entry, 1, while the stored
                // value stays 16 because the flag suppresses the change event.
                while (!bFound && i < m_cmbEveryNth.Items.Count)
                {
                    uint uiCycleStepFromControl = (uint)m_cmbEveryNth.Items[i];
                    if (uiCycleStepFromControl == uiCycleStep)
                    {
                        bFound = true;
                    }
                    else
                    {
                        ++i;
                    }
                }

                if (!bFound)
                {
                    i = 0;
                }
                m_cmbEveryNth.SelectedIndex = i;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowAdditionalRuntimeBufferForNMilliseconds(uint uiMilliseconds)
        {
            _bFromController = true;
            try
            {
                m_tbAdditionalMilliseconds.Text = uiMilliseconds.ToString();
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>
        /// Only the buffer field has an error display; other positions are ignored. An empty
        /// message clears the icon.
        /// </summary>
        public void ShowError(EditorPosition editorPosition, string stErrorMsg)
        {
            switch (editorPosition)
            {
                case EditorPosition.AdditionalRuntimeBufferForNMilliseconds:
                    m_errorProvider.SetError(m_tbAdditionalMilliseconds, stErrorMsg);
                    m_errorProvider.SetIconAlignment(this.m_tbAdditionalMilliseconds, ErrorIconAlignment.MiddleLeft);
                    break;
            }
        }

        #endregion

        #region Control Event Handler

        private void m_cmbEveryNth_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!_bFromController)
            {
                _advancedSettingsDialogViewListener.CycleStepChanged((uint)m_cmbEveryNth.SelectedItem);
            }
        }

        /// <summary>
        /// This handler runs before the dialog closes with the OK result set on the button, so the
        /// controller saves first.
        /// </summary>
        private void m_btOK_Click(object sender, System.EventArgs e)
        {
            _advancedSettingsDialogViewListener.SaveChanges();
        }

        private void m_tbAdditionalMilliseconds_TextChanged(object sender, System.EventArgs e)
        {
            if (!_bFromController)
            {
                // The raw text is forwarded; parsing and the zero-value warning are handled by the
                // controller.
                _advancedSettingsDialogViewListener.AdditionalRuntimeBufferForNMillisecondsChanged(m_tbAdditionalMilliseconds.Text);
            }
        }

        #endregion

    }
}
