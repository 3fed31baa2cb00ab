/*
 * Small topmost wait window that animates while the application initializes. A static constructor
 * builds eight animation frames once from icon resources. A designer-created timer, enabled from
 * the start with a 250 ms interval, calls OnTimerTick, which shows the next frame and wraps
 * around. Program shows the form while a worker thread creates the component manager and keeps
 * pumping messages with Application.DoEvents, so the timer ticks are processed.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

namespace PELTELOR.VisualStylesEditor
{
    /// <summary>
    /// Shows an animated "please wait" window.
    /// </summary>
    public class PleaseWaitForm : System.Windows.Forms.Form
    {
        #region PleaseWaitForm

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Default constructor
        /// </summary>
        public PleaseWaitForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad (e);
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PleaseWaitForm));
            this._label1 = new System.Windows.Forms.Label();
            this._label2 = new System.Windows.Forms.Label();
            this._pictureBox = new System.Windows.Forms.PictureBox();
            this._timer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _label1
            // 
            resources.ApplyResources(this._label1, "_label1");
            this._label1.Name = "_label1";
            // 
            // _label2
            // 
            resources.ApplyResources(this._label2, "_label2");
            this._label2.Name = "_label2";
            // 
            // _pictureBox
            // 
            resources.ApplyResources(this._pictureBox, "_pictureBox");
            this._pictureBox.Name = "_pictureBox";
            this._pictureBox.TabStop = false;
            // 
            // _timer
            // 
            this._timer.Enabled = true;
            this._timer.Interval = 250;
            this._timer.Tick += new System.EventHandler(this.OnTimerTick);
            // 
            // PleaseWaitForm
            // 
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this._pictureBox);
            this.Controls.Add(this._label2);
            this.Controls.Add(this._label1);
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PleaseWaitForm";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Label _label1;
        private System.Windows.Forms.Label _label2;
        private System.Windows.Forms.PictureBox _pictureBox;
        private System.Windows.Forms.Timer _timer;

        #region Images and flipping

        /// <summary>
        /// Shared by all instances and filled once by the static constructor.
        /// </summary>
        private static readonly Image[] IMAGES;
        /// <summary>
        /// Index of the frame to show on the next tick; starts at 0.
        /// </summary>
        private int _nImage;

        static PleaseWaitForm()
        {
            // Needed for the resource database to be created within message box application!!
            new ResourceManager(typeof (PleaseWaitForm));

            // Frames follow the resource numbering 0 to 7; OnTimerTick relies only on the array
            // length, so more frames need just a larger array.
            IMAGES = new Image[8];
            IMAGES[0] = Bitmap.FromHicon(Properties.Resources.PleaseWait0.Handle);
            IMAGES[1] = Bitmap.FromHicon(Properties.Resources.PleaseWait1.Handle);
            IMAGES[2] = Bitmap.FromHicon(Properties.Resources.PleaseWait2.Handle);
            IMAGES[3] = Bitmap.FromHicon(Properties.Resources.PleaseWait3.Handle);
            IMAGES[4] = Bitmap.FromHicon(Properties.Resources.PleaseWait4.Handle);
            IMAGES[5] = Bitmap.FromHicon(Properties.Resources.PleaseWait5.Handle);
            IMAGES[6] = Bitmap.FromHicon(Properties.Resources.PleaseWait6.Handle);
            IMAGES[7] = Bitmap.FromHicon(Properties.Resources.PleaseWait7.Handle);
        }

        private static Icon LoadIcon(Type assemblyType, string stIconName)
        {
            Assembly ass = Assembly.GetAssembly(assemblyType);
            Stream stream = ass.GetManifestResourceStream(stIconName);
            return new Icon(stream);
        }

        #endregion

        #region Image flipping

        // Shows the next image of IMAGES each time the timer ticks.

        private void OnTimerTick(object sender, EventArgs e)
        {
            // One frame per 250 ms tick, so a full cycle of eight frames takes two seconds; the
            // modulo wraps index 7 back to 0.
            _pictureBox.Image = IMAGES[_nImage];
            _nImage = (_nImage + 1) % IMAGES.Length;
        }

        #endregion
    }
}
