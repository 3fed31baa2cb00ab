/*
 * Two Windows Forms dialogs used around startup. SelectProfileDialog lists the profile names from
 * ComponentManager.Singleton, preselects the first one and exposes the choice through Profile
 * after Continue is clicked. SplashForm is a borderless window that shows a profile name, the
 * current job and a progress bar, all set through SetStatusInfo, which may be called from any
 * thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Main.Properties;

namespace PELTELOR.ElreVia.Main
{
	#region SelectProfileDialog
	
	[AssociatedOnlineHelpTopic("core.Frame.Overview.chm::/profile.htm")]
	class SelectProfileDialog : Form
	{
		public SelectProfileDialog()
		{										
			InitializeComponent();

			// hole Liste der Profile
			ComponentManager compManager = ComponentManager.Singleton;
			string[] profiles = compManager.ProfileList.GetProfiles();

			// fülle Liste der Profile in Combobox
			for (int i = 0; i < profiles.Length; i++)
			{
				_profileComboBox.Items.Add(profiles[i]);
			}

			// With an empty profile list nothing is selected, so Continue leaves Profile null.
			if (profiles.Length > 0)
			{
				// Item vorselektieren (default)
				_profileComboBox.SelectedIndex = 0;
			}
		}

		
		#region Public-Methoden/-Properties
		public string Profile
		{
			get { return _stProfile; }

			// Setting a name before the dialog is shown selects it in the list in place of the
			// first entry, while null keeps the current selection.
			set
			{
				_stProfile = value;
				if (_stProfile != null)
				{
					// selektiere Profil in Combobox
					_profileComboBox.SelectedItem = _stProfile;
				}
			}
		}
		#endregion


		#region Überschriebene Methoden
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Private-Methoden

		#region Initialisierung
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectProfileDialog));
			this._profileLabel = new System.Windows.Forms.Label();
			this._profileComboBox = new System.Windows.Forms.ComboBox();
			this._pictureBox = new System.Windows.Forms.PictureBox();
			this._exitButton = new System.Windows.Forms.Button();
			this._continueButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _profileLabel
			// 
			resources.ApplyResources(this._profileLabel, "_profileLabel");
			this._profileLabel.Name = "_profileLabel";
			// 
			// _profileComboBox
			// 
			this._profileComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._profileComboBox, "_profileComboBox");
			this._profileComboBox.Name = "_profileComboBox";
			// 
			// _pictureBox
			// 
			this._pictureBox.Image = global::PELTELOR.ElreVia.Main.Properties.Resources.ELREVIA;
			resources.ApplyResources(this._pictureBox, "_pictureBox");
			this._pictureBox.Name = "_pictureBox";
			this._pictureBox.TabStop = false;
			// 
			// _exitButton
			// 
			this._exitButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._exitButton, "_exitButton");
			this._exitButton.Name = "_exitButton";
			// 
			// _continueButton
			// 
			this._continueButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._continueButton, "_continueButton");
			this._continueButton.Name = "_continueButton";
			this._continueButton.Click += new System.EventHandler(this.OnContinueButtonClick);
			// 
			// SelectProfileDialog
			// 
			this.AcceptButton = this._continueButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._exitButton;
			this.Controls.Add(this._continueButton);
			this.Controls.Add(this._exitButton);
			this.Controls.Add(this._pictureBox);
			this.Controls.Add(this._profileComboBox);
			this.Controls.Add(this._profileLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectProfileDialog";
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		#region Event-Handler
		private void OnContinueButtonClick(object sender, EventArgs e)
		{
			// Only Continue copies the selection, so Cancel leaves Profile at its earlier value,
			// such as one given to the setter.
			_stProfile = (string) _profileComboBox.SelectedItem;
		}
		#endregion

		#endregion


		#region Private-Attribute

		private string _stProfile;

		private Label _profileLabel;
		private ComboBox _profileComboBox;
		private PictureBox _pictureBox;
		private Button _exitButton;
		private Button _continueButton;

		private System.ComponentModel.Container components = null;
		#endregion
	}
	#endregion

	#region SplashFrame
	class SplashForm : Form
	{
		public SplashForm()
		{													
			InitializeComponent();											
		}

		#region Public-Methoden
		/// <summary>
		/// The values go into fields because PropertiesChanged takes no arguments and reads them
		/// from there, also when it is re-invoked on the UI thread.
		/// </summary>
		public void SetStatusInfo(string stProfile, string stCurrentJob, int nCompletedJobs, int nTotalJobs)
		{
			_stProfile = stProfile;
			_stCurrentJob = stCurrentJob;
			_nCompletedJobs = nCompletedJobs;
			_nTotalJobs = nTotalJobs;

			PropertiesChanged();
		}
		#endregion

		#region Überschriebene Methoden
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;

				// add dropshadow on windows NT/XP
				createParams.ClassStyle |= 0x20000; // CS_DROPSHADOW;

				return createParams;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Raises and focuses the splash so it shows in front of other windows.
			Activate();
			Select();
			BringToFront();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion


		#region Private-Methoden
		private void PropertiesChanged()
		{
			// Invoke blocks the caller until this same method has run on the form's thread, where
			// the else branch updates the controls.
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(PropertiesChanged));
			}
			else
			{
				_profileLabel.Text = _stProfile;
				_currentJobLabel.Text = _stCurrentJob;
				_progressBar.Minimum = 0;
				// Maximum is set before Value so that Value is checked against the new range. For
				// example, 2 of 5 jobs fills two fifths of the bar, while nCompletedJobs below 0
				// or above nTotalJobs makes ProgressBar throw.
				_progressBar.Maximum = _nTotalJobs;
				_progressBar.Value = _nCompletedJobs;
			}
		}
		#endregion


		#region Initialisierung
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashForm));
			this._profileLabel = new System.Windows.Forms.Label();
			this._currentJobLabel = new System.Windows.Forms.Label();
			this._progressBar = new System.Windows.Forms.ProgressBar();
			this._panel = new System.Windows.Forms.Panel();
			this._pictureBox = new System.Windows.Forms.PictureBox();
			this._panel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _profileLabel
			// 
			this._profileLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this._profileLabel, "_profileLabel");
			this._profileLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this._profileLabel.Name = "_profileLabel";
			// 
			// _currentJobLabel
			// 
			this._currentJobLabel.BackColor = System.Drawing.Color.Transparent;
			this._currentJobLabel.ForeColor = System.Drawing.Color.DarkGray;
			resources.ApplyResources(this._currentJobLabel, "_currentJobLabel");
			this._currentJobLabel.Name = "_currentJobLabel";
			// 
			// _progressBar
			// 
			resources.ApplyResources(this._progressBar, "_progressBar");
			this._progressBar.Name = "_progressBar";
			// 
			// _panel
			// 
			this._panel.BackColor = System.Drawing.Color.White;
			this._panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._panel.Controls.Add(this._pictureBox);
			this._panel.Controls.Add(this._profileLabel);
			this._panel.Controls.Add(this._currentJobLabel);
			this._panel.Controls.Add(this._progressBar);
			resources.ApplyResources(this._panel, "_panel");
			this._panel.Name = "_panel";
			// 
			// _pictureBox
			// 
			resources.ApplyResources(this._pictureBox, "_pictureBox");
			this._pictureBox.Name = "_pictureBox";
			this._pictureBox.TabStop = false;
			// 
			// SplashForm
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.Black;
			this.Controls.Add(this._panel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "SplashForm";
			this._panel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Private-Attribute
		private string _stProfile;
		private string _stCurrentJob;
		private int _nCompletedJobs;
		private int _nTotalJobs;

		private Label _profileLabel;
		private Label _currentJobLabel;
		private ProgressBar _progressBar;
		private Panel _panel;
		private PictureBox _pictureBox;

		private System.ComponentModel.Container components = null;
		#endregion
	}
	#endregion
}
