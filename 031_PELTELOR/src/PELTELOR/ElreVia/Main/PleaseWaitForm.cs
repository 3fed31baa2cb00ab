/*
 * Shows a small topmost window with a wait cursor. A Windows Forms timer swaps the picture every
 * 250 ms, cycling the eight icons in about two seconds. Ticks are raised only while the thread
 * pumps messages.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Main
{
    /// <summary>
    /// The "please wait" window of the start, shown while the component manager is set up. It turns
    /// the spinner images Spin0..Spin7 of the resources while the start's thread pumps messages.
    /// </summary>
    class PleaseWaitForm : Form
    {
        /// <summary>
        /// Static, so the icons are loaded once and shared by every instance.
        /// </summary>
        private static readonly Icon[] SPIN = new Icon[]
        {
            Properties.Resources.Spin0, Properties.Resources.Spin1, Properties.Resources.Spin2, Properties.Resources.Spin3,
            Properties.Resources.Spin4, Properties.Resources.Spin5, Properties.Resources.Spin6, Properties.Resources.Spin7
        };

        private readonly PictureBox _pictureBox = new PictureBox();
        private readonly Label _label = new Label();
        private readonly Timer _timer = new Timer();
        private int _nImage;

        public PleaseWaitForm()
        {
            Text = Application.ProductName;
            ClientSize = new Size(260, 60);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            Cursor = Cursors.WaitCursor;
            _pictureBox.SetBounds(12, 14, 32, 32);
            _label.SetBounds(56, 22, 190, 20);
            _label.Text = "Please wait...";
            Controls.Add(_pictureBox);
            Controls.Add(_label);
            _timer.Interval = 250;
            _timer.Tick += OnTimerTick;
            _timer.Enabled = true;
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // The picture box stays empty until the first tick, 250 ms after construction.
            _pictureBox.Image = SPIN[_nImage].ToBitmap();
            // Wraps around, for example 7 + 1 = 8, 8 % 8 = 0.
            _nImage = (_nImage + 1) % SPIN.Length;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the timer stops the ticks, so no tick touches disposed controls.
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
