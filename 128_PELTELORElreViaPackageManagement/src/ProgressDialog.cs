/*
 * Shows update information and lets the user download one file while following its progress, with
 * an option to cancel. The state starts as CANCEL, switches to DOWNLOAD when the start button is
 * pressed, and returns to CANCEL through the cancel link or Cancel; Canceled reports this state.
 * The download runs inside the start button's click handler, which hands the URL and the dialog
 * itself to DownloadManager. UpdateProgress pumps window messages so the dialog repaints and the
 * cancel link stays clickable meanwhile.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI.Properties;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	/// <summary>
	/// Dialog that shows update information and the progress of a download.
	/// </summary>
	public class ProgressDialog : System.Windows.Forms.Form
	{
		public enum DialogState
		{
			DOWNLOAD,
			CANCEL,
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ProgressBar	_progressBar;
		private System.Windows.Forms.Panel panel1;
		private Uri	_url;
		/// <summary>
		/// Starts as CANCEL, so Canceled is true before any download begins.
		/// </summary>
		private DialogState	_state = DialogState.CANCEL;
		private System.Windows.Forms.Label _downloadStatus;
		private System.Windows.Forms.LinkLabel _cancelLabel;
		private System.Windows.Forms.GroupBox _downloadBox;
		private System.Windows.Forms.Button _startDownloadButton;
		private System.Windows.Forms.Button _closeButton;
		private System.Windows.Forms.GroupBox _updateInfoBox;
		private System.Windows.Forms.RichTextBox _richTextBox;

		public ProgressDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Pumps pending messages and repaints so the dialog is drawn right after construction.
			Application.DoEvents();
			this.Refresh();
		}

		#region Software Updates
		/// <summary>
		/// Download a file.
		/// </summary>
		/// <param name="url">The file url.</param>
		/// <param name="infoText">The update information to display.</param>
		public ProgressDialog(Uri url, string infoText)
			: this()
		{
			_url = url;
			// A null or empty text keeps whatever the designer resources put into the text box.
			if (!string.IsNullOrEmpty(infoText))
			{
				_richTextBox.Text = infoText;
			}
			_downloadStatus.Text = Resources.DownloadIdle;
			// The cancel link stays disabled until a download starts.
			_cancelLabel.Enabled = false;
		}

		/// <summary>
		/// Callback for the download.
		/// </summary>
		/// <param name="value">Received bytes.</param>
		/// <param name="maxValue">Overall bytes.</param>
		public void UpdateProgress(int value, int maxValue)
		{
			// Maximum is set before Value, and value must lie between 0 and maxValue or the
			// ProgressBar setter throws ArgumentOutOfRangeException. For example, 512 of 2048
			// bytes fills a quarter of the bar.
			_progressBar.Maximum = maxValue;
			_progressBar.Minimum = 0;
			_progressBar.Value = value;
			Application.DoEvents();
		}

		/// <summary>
		/// Cancels the download.
		/// </summary>
		public void Cancel()
		{
			_closeButton.Enabled = true;
			_cancelLabel.Enabled = false;
			// Only the controls and the state change here; DownloadManager is not called.
			_state = DialogState.CANCEL;
			_downloadStatus.Text = Resources.DownloadCanceled;
		}

		/// <summary>
		/// Indicates that the download has been cancelled.
		/// </summary>
		public bool Canceled
		{
			get
			{
				return DialogState.CANCEL == _state;
			}
		}

		private void _cancelLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Cancel();
		}

		private void _startDownloadButton_Click(object sender, EventArgs e)
		{
			_cancelLabel.Enabled = true;
			// Close and start are disabled so the form cannot be closed, or a second download
			// started, while Download runs.
			_closeButton.Enabled = false;
			_startDownloadButton.Enabled = false;
			_downloadStatus.Text = Resources.DownloadInProgress;
			_state = DialogState.DOWNLOAD;
			try
			{
				DownloadManager.Instance().Download(_url, this);
			}
			finally
			{
				// Download may return after the form has been disposed, so the button is touched
				// only if the form still exists.
				if (!IsDisposed)
				{
					_startDownloadButton.Enabled = true;
				}
			}
		}

		private void _closeButton_Click(object sender, EventArgs e)
		{
			// The button also carries DialogResult.Cancel, so a modal caller sees Cancel.
			Dispose();
		}

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressDialog));
			this._progressBar = new System.Windows.Forms.ProgressBar();
			this.panel1 = new System.Windows.Forms.Panel();
			this._updateInfoBox = new System.Windows.Forms.GroupBox();
			this._richTextBox = new System.Windows.Forms.RichTextBox();
			this._downloadBox = new System.Windows.Forms.GroupBox();
			this._downloadStatus = new System.Windows.Forms.Label();
			this._cancelLabel = new System.Windows.Forms.LinkLabel();
			this._startDownloadButton = new System.Windows.Forms.Button();
			this._closeButton = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this._updateInfoBox.SuspendLayout();
			this._downloadBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _progressBar
			// 
			resources.ApplyResources(this._progressBar, "_progressBar");
			this._progressBar.Name = "_progressBar";
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this._updateInfoBox);
			this.panel1.Controls.Add(this._downloadBox);
			this.panel1.Controls.Add(this._startDownloadButton);
			this.panel1.Controls.Add(this._closeButton);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// _updateInfoBox
			// 
			this._updateInfoBox.Controls.Add(this._richTextBox);
			resources.ApplyResources(this._updateInfoBox, "_updateInfoBox");
			this._updateInfoBox.Name = "_updateInfoBox";
			this._updateInfoBox.TabStop = false;
			// 
			// _richTextBox
			// 
			this._richTextBox.BackColor = System.Drawing.Color.White;
			this._richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._richTextBox.ForeColor = System.Drawing.Color.Black;
			resources.ApplyResources(this._richTextBox, "_richTextBox");
			this._richTextBox.Name = "_richTextBox";
			this._richTextBox.ReadOnly = true;
			// 
			// _downloadBox
			// 
			this._downloadBox.Controls.Add(this._downloadStatus);
			this._downloadBox.Controls.Add(this._progressBar);
			this._downloadBox.Controls.Add(this._cancelLabel);
			resources.ApplyResources(this._downloadBox, "_downloadBox");
			this._downloadBox.Name = "_downloadBox";
			this._downloadBox.TabStop = false;
			// 
			// _downloadStatus
			// 
			resources.ApplyResources(this._downloadStatus, "_downloadStatus");
			this._downloadStatus.Name = "_downloadStatus";
			// 
			// _cancelLabel
			// 
			resources.ApplyResources(this._cancelLabel, "_cancelLabel");
			this._cancelLabel.Name = "_cancelLabel";
			this._cancelLabel.TabStop = true;
			this._cancelLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._cancelLabel_LinkClicked);
			// 
			// _startDownloadButton
			// 
			resources.ApplyResources(this._startDownloadButton, "_startDownloadButton");
			this._startDownloadButton.Name = "_startDownloadButton";
			this._startDownloadButton.UseVisualStyleBackColor = true;
			this._startDownloadButton.Click += new System.EventHandler(this._startDownloadButton_Click);
			// 
			// _closeButton
			// 
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.Name = "_closeButton";
			this._closeButton.UseVisualStyleBackColor = true;
			this._closeButton.Click += new System.EventHandler(this._closeButton_Click);
			// 
			// ProgressDialog
			// 
			this.AcceptButton = this._startDownloadButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._closeButton;
			this.ControlBox = false;
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MinimizeBox = false;
			this.Name = "ProgressDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.panel1.ResumeLayout(false);
			this._updateInfoBox.ResumeLayout(false);
			this._downloadBox.ResumeLayout(false);
			this._downloadBox.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
