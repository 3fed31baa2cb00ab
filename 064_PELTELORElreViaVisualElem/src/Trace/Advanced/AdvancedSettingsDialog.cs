/*
 * Shows a modal dialog for the trace's buffer and sampling settings. The form does no
 * calculations: its constructor creates a controller, passing the form itself, and the controller
 * at once fills every control through the Show* methods. The user's choice of cycle step and the
 * OK click go back to the controller, which works out new values and sends them to the form again.
 * `_bFromController` is set while the controller writes to controls, so that changes made by code
 * are not sent back to the controller as if the user had made them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;
using System.Linq;

using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisualElem.Trace.Advanced
{
    [AssociatedOnlineHelpTopic("core_Visualization.chm::/visu_advanced.htm")]
    internal sealed class AdvancedSettingsDialog : Form, IAdvancedSettingsDialogModelListener
    {
        private IAdvancedSettingsDialogViewListener _advancedSettingsDialogViewListener;
        /// <summary>
        /// True only while a Show* method is writing to a control; the SelectedIndexChanged handler
        /// checks it so that changes made by code are not forwarded to the controller.
        /// </summary>
        private bool _bFromController;

        private Label m_lbExplanation;
        private System.ComponentModel.IContainer components;
        private Button m_btCancel;
        private Button m_btOK;
        private TextBox m_tbBufferSize;
        private Label m_lbBufferSize;
        private ToolTip m_tt;
        private ErrorProvider m_errorProvider;
        private Label m_lbEveryNth;
        private ComboBox m_cmbEveryNth;
        private Label m_lbBufferDuration;
        private Label m_lbTimeBetweenSamples;
        private Dictionary<Control, bool> m_errorCtrls;

        #region Implementation

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Designer generated code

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
            this.m_tbBufferSize = new System.Windows.Forms.TextBox();
            this.m_lbBufferSize = new System.Windows.Forms.Label();
            this.m_tt = new System.Windows.Forms.ToolTip(this.components);
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_lbEveryNth = new System.Windows.Forms.Label();
            this.m_cmbEveryNth = new System.Windows.Forms.ComboBox();
            this.m_lbBufferDuration = new System.Windows.Forms.Label();
            this.m_lbTimeBetweenSamples = new System.Windows.Forms.Label();
            this.m_lbExplanation = new System.Windows.Forms.Label();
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
            // m_tbBufferSize
            // 
            resources.ApplyResources(this.m_tbBufferSize, "m_tbBufferSize");
            this.m_tbBufferSize.Name = "m_tbBufferSize";
            this.m_tbBufferSize.ReadOnly = true;
            this.m_tt.SetToolTip(this.m_tbBufferSize, resources.GetString("m_tbBufferSize.ToolTip"));
            // 
            // m_lbBufferSize
            // 
            resources.ApplyResources(this.m_lbBufferSize, "m_lbBufferSize");
            this.m_lbBufferSize.Name = "m_lbBufferSize";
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
            resources.ApplyResources(this.m_cmbEveryNth, "m_cmbEveryNth");
            this.m_cmbEveryNth.DisplayMember = "1";
            this.m_cmbEveryNth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cmbEveryNth.Name = "m_cmbEveryNth";
            this.m_cmbEveryNth.ValueMember = "1";
            this.m_cmbEveryNth.SelectedIndexChanged += new System.EventHandler(this.m_cmbEveryNth_SelectedIndexChanged);
            // 
            // m_lbBufferDuration
            // 
            resources.ApplyResources(this.m_lbBufferDuration, "m_lbBufferDuration");
            this.m_lbBufferDuration.Name = "m_lbBufferDuration";
            // 
            // m_lbTimeBetweenSamples
            // 
            resources.ApplyResources(this.m_lbTimeBetweenSamples, "m_lbTimeBetweenSamples");
            this.m_lbTimeBetweenSamples.Name = "m_lbTimeBetweenSamples";
            // 
            // m_lbExplanation
            // 
            resources.ApplyResources(this.m_lbExplanation, "m_lbExplanation");
            this.m_lbExplanation.Name = "m_lbExplanation";
            // 
            // AdvancedSettingsDialog
            // 
            this.AcceptButton = this.m_btOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.Controls.Add(this.m_lbExplanation);
            this.Controls.Add(this.m_lbTimeBetweenSamples);
            this.Controls.Add(this.m_lbBufferDuration);
            this.Controls.Add(this.m_lbEveryNth);
            this.Controls.Add(this.m_cmbEveryNth);
            this.Controls.Add(this.m_tbBufferSize);
            this.Controls.Add(this.m_lbBufferSize);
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

        #endregion

        #region Construction

        public AdvancedSettingsDialog(UInt64? ulTaskCycleTimeMicros, ITraceMgrPacket traceMgrPacket)
        {
            m_errorCtrls = new Dictionary<Control, bool>();

            // Must run before the controller is created, because the controller's Initialize calls
            // the Show* methods at once and they use these controls.
            InitializeComponent();

            // The controller receives this form as its model listener, so the two refer to each
            // other for the dialog's lifetime.
            _advancedSettingsDialogViewListener = new AdvancedSettingsDialogController(this, ulTaskCycleTimeMicros, traceMgrPacket);
            _advancedSettingsDialogViewListener.Initialize();
        }
        #endregion

        #region IAdvancedSettingsDialogModelListener Members

        public void ShowBufferSize(UInt32 uiBufferSize)
        {
            // The try/finally resets the flag even if the assignment throws, so later user changes
            // are still forwarded.
            _bFromController = true;
            try
            {
                m_tbBufferSize.Text = uiBufferSize.ToString(NumberFormatInfo.InvariantInfo);
            }
            finally { _bFromController = false; }
        }

        public void ShowBufferDuration(String stDuration)
        {
            m_lbBufferDuration.Text = stDuration;
        }

        public void ShowCycleSteps(UInt32[] uiCycleSteps)
        {
            _bFromController = true;
            try
            {
                // Clearing the list resets the selection and can raise SelectedIndexChanged; with
                // the flag set, the handler does not cast a null SelectedItem.
                m_cmbEveryNth.Items.Clear();
                for (int i = 0; i < uiCycleSteps.Length; i++)
                {
                    m_cmbEveryNth.Items.Add(uiCycleSteps[i]);
                }
            }
            finally { _bFromController = false; }
        }

		public void ShowCycleStep(UInt32 uiCycleStep)
		{
			_bFromController = true;
			try
			{
				bool bFound = false;
                int index = 0;  //if the current value is a wrong value, display the first entry of the comboBox, this one will be fixed by the controller later
				while (!bFound && index < m_cmbEveryNth.Items.Count)
				{
					// The items must be boxed UInt32 values, as ShowCycleSteps adds them, so
					// ShowCycleSteps has to run first. With steps 1..15, 20, ... a value of 20 is
					// found at index 15, while an unlisted value such as 16 falls back to index 0.
					UInt32 uiCurCycleStep = (UInt32)m_cmbEveryNth.Items[index];
					if (uiCurCycleStep == uiCycleStep)
						bFound = true;
					else
						index++;
				}
                if(!bFound)
                    index = 0;

                // Requires a non-empty list, since index 0 is used even when nothing matched; the
                // SelectedIndexChanged this raises is not forwarded because the flag is set.
                m_cmbEveryNth.SelectedIndex = index;
            }
            finally { _bFromController = false; }
        }

		public void ShowTimeBetweenSamples(String stDuration)
		{
           m_lbTimeBetweenSamples.Text = stDuration;
		}

        public void ShowRecommendedRTSBufferSize( String stBufferSize )
        {
            _bFromController = true;
            try
            {
                m_tbBufferSize.Text = stBufferSize;
            }
            finally { _bFromController = false; }
        }

        public void ShowRecommendedDuration(String stDuration)
        {
			m_lbBufferDuration.Text = stDuration;
        }

        public void ShowTimeAxisRangeDescription(String stDescription)
        {
            m_lbExplanation.Text = stDescription;
        }
        
        private void m_cmbEveryNth_SelectedIndexChanged(object sender, EventArgs e)
        {
			// Only a selection the user makes reaches the controller, which recalculates the
			// buffer size and the time between samples and calls back into this form.
			if (!_bFromController)
                _advancedSettingsDialogViewListener.CycleStepChanged((UInt32)m_cmbEveryNth.SelectedItem);
        }

        private void m_btOK_Click(object sender, EventArgs e)
        {
            // The OK button's DialogResult closes the form after this handler. Only here is the
            // working copy written back, so Cancel leaves the caller's packet unchanged.
            _advancedSettingsDialogViewListener.SaveChanges();
        }

        #endregion

    }
}
