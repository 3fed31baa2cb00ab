/*
 * Detail panel for an execute entry: text boxes for the executable and its parameters, plus a
 * button that hands the choice of executable to the view listener. Typing in either box forwards
 * the new text to the listener. The controller writes model values back through ExecutableChanged
 * and ParametersChanged. Both set _bFromController, so those writes are not reported back as user
 * edits. The listener must be set before the user interacts, because the handlers call it
 * directly.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.DetailViews
{
    internal sealed class ExecuteDetailView : UserControl
    {

        #region Constructor

        /// <summary>
        /// Create a instance of ExecuteDetailView.
        /// </summary>
        public ExecuteDetailView()
        {
            InitializeComponent();
        }

        #endregion
        
        #region Properties

        // For internal use only.
        internal TextBox TextBoxExecutable
        {
            get
            {
                return _tbExecutable;
            }
        }

        // For internal use only.
        internal TextBox TextBoxParameter
        {
            get
            {
                return _tbParameter;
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
        /// Releases the resources used by the ExecuteDetailView.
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExecuteDetailView));
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._btSelectExecutable = new System.Windows.Forms.Button();
            this._lbExecutable = new System.Windows.Forms.Label();
            this._tbExecutable = new System.Windows.Forms.TextBox();
            this._lbParameter = new System.Windows.Forms.Label();
            this._tbParameter = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _btSelectExecutable
            // 
            resources.ApplyResources(this._btSelectExecutable, "_btSelectExecutable");
            this._btSelectExecutable.Name = "_btSelectExecutable";
            this._btSelectExecutable.UseVisualStyleBackColor = true;
            this._btSelectExecutable.Click += new System.EventHandler(this._btSelectExecutable_Click);
            // 
            // _lbExecutable
            // 
            resources.ApplyResources(this._lbExecutable, "_lbExecutable");
            this._lbExecutable.Name = "_lbExecutable";
            // 
            // _tbExecutable
            // 
            resources.ApplyResources(this._tbExecutable, "_tbExecutable");
            this._tbExecutable.Name = "_tbExecutable";
            this._tbExecutable.TextChanged += new System.EventHandler(this._tbExecutable_TextChanged);
            // 
            // _lbParameter
            // 
            resources.ApplyResources(this._lbParameter, "_lbParameter");
            this._lbParameter.Name = "_lbParameter";
            // 
            // _tbParameter
            // 
            resources.ApplyResources(this._tbParameter, "_tbParameter");
            this._tbParameter.Name = "_tbParameter";
            this._tbParameter.TextChanged += new System.EventHandler(this._tbParameter_TextChanged);
            // 
            // ExecuteDetailView
            // 
            this.Controls.Add(this._tbParameter);
            this.Controls.Add(this._lbParameter);
            this.Controls.Add(this._btSelectExecutable);
            this.Controls.Add(this._lbExecutable);
            this.Controls.Add(this._tbExecutable);
            resources.ApplyResources(this, "$this");
            this.Name = "ExecuteDetailView";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region trigger for changing text in textboxes

        private void _tbExecutable_TextChanged(object sender, EventArgs e)
        {
            // Only user typing is forwarded; text set through ExecutableChanged is filtered out
            // here.
            if (!_bFromController)
            {
                _alarmClassObjectEditorViewListener.ExecutableChanged(_tbExecutable.Text);
            }
        }

        private void _tbParameter_TextChanged(object sender, EventArgs e)
        {
            if (!_bFromController)
            {
                _alarmClassObjectEditorViewListener.ParametersChanged(_tbParameter.Text);
            }
        }

        #endregion

        /// <summary>
        /// Passes this view to the listener; the button itself does not change the text box.
        /// </summary>
        private void _btSelectExecutable_Click(object sender, EventArgs e)
        {
            _alarmClassObjectEditorViewListener.SelectExecutable(this);
        }

        #region Methodes used by the controller to synchronice the view

        internal void ExecutableChanged(string stExecutable)
        {
            // The flag is raised before assigning Text because TextBox raises TextChanged
            // synchronously during the assignment when the text differs. The finally block resets
            // it even on an exception, so later user edits are still forwarded.
            _bFromController = true;
            try
            {
                _tbExecutable.Text = stExecutable;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>
        /// The same guarded write as ExecutableChanged, applied to the parameter box, so
        /// _tbParameter_TextChanged stays silent.
        /// </summary>
        public void ParametersChanged(string stParameters)
        {
            _bFromController = true;
            try
            {
                _tbParameter.Text = stParameters;
            }
            finally
            {
                _bFromController = false;
            }
        }

        #endregion

        private IAlarmClassObjectEditorViewListener _alarmClassObjectEditorViewListener;
        /// <summary>
        /// True only while the controller is writing into a text box; both TextChanged handlers
        /// check it.
        /// </summary>
        private bool _bFromController;
        private ToolTip _toolTip;
        private Button _btSelectExecutable;
        private Label _lbExecutable;
        private TextBox _tbExecutable;
        private Label _lbParameter;
        private TextBox _tbParameter;
        private IContainer components;
    }
}
