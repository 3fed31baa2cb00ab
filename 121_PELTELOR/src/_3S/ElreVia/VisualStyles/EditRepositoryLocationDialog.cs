/*
 * Modal dialog that edits a repository's root folder and name, with OK enabled only while both
 * values are valid and neither one matches another registered repository. Callers call Initialize
 * before showing the form. OnLoad copies the initial values into the text boxes and sets the
 * loaded flag, and after that every text change re-runs UpdateControlStates. UpdateControlStates
 * writes the normalized location and the trimmed name back into the fields, so ReposLocation and
 * ReposName return the edited values once the dialog closes.
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualStyles
{
    public class EditRepositoryLocationDialog : Form
    {
        public EditRepositoryLocationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing null starts with empty fields. A given repository is kept in _repository so that
        /// it does not count as a collision with itself. This must run before the form loads,
        /// because OnLoad copies the fields into the text boxes.
        /// </summary>
        public void Initialize(IRepositorySource repository)
        {
            if (repository != null)
            {
                _stLocation = repository.RootFolder;
                _stName = repository.Name;
            }
            else
            {
                _stLocation = string.Empty;
                _stName = string.Empty;
            }

            _repository = repository;
        }

        public string ReposLocation { get { return _stLocation; } }
        public string ReposName { get { return _stName; } }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            _locationTextBox.Text = _stLocation;
            _nameTextBox.Text = _stName;

            _bLoaded = true;
            UpdateControlStates();
        }

        private void UpdateControlStates()
        {
            // Setting _locationTextBox.Text in OnLoad raises TextChanged before the name box is
            // filled. Without this guard, that event would read the still-empty name box and
            // overwrite _stName before OnLoad copies it.
            if (!_bLoaded)
                return;

            bool bIsAbsolutePath;
            // The location counts as valid only if normalizing gives a non-empty path and reports
            // it as absolute; a relative path keeps OK disabled.
            _stLocation = Utilities.NormalizePath(_locationTextBox.Text, false, out bIsAbsolutePath);
            _stName = _nameTextBox.Text.Trim();

            bool bLocationValid = !string.IsNullOrEmpty(_stLocation) && bIsAbsolutePath;
            bool bNameValid = !string.IsNullOrEmpty(_stName) && Utilities.IsValidIdentifier(_stName);

            // no duplicates or same as current repository except this repository may stay unmodified
            IRepositorySource repository1 = FindRepositoryByLocation(_stLocation);
            IRepositorySource repository2 = FindRepositoryByName(_stName);
            // The comparison is by reference, so a match with the repository being edited is
            // allowed and an unchanged edit stays acceptable. In add mode _repository is null, so
            // any match counts as a collision.
            bool bCollisionLocation = repository1 != null && repository1 != _repository;
            bool bCollisionName = repository2 != null && repository2 != _repository;

            _okButton.Enabled = bLocationValid && bNameValid && !bCollisionLocation && !bCollisionName;
        }

        private IRepositorySource FindRepositoryByLocation(string stLocation)
        {
            foreach (IRepositorySource repository in Repository.Singleton.Sources)
            {
                // Both sides are normalized the same way, so folders are compared in normalized
                // form rather than as raw text; the first matching source wins.
                if (Utilities.NormalizePath(stLocation, true) == Utilities.NormalizePath(repository.RootFolder, true))
                    return repository;
            }
            return null;
        }

        private IRepositorySource FindRepositoryByName(string stName)
        {
            foreach (IRepositorySource repository in Repository.Singleton.Sources)
            {
                // The name match ignores case and surrounding whitespace, so " Main" and "main"
                // collide.
                if (string.Compare(stName.Trim(), repository.Name.Trim(), System.StringComparison.OrdinalIgnoreCase) == 0)
                    return repository;
            }
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditRepositoryLocationDialog));
            this._locationBrowseButton = new System.Windows.Forms.Button();
            this._nameTextBox = new System.Windows.Forms.TextBox();
            this._locationTextBox = new System.Windows.Forms.TextBox();
            this._nameLabel = new System.Windows.Forms.Label();
            this._locationLabel = new System.Windows.Forms.Label();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // _locationBrowseButton
            // 
            resources.ApplyResources(this._locationBrowseButton, "_locationBrowseButton");
            this._locationBrowseButton.Name = "_locationBrowseButton";
            this._locationBrowseButton.Click += new System.EventHandler(this.OnLocationBrowseButtonClick);
            // 
            // _nameTextBox
            // 
            resources.ApplyResources(this._nameTextBox, "_nameTextBox");
            this._nameTextBox.Name = "_nameTextBox";
            this._nameTextBox.TextChanged += new System.EventHandler(this.OnNameTextBoxTextChanged);
            // 
            // _locationTextBox
            // 
            resources.ApplyResources(this._locationTextBox, "_locationTextBox");
            this._locationTextBox.Name = "_locationTextBox";
            this._locationTextBox.TextChanged += new System.EventHandler(this.OnLocationTextBoxTextChanged);
            // 
            // _nameLabel
            // 
            resources.ApplyResources(this._nameLabel, "_nameLabel");
            this._nameLabel.Name = "_nameLabel";
            // 
            // _locationLabel
            // 
            resources.ApplyResources(this._locationLabel, "_locationLabel");
            this._locationLabel.Name = "_locationLabel";
            // 
            // _okButton
            // 
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.Name = "_cancelButton";
            // 
            // EditRepositoryLocationDialog
            // 
            this.AcceptButton = this._okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._locationBrowseButton);
            this.Controls.Add(this._nameTextBox);
            this.Controls.Add(this._locationTextBox);
            this.Controls.Add(this._nameLabel);
            this.Controls.Add(this._locationLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditRepositoryLocationDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Button _locationBrowseButton;
        private TextBox _nameTextBox;
        private TextBox _locationTextBox;
        private Label _nameLabel;
        private Label _locationLabel;
        private Button _okButton;
        private Button _cancelButton;
        private FolderBrowserDialog _folderBrowserDialog;
        private System.ComponentModel.Container components = null;

        private void OnLocationTextBoxTextChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }

        private void OnNameTextBoxTextChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }

        private void OnLocationBrowseButtonClick(object sender, System.EventArgs e)
        {
            // The folder browser starts at the current text. On OK, assigning the text box raises
            // TextChanged, which runs validation again.
            _folderBrowserDialog.SelectedPath = _locationTextBox.Text;
            DialogResult res = _folderBrowserDialog.ShowDialog(this);
            if (res == DialogResult.OK)
                _locationTextBox.Text = _folderBrowserDialog.SelectedPath;
        }

        private IRepositorySource _repository;
        private string _stLocation;
        private string _stName;
        private bool _bLoaded;
    }
}
