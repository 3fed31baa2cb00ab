/*
 * Collects the settings for a project compare: the other project comes either from a project file
 * on disk or from a source-control host, port and folder, plus three ignore options. On load the
 * controls are filled from OptionsHelper and the source-control system instance, with the primary
 * project's path as the fallback file. The two radio buttons drive UpdateControlStates so only the
 * chosen source's inputs are enabled. The OK handler validates the chosen source, writes the
 * choices back to OptionsHelper and only then sets DialogResult.OK; callers read the outcome
 * through the internal properties.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ProjectCompare.Properties;
using PELTELOR.ElreVia.SourceControl;

namespace PELTELOR.ElreVia.ProjectCompare
{
	[AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/project_compare.htm")]
	public partial class ProjectCompareDialog : Form
	{
		public ProjectCompareDialog()
		{
			InitializeComponent();
		}

		internal bool ProjectOnDisk
		{
			get
			{
				return _projectOnDiskRadioButton.Checked;
			}
		}

		internal string FileLocation
		{
			get
			{
				return _projectOnDiskTextBox.Text;
			}
		}

		internal string SCHost
		{
			get
			{
				return _hostTextBox.Text;
			}
		}

		/// <summary>
		/// Unlike the check in the OK handler, this throws a FormatException on non-numeric text
		/// instead of yielding 0.
		/// </summary>
		internal int SCPort
		{
			get
			{
				return Int32.Parse(_portTextBox.Text);
			}
		}

		internal string SCLocation
		{
			get
			{
				return _locationTextBox.Text;
			}
		}

		internal bool IgnoreWhitespace
		{
			get
			{
				return _ignoreWhitespaceCheckBox.Checked;
			}
		}

		internal bool IgnoreComments
		{
			get
			{
				return _ignoreCommentsCheckBox.Checked;
			}
		}

		internal bool IgnoreProperties
		{
			get
			{
				return _ignorePropertiesCheckBox.Checked;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// The radio buttons are set below; a change to Checked fires the CheckedChanged
			// handlers, which call this again.
			UpdateControlStates();

			_projectOnDiskRadioButton.Checked = OptionsHelper.ProjectOnDisk;
			_projectInSourceControlRadioButton.Checked = !OptionsHelper.ProjectOnDisk;

			_projectOnDiskTextBox.Text = OptionsHelper.FileLocation;
            // When no earlier file location is stored, an empty value is replaced by the primary
            // project's path.
            if (String.IsNullOrEmpty(_projectOnDiskTextBox.Text))
            {
                _projectOnDiskTextBox.Text = SystemInstances.Engine.Projects.PrimaryProject.Path;
            }

			ISourceControl sourceControl = SourceControl;
			// Without a usable source-control instance, the disk option is forced on and the
			// source-control option is disabled, so OK validates the disk path.
			if (sourceControl != null)
			{
				_hostTextBox.Text = sourceControl.Host;
				_portTextBox.Text = sourceControl.Port.ToString(System.Globalization.CultureInfo.InvariantCulture);
				_locationTextBox.Text = sourceControl.Location;
			}
			else
			{
				_projectOnDiskRadioButton.Checked = true;
				_projectInSourceControlRadioButton.Enabled = false;
			}

			_ignoreWhitespaceCheckBox.Checked = OptionsHelper.IgnoreWhitespace;
			_ignoreCommentsCheckBox.Checked = OptionsHelper.IgnoreComments;
			_ignorePropertiesCheckBox.Checked = OptionsHelper.IgnoreProperties;
		}

		/// <summary>
		/// Each group of inputs is enabled only while its own radio button is checked; the labels
		/// follow the source-control choice too.
		/// </summary>
		private void UpdateControlStates()
		{
			_projectOnDiskTextBox.Enabled = _projectOnDiskRadioButton.Checked;
			_projectOnDiskButton.Enabled = _projectOnDiskRadioButton.Checked;
			_hostLabel.Enabled = _projectInSourceControlRadioButton.Checked;
			_portLabel.Enabled = _projectInSourceControlRadioButton.Checked;
			_locationLabel.Enabled = _projectInSourceControlRadioButton.Checked;
			_hostTextBox.Enabled = _projectInSourceControlRadioButton.Checked;
			_portTextBox.Enabled = _projectInSourceControlRadioButton.Checked;
			_locationTextBox.Enabled = _projectInSourceControlRadioButton.Checked;
			_locationButton.Enabled = _projectInSourceControlRadioButton.Checked;
		}

		private void _projectOnDiskRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		private void _projectInSourceControlRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		private void _projectOnDiskButton_Click(object sender, EventArgs e)
		{
			try
			{
				// FileInfo throws on an empty or malformed path; the empty catch keeps the
				// picker's previous file name so the picker still opens.
				_selectProjectOnDiskDialog.FileName = new FileInfo(_projectOnDiskTextBox.Text).FullName;
			}
			catch
			{
			}
			if (_selectProjectOnDiskDialog.ShowDialog(this) == DialogResult.OK)
			{
				_projectOnDiskTextBox.Text = _selectProjectOnDiskDialog.FileName;
			}
		}

		private void _locationButton_Click(object sender, EventArgs e)
		{
			ISourceControl3 sourceControl = SourceControl;
			Debug.Assert(!(sourceControl == null));

			int port;
			// TryParse leaves port at 0 for non-numeric text, and that 0 is passed to
			// SelectLocation with the trimmed host and location; a null result leaves the field
			// unchanged.
			Int32.TryParse(_portTextBox.Text, out port);
			string location = sourceControl.SelectLocation(this, _hostTextBox.Text.Trim(), port, _locationTextBox.Text.Trim());
			if (location != null)
			{
				_locationTextBox.Text = location;
			}
		}

		/// <summary>
		/// Yields null when no source-control system instance is registered, or when the registered
		/// one does not implement ISourceControl3 because of the as cast.
		/// </summary>
		private static ISourceControl3 SourceControl
		{
			get
			{
				if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ISourceControl).FullName))
				{
					return ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ISourceControl).FullName) as ISourceControl3;
				}
				return null;
			}
		}

		private void _okButton_Click(object sender, EventArgs e)
		{
			// Checks run in order and stop at the first failure, which shows an error and focuses
			// the offending field.
			if (_projectOnDiskRadioButton.Checked)
			{
				if (_projectOnDiskTextBox.Text.Trim().Length == 0)
				{
					SystemInstances.Engine.MessageService.Error(Resources.ProjectLocationRequired);
					_projectOnDiskTextBox.Focus();
					// The dialog stays open after a failed check: the OK button carries no
					// DialogResult (Mono closes a modal form as soon as a button sets it, before this
					// handler runs); the handler sets OK at the end.
					this.DialogResult = DialogResult.None;
					return;
				}

				bool exists = false;
				try
				{
					// Any exception while probing the path counts as the file not existing.
					exists = File.Exists(_projectOnDiskTextBox.Text);
				}
				catch
				{
				}
				if (!exists)
				{
					SystemInstances.Engine.MessageService.Error(String.Format(Resources.ProjectDoesNotExist, _projectOnDiskTextBox.Text));
					_projectOnDiskTextBox.Focus();
					this.DialogResult = DialogResult.None;
					return;
				}
			}
			else
			{
				if (_hostTextBox.Text.Trim().Length == 0)
				{
					SystemInstances.Engine.MessageService.Error(Resources.HostRequired);
					_hostTextBox.Focus();
					this.DialogResult = DialogResult.None;
					return;
				}
				if (_portTextBox.Text.Trim().Length == 0)
				{
					SystemInstances.Engine.MessageService.Error(Resources.PortRequired);
					_portTextBox.Focus();
					this.DialogResult = DialogResult.None;
					return;
				}
				Int32 port;
				Int32.TryParse(_portTextBox.Text, out port);
				// TryParse yields 0 for non-numeric or out-of-range text, so "abc", "99999999999"
				// and "0" are all rejected here, while a negative number such as "-5" passes.
				if (port == 0)
				{
					SystemInstances.Engine.MessageService.Error(string.Format(Resources.PortInvalid, _portTextBox.Text));
					_portTextBox.Focus();
					this.DialogResult = DialogResult.None;
					return;
				}
				if (_locationTextBox.Text.Trim().Length == 0)
				{
					SystemInstances.Engine.MessageService.Error(Resources.SCLocationRequired);
					_locationTextBox.Focus();
					this.DialogResult = DialogResult.None;
					return;
				}
				
                try
				{
					// The wait cursor covers the project lookup, and the finally block restores
					// the default cursor on every exit, including the early returns.
					this.Cursor = Cursors.WaitCursor;
					if (!((ISourceControl)SourceControl).DoesFolderContainProject(_hostTextBox.Text.Trim(), port, _locationTextBox.Text.Trim()))
					{
						SystemInstances.Engine.MessageService.Error(String.Format(Resources.SCLocationDoesNotExist, _locationTextBox.Text));
						_locationTextBox.Focus();
						this.DialogResult = DialogResult.None;
						return;
					}
				}
				catch (Exception ex)
				{
					// An exception from the lookup is shown by its message and keeps the dialog
					// open, like a failed check.
					SystemInstances.Engine.MessageService.Error(ex.Message);
					_locationTextBox.Focus();
					this.DialogResult = DialogResult.None;
					return;
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}

			// Options are saved only after every check passes; FileLocation is written only for
			// the disk choice, so a stored path survives a source-control compare.
			OptionsHelper.ProjectOnDisk = _projectOnDiskRadioButton.Checked;
			if (_projectOnDiskRadioButton.Checked)
			{
				OptionsHelper.FileLocation = _projectOnDiskTextBox.Text;
			}
			OptionsHelper.IgnoreWhitespace = _ignoreWhitespaceCheckBox.Checked;
			OptionsHelper.IgnoreComments = _ignoreCommentsCheckBox.Checked;
			OptionsHelper.IgnoreProperties = _ignorePropertiesCheckBox.Checked;	
			this.DialogResult = DialogResult.OK;
		}
	}
}
