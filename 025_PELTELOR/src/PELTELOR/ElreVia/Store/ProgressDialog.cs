using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Store
{
	/// <summary>
	/// Shows the progress of a store download; Canceled turns true once the user cancels it.
	/// </summary>
	internal class ProgressDialog : Form
	{
		private readonly ProgressBar _progressBar = new ProgressBar();
		private readonly Button _cancelButton = new Button();
		private bool _bCanceled;

		public ProgressDialog()
		{
			Text = Strings.Store;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(320, 72);
			_progressBar.SetBounds(12, 12, 296, 20);
			_cancelButton.SetBounds(233, 40, 75, 23);
			_cancelButton.Text = Strings.Cancel;
			_cancelButton.Click += delegate { _bCanceled = true; };
			Controls.Add(_progressBar);
			Controls.Add(_cancelButton);
		}

		public bool Canceled
		{
			get { return _bCanceled; }
		}

		/// <summary>
		/// Shows value of maxValue and handles the pending clicks (the download loop runs on the UI thread).
		/// </summary>
		public void UpdateProgress(int value, int maxValue)
		{
			_progressBar.Maximum = maxValue;
			_progressBar.Value = Math.Max(0, Math.Min(value, maxValue));
			Application.DoEvents();
		}
	}
}
