/*
 * Shows a fixed dialog with a progress bar that ShowProgress moves to a current count out of a
 * total, marshalling calls from other threads onto the form's thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.VisualStylesEditor
{
	public class SplashForm : Form
	{
		private IContainer components;
		private Label _label1;
		private ProgressBar _progressBar;

		public SplashForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		
		internal void ShowProgress(PELTELOR.ElreVia.Core.Components.PlugInName plugInName, Guid typeGuid, int nCurrent, int nTotal)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new PELTELOR.ElreVia.Core.Components.CreateSystemInstancesCallback(this.ShowProgress), new object[] { plugInName, typeGuid, nCurrent, nTotal });
				return;
			}
			// Any exception while setting the bar, such as a current count above the total, is
			// swallowed; DoEvents lets the form repaint meanwhile.
			try
			{
				_progressBar.Minimum = 0;
				_progressBar.Maximum = nTotal;
				_progressBar.Value = nCurrent;
				Application.DoEvents();
			}
			catch
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SplashForm));
			_label1 = new Label();
			_progressBar = new ProgressBar();
			this.SuspendLayout();
			// 
			// _label1
			// 
			resources.ApplyResources(_label1, "_label1");
			_label1.Name = "_label1";
			// 
			// _progressBar
			// 
			resources.ApplyResources(_progressBar, "_progressBar");
			_progressBar.Name = "_progressBar";
			// 
			// SplashForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(_progressBar);
			this.Controls.Add(_label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SplashForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}
	}
}
