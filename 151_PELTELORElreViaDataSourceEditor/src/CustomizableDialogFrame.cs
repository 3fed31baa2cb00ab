/*
 * Hosts a caller-supplied control in a fixed-size dialog with OK and Cancel buttons, titled with
 * the given text. The constructor checks its arguments, builds the designer controls, then resizes
 * the form so the panel exactly fits the control while keeping the margin around it. When the
 * content implements IValidateableControl, a 200 ms timer re-runs its validation to enable or
 * disable OK, and the OK click validates once more before closing. The timer stops when the window
 * handle is destroyed, and Cancel closes through its own DialogResult.
 */
#define DEBUG
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.DataSourceEditor
{
    public partial class CustomizableDialogFrame : Form
    {
        /// <summary>
        /// The hosted content. AdaptToControl places it in the panel, and when it implements
        /// IValidateableControl the timer polls it and the OK click checks it.
        /// </summary>
        Control _controlToDisplay;
        /// <summary>
        /// Used as the window caption and as the caption of the validation message boxes.
        /// </summary>
        string _stTitle;
        System.ComponentModel.IContainer components;
        System.Windows.Forms.Panel _panelMain;
        System.Windows.Forms.Button _btnOk;
        System.Windows.Forms.Button _btnCancel;
        System.Windows.Forms.Timer _timerOkActive;

        public CustomizableDialogFrame(Control controlToDisplay, string stTitle)
        {
            if (controlToDisplay == null)
            {
                throw new ArgumentNullException("controlToDisplay");
            }
            if (stTitle == null)
            {
                throw new ArgumentNullException("stTitle");
            }

            _stTitle = stTitle;
            _controlToDisplay = controlToDisplay;

            // InitializeComponent must run first, because AdaptToControl needs the panel and the
            // form size that it sets up.
            InitializeComponent();
            AdaptToControl();

            // only enable "OK" button dynamically if the content supports it
            if (controlToDisplay is IValidateableControl)
            {
                _timerOkActive.Start();
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Stopping the timer here keeps Tick from validating content after the window behind
            // it is gone.
            _timerOkActive.Stop();
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// The dialog closes with OK only when the content validates; otherwise its message is
        /// shown and its failed control gets the focus. (The button carries no DialogResult: Mono
        /// closes a modal form as soon as a button sets it, before this handler runs.)
        /// </summary>
        private void _btnOk_Click(object sender, EventArgs e)
        {
            IValidateableControl validateable = _controlToDisplay as IValidateableControl;
            if (validateable == null)
            {
                // Content without validation closes with OK at once.
                DialogResult = DialogResult.OK;
                return;
            }
            string stMessage = null;
            Control failedControl = null;
            if (!validateable.Validate(ref stMessage, ref failedControl))
            {
                // None keeps the form open so the user can correct the input.
                DialogResult = DialogResult.None;
                if (!string.IsNullOrEmpty(stMessage))
                    MessageBox.Show(this, stMessage, _stTitle);
                if (failedControl != null)
                    failedControl.Focus();
            }
            else
                DialogResult = DialogResult.OK;
        }

        /// <summary>OK is enabled while the content validates.</summary>
        private void _timerOkActive_Tick(object sender, EventArgs e)
        {
            string stMessage = null;
            Control failedControl = null;
            // The cast holds because the timer is started only for content that implements
            // IValidateableControl. The message and failed control are ignored here; only the
            // result matters.
            _btnOk.Enabled = ((IValidateableControl)_controlToDisplay).Validate(ref stMessage, ref failedControl);
        }

        void AdaptToControl()
        {
            try
            {
                SuspendLayout();

                _panelMain.Controls.Clear();  // just in case AdaptToControl has been called twice
                _panelMain.Controls.Add(_controlToDisplay);

                // This keeps the margin around the panel. For a 400x300 client and a 380x240 panel
                // the difference is 20x60, so a 500x200 control gives a 520x260 client and a
                // 500x200 panel.
                Size differenceClientDialog = ClientSize - _panelMain.Size;
                ClientSize = _controlToDisplay.Size + differenceClientDialog;
                _panelMain.Size = _controlToDisplay.Size;

                Text = _stTitle;
            }
            finally
            {
                ResumeLayout();
            }
        }
        
        /// <summary>
        /// Cleans up all used resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    // components owns the timer, so disposing it also disposes the timer.
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomizableDialogFrame));
            this._panelMain = new System.Windows.Forms.Panel();
            this._btnOk = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this._timerOkActive = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // _panelMain
            // 
            resources.ApplyResources(this._panelMain, "_panelMain");
            this._panelMain.Name = "_panelMain";
            // 
            // _btnOk
            // 
            resources.ApplyResources(this._btnOk, "_btnOk");
            this._btnOk.Name = "_btnOk";
            this._btnOk.UseVisualStyleBackColor = true;
            this._btnOk.Click += new System.EventHandler(this._btnOk_Click);
            // 
            // _btnCancel
            // 
            resources.ApplyResources(this._btnCancel, "_btnCancel");
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // _timerOkActive
            // 
            this._timerOkActive.Interval = 200;
            this._timerOkActive.Tick += new System.EventHandler(this._timerOkActive_Tick);
            // 
            // CustomizableDialogFrame
            // 
            this.AcceptButton = this._btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnOk);
            this.Controls.Add(this._panelMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomizableDialogFrame";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }
        #endregion
    }
}
