/*
 * Detail panel for a message entry, holding a single text box. Text the user types goes to the
 * view listener's MessageChanged. The controller sets the box through this view's own
 * MessageChanged, which raises _bFromController. That way the write does not come back to the
 * listener as if the user had typed it.
 */
using System;
using System.ComponentModel;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews
{
    internal sealed class MessageDetailView : UserControl
    {

        #region Constructor

        /// <summary>
        /// Create a instance of MessageDetailView.
        /// </summary>
        public MessageDetailView()
        {
            InitializeComponent();
        }

        #endregion
        
        #region Properties

        // For internal use only.
        internal TextBox TextBoxMessage
        {
            get
            {
                return _tbMessage;
            }
        }

        #endregion
        #region Overridden Members

        // For internal use only.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Releases the resources used by the MessageDetailView.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Has to be assigned before the text box can change, because the handler calls it
        /// directly.
        /// </summary>
        internal IAlarmClassObjectEditorViewListener AlarmClassObjectEditorViewListener
        {
            set 
            { 
                _alarmClassObjectEditorViewListener = value;
            }
        }


        // Windows Forms Designer

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MessageDetailView));
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._tbMessage = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _tbMessage
            // 
            resources.ApplyResources(this._tbMessage, "_tbMessage");
            this._tbMessage.Name = "_tbMessage";
            this._tbMessage.TextChanged += new System.EventHandler(this._tbMessage_TextChanged);
            // 
            // MessageDetailView
            // 
            this.Controls.Add(this._tbMessage);
            resources.ApplyResources(this, "$this");
            this.Name = "MessageDetailView";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region trigger for changing text in textboxes

        private void _tbMessage_TextChanged(object sender, EventArgs e)
        {
            // Filters out changes made by MessageChanged below; without this check the
            // controller's own update would be reported back to the listener.
            if (!_bFromController)
            {
                _alarmClassObjectEditorViewListener.MessageChanged(_tbMessage.Text);
            }
        }

        #endregion

        #region Methodes used by the controller to synchronice the view

        internal void MessageChanged(string stMessage)
        {
            // Set the guard first because assigning Text fires TextChanged at once. It is reset in
            // finally so an exception cannot leave user edits suppressed.
            _bFromController = true;
            try
            {
                _tbMessage.Text = stMessage;
            }
            finally
            {
                _bFromController = false;
            }
        }

        #endregion

        private IAlarmClassObjectEditorViewListener _alarmClassObjectEditorViewListener;
        /// <summary>
        /// Shared by the handler and MessageChanged, and true only during the controller's
        /// assignment.
        /// </summary>
        private bool _bFromController;
        private ToolTip _toolTip;
        private TextBox _tbMessage;
        private IContainer components;
    }
}
