/*
 * Dialog form that edits a repository location's folder and name, and checks both against the
 * shared element repository's sources on every text change. Initialize must run before the form
 * loads. OnLoad copies the stored values into the text boxes and only then sets the loaded flag.
 * After that, every check writes the normalized values back into the fields that ReposLocation and
 * ReposName return.
 */
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Edits the location and name of one element repository location. OK is enabled only for an absolute
	/// location and a valid name that no other location already uses (the edited one may keep its own).
	/// The same dialog as the styles repository's (part 121) and the device repository's (part 154), over the
	/// element repository's locations.
	/// </summary>
	public class EditRepositoryLocationDialog : Form
	{
		public EditRepositoryLocationDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Call before showing. Null starts an empty new entry.
		/// </summary>
		public void Initialize(IRepositorySource repository)
		{
			// Because of the cast, a non-null source that is not a RepositorySource throws
			// InvalidCastException.
			_stLocation = repository != null ? ((RepositorySource)repository).RootFolder : string.Empty;
			_stName = repository != null ? repository.Name : string.Empty;
			_repository = repository;
		}

		public string ReposLocation { get { return _stLocation; } }
		public string ReposName { get { return _stName; } }

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			_locationTextBox.Text = _stLocation;
			_nameTextBox.Text = _stName;
			// Set only after filling the boxes, so their TextChanged events return early and the
			// next line validates once.
			_bLoaded = true;
			UpdateControlStates();
		}

		private void UpdateControlStates()
		{
			if (!_bLoaded)
				return;

			bool bIsAbsolutePath;
			// The fields are overwritten even when validation fails, so the properties always
			// return the last normalized input.
			_stLocation = Utilities.NormalizePath(_locationTextBox.Text, out bIsAbsolutePath);
			_stName = _nameTextBox.Text.Trim();

			bool bLocationValid = !string.IsNullOrEmpty(_stLocation) && bIsAbsolutePath;
			bool bNameValid = !string.IsNullOrEmpty(_stName) && Utilities.IsValidIdentifier(_stName);

			IRepositorySource repository1 = null;
			IRepositorySource repository2 = null;
			foreach (RepositorySource repository in Common.VisualElementRepository.Sources)
			{
				// Both paths go through the same normalization and compare case-insensitively.
				if (string.Compare(Utilities.NormalizePath(_stLocation), Utilities.NormalizePath(repository.RootFolder), StringComparison.OrdinalIgnoreCase) == 0)
					repository1 = repository;
				if (string.Compare(_stName, repository.Name.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
					repository2 = repository;
			}
			// A match on the source being edited is not a collision. For a new entry (null) any
			// match is. If several sources match, only the last one is kept.
			bool bCollisionLocation = repository1 != null && repository1 != _repository;
			bool bCollisionName = repository2 != null && repository2 != _repository;

			_okButton.Enabled = bLocationValid && bNameValid && !bCollisionLocation && !bCollisionName;
		}

		private void OnTextChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		private void OnBrowseButtonClick(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				// A chosen folder is written to the box, and its TextChanged event runs the
				// validation again.
				dlg.SelectedPath = _locationTextBox.Text;
				if (dlg.ShowDialog(this) == DialogResult.OK)
					_locationTextBox.Text = dlg.SelectedPath;
			}
		}

		private void InitializeComponent()
		{
			_locationTextBox = new TextBox { Dock = DockStyle.Fill };
			_nameTextBox = new TextBox { Dock = DockStyle.Fill };
			_okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
			Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			Button browseButton = new Button { Text = "..." };
			TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 3 };
			panel.Controls.Add(new Label { Text = Strings.Column_Location, AutoSize = true }, 0, 0);
			panel.Controls.Add(_locationTextBox, 1, 0);
			panel.Controls.Add(browseButton, 2, 0);
			panel.Controls.Add(new Label { Text = Strings.Column_Name, AutoSize = true }, 0, 1);
			panel.Controls.Add(_nameTextBox, 1, 1);
			panel.Controls.Add(_okButton, 1, 2);
			panel.Controls.Add(cancelButton, 2, 2);
			_locationTextBox.TextChanged += new EventHandler(OnTextChanged);
			_nameTextBox.TextChanged += new EventHandler(OnTextChanged);
			browseButton.Click += new EventHandler(OnBrowseButtonClick);
			Controls.Add(panel);
			AcceptButton = _okButton;
			CancelButton = cancelButton;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(420, 100);
			Text = Strings.Column_Location;
		}

		private string _stLocation = string.Empty;
		private string _stName = string.Empty;
		private IRepositorySource _repository;
		private bool _bLoaded;
		private TextBox _locationTextBox;
		private TextBox _nameTextBox;
		private Button _okButton;
	}
}
