/*
 * Modal dialog for choosing an output directory and whether to generate the M4 interface file, the
 * C stub file, or both. The caller calls Initialize before showing the dialog to seed private
 * fields, which OnLoad copies into the controls. Every edit to the text box or either check box
 * re-evaluates whether OK is enabled. Clicking OK copies the control values back into the fields,
 * which the read-only properties expose.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.BuildCommands
{
	[AssociatedOnlineHelpTopic("core.BuildCommands.Build.chm::/generate_runtime_system_files.htm")]
	public partial class GenerateRtsFilesDialog : Form
	{
		#region Construction
		public GenerateRtsFilesDialog()
		{
			InitializeComponent();
		}

		#endregion

		#region Public functions and properties

		public void Initialize(string stInitalDirectory, bool bGenerateM4, bool bGenerateC)
		{
			Initialize(stInitalDirectory, bGenerateM4, bGenerateC, false);
		}

		public void Initialize(string stInitalDirectory, bool bGenerateM4, bool bGenerateC, bool bUseCAAGuidelines)
		{
			_stDirectory = stInitalDirectory;
			_bGenerateM4 = bGenerateM4;
			_bGenerateC = bGenerateC;
		}

		public string Directory
		{
			get
			{
				return _stDirectory;
			}
		}

		public bool GenerateM4
		{
			get
			{
				return _bGenerateM4;
			}
		}

		public bool GenerateC
		{
			get
			{
				return _bGenerateC;
			}
		}

		#endregion

		#region Private functions and events

		/// <summary>
		/// Controls are filled here rather than in Initialize, so Initialize must run before the
		/// form loads.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			_outputDirectoryTextBox.Text = _stDirectory;
			_m4InterfaceFileCheckBox.Checked = _bGenerateM4;
			_cStubFileCheckBox.Checked = _bGenerateC;
			UpdateControlStates();
		}

		private void UpdateControlStates()
		{
			// For example, a directory of "   " with both boxes checked keeps OK disabled.
			_okButton.Enabled = ((_outputDirectoryTextBox.Text.Trim().Length > 0) && (_m4InterfaceFileCheckBox.Checked || _cStubFileCheckBox.Checked));
		}

		private void _outputDirectoryTextBox_TextChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _m4InterfaceFileCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _cStubFileCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateControlStates();
		}

		private void _outputDirectoryButton_Click(object sender, System.EventArgs e)
		{
			// Starts the browser at the path currently typed, if any.
			_folderBrowserDialog.SelectedPath = _outputDirectoryTextBox.Text;
			if (_folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
			{
				// Setting Text raises TextChanged, which refreshes the OK state.
				_outputDirectoryTextBox.Text = _folderBrowserDialog.SelectedPath;
			}
		}

		/// <summary>
		/// Fields change only here, so after Cancel the properties still return the values passed
		/// to Initialize.
		/// </summary>
		private void _okButton_Click(object sender, System.EventArgs e)
		{
			_stDirectory = _outputDirectoryTextBox.Text;
			_bGenerateM4 = _m4InterfaceFileCheckBox.Checked;
			_bGenerateC = _cStubFileCheckBox.Checked;
		}

		private string _stDirectory;
		private bool _bGenerateM4;
		private bool _bGenerateC;

		#endregion
	}
}
