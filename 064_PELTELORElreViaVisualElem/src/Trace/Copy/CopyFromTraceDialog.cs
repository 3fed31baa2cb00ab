/*
 * Windows Forms dialog that lists trace objects in an icon combo box and passes the user's choice
 * and the OK click to a CopyFromTraceDialogController. The controller pushes the trace list, the
 * selection, error text and the OK button state into the form. The form reports selection changes
 * and OK back to the controller. The _bFromController flag stops selections made on the
 * controller's behalf from being echoed back as user input.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TraceObject;
using System.Windows.Forms;
using drawing = System.Drawing;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisualElem.Trace.Copy
{
    #region class CopyFromTraceDialog

    /// <summary>
    /// Dialog used to select the trace to copy a trace configuration into the current
    /// </summary>
    [AssociatedOnlineHelpTopicAttribute(@"core_Visualization.chm::/visu_copy_settings_from_trace_instance.htm")]
	internal sealed class CopyFromTraceDialog : Form, ICopyFromTraceDialogModelListener
	{
        #region fields

        /// <summary>
        /// Receives user actions, and the controller is given this form in turn, so each holds a
        /// reference to the other.
        /// </summary>
        private ICopyFromTraceDialogViewListener _copyFromTraceDialogViewListener;

        /// <summary>
        /// Indicates that things are done by the controller (not by the user).
        /// This flag is used to suppress the events triggered by setting widget values in the controller.
        /// </summary>
        private bool _bFromController = false;

		#endregion fields

		#region constructors

        /// <summary>
        /// ctor
        /// </summary>
        internal CopyFromTraceDialog(int nProjectHandle, ITraceMgrPacket traceMgrPacket)
		{
			// Controls are created first so that any call the controller makes back into this form
			// during Initialize finds them in place.
			InitializeComponent();

            this._copyFromTraceDialogViewListener = new CopyFromTraceDialogController(this, traceMgrPacket);
            this._copyFromTraceDialogViewListener.Initialize(nProjectHandle);
		}

		#endregion constructors

		#region methods

	    /// <summary>
	    /// Only the OK button is handled, and any other position is ignored.
	    /// </summary>
	    public void SetEnabled(EditorPosition editorPosition, bool bEnable)
	    {
	        switch (editorPosition)
	        {
	            case EditorPosition.Ok:
	                this.m_btOK.Enabled = bEnable;
	                break;
	        }
	    }

        /// <summary>
        /// Only AvailableTrace is handled: the message goes on the source combo box with its icon
        /// to the left, and other positions are ignored.
        /// </summary>
        public void ShowError(EditorPosition editorPosition, string stErrorMsg)
	    {
	        switch (editorPosition)
	        {
                case EditorPosition.AvailableTrace:
                    this.m_errorProvider.SetError(this.m_cmbSourceTrace, stErrorMsg);
                    this.m_errorProvider.SetIconAlignment(this.m_cmbSourceTrace, ErrorIconAlignment.MiddleLeft);
                    break;
	        }
	    }

        public void ShowAvailableTraces(ICollection<IObject> availableTraces)
	    {
	        // Clearing and refilling the list can raise SelectedIndexChanged; the flag, reset in
	        // finally even if this throws, keeps that from reaching the controller.
	        _bFromController = true;
            try
            {
                this.m_cmbSourceTrace.Items.Clear();

                var smallIcon = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), @"PELTELOR.ElreVia.VisualElem.Resources.TraceSmall.ico");
                foreach (var traceObject in availableTraces)
                {
                    // The entry shows the name and keeps the object in Tag, which ShowTrace and
                    // the selection handler read back.
                    var iconComboBoxItem = new IconComboBoxItem(traceObject.MetaObject.Name, smallIcon, traceObject);
                    this.m_cmbSourceTrace.Items.Add(iconComboBoxItem);
                }
            }
            finally
            {
                this._bFromController = false;
            }
	    }

        public void ShowTrace(ITraceObject trace)
	    {
	        _bFromController = true;
            try
            {
                // Finds the first entry whose Tag is an ITraceObject with the same name and skips
                // all other entries. With entries A, B, C and trace B, the loop ends at i = 1 and
                // entry 1 is selected. With no match the selection is left unchanged.
                var bFoundItem = false;
                var i = 0;
                while (!bFoundItem && i < this.m_cmbSourceTrace.Items.Count)
                {
                    var item = this.m_cmbSourceTrace.Items[i] as IconComboBoxItem;
                    if (null == item)
                    {
                        ++i;
                        continue;
                    }

                    var traceObject = item.Tag as ITraceObject;
                    if (null == traceObject)
                    {
                        ++i;
                        continue;
                    }

                    bFoundItem = traceObject.MetaObject.Name.Equals(trace.MetaObject.Name);
                    if (!bFoundItem)
                    {
                        ++i;
                    }
                }

                if (bFoundItem)
                {
                    this.m_cmbSourceTrace.SelectedIndex = i;
                } 
            }
            finally
            {
                _bFromController = false;
            }
	    }

		#endregion methods

        #region Non-generated events

        private void m_cmdSourceTrace_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Acts only on user changes. An empty selection sends nothing, and a Tag that is not
            // an ITraceObject is sent as null.
            if (false == _bFromController)
            {
                var item = this.m_cmbSourceTrace.SelectedItem as IconComboBoxItem;
                if (null != item)
                {
                    var trace = item.Tag as ITraceObject;
                    this._copyFromTraceDialogViewListener.TraceChanged(trace);
                }
            }
        }

        private void m_btOK_Click(object sender, System.EventArgs e)
	    {
	        // The button's DialogResult is OK, so the dialog closes after ExecuteCopy returns.
	        this._copyFromTraceDialogViewListener.ExecuteCopy();
	    }

        #endregion Non-generated events

        #region generated code

        // ######################################################################################################
        // # The following code (sections) is generated by the VisualStudio forms editor and 
        // # should not be modified by hand.
        // # Variable name pefixes:
        // #		m_		- private
        // #		c_		- const
        // ######################################################################################################

        private System.Windows.Forms.Button m_btCancel;
        private System.Windows.Forms.Button m_btOK;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip m_tt;
        private System.Windows.Forms.ErrorProvider m_errorProvider;
        private IconComboBox m_cmbSourceTrace;
        private Dictionary<Control, bool> m_errorCtrls = new Dictionary<Control, bool>();

		/// <summary>
		/// components owns the tooltip and the error provider; child controls are disposed by the
		/// base class.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
				components.Dispose();

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// AcceptButton and CancelButton map Enter and Escape to OK and Cancel. The combo box is a
		/// drop-down list, so only listed entries can be chosen.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CopyFromTraceDialog));
            this.m_btCancel = new System.Windows.Forms.Button();
            this.m_btOK = new System.Windows.Forms.Button();
            this.m_tt = new System.Windows.Forms.ToolTip(this.components);
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_cmbSourceTrace = new PELTELOR.ElreVia.Controls.Controls.IconComboBox();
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
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // m_cmbSourceTrace
            // 
            resources.ApplyResources(this.m_cmbSourceTrace, "m_cmdSourceTrace");
            this.m_cmbSourceTrace.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_cmbSourceTrace.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_cmbSourceTrace.FormattingEnabled = true;
            this.m_cmbSourceTrace.Name = "m_cmdSourceTrace";
            this.m_cmbSourceTrace.SelectedIndexChanged += new System.EventHandler(this.m_cmdSourceTrace_SelectedIndexChanged);
            // 
            // CopyFromTraceDialog
            // 
            this.AcceptButton = this.m_btOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.Controls.Add(this.m_cmbSourceTrace);
            this.Controls.Add(this.m_btCancel);
            this.Controls.Add(this.m_btOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CopyFromTraceDialog";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);

		}
        #endregion // Windows Form Designer generated code
		#endregion // generated code

    }
    #endregion

}
