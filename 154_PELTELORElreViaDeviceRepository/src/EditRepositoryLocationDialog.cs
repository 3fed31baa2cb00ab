/*
 * Dialog for entering or editing a repository's location and name. Initialize must run before the
 * dialog is shown: it seeds the fields from the given source, or blanks them for null. OnLoad
 * copies those fields into the text boxes and sets the loaded flag. From then on every text change
 * re-runs UpdateControlStates, which rewrites the fields read by ReposLocation and ReposName. OK
 * is enabled only when both entries are filled, the location is valid, and neither entry matches
 * another source in Common.Repository.Sources.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>Dialog for editing a repository.</summary>
	public class EditRepositoryLocationDialog : System.Windows.Forms.Form
	{
		#region Constructors
		
		/// <summary>Default constructor. Initializes all member fields with default values.</summary>
		public EditRepositoryLocationDialog()
		{
			InitializeComponent();
		}
		
		
		#endregion
		
		
		#region Public methods
		
		/// <summary>Initializes the dialog.</summary>
		/// <param name="repository">The repository to edit.</param>
		public void Initialize(IRepositorySource repository)
		{
			// A null repository leaves both entries blank, and with _repository null any matching
			// source in Common.Repository.Sources counts as a collision.
			if(repository != null)
			{
				_stLocation = repository.LocationUrl;
				_stName = repository.RepositoryName;
			}
			else
			{
				_stLocation = string.Empty;
				_stName = string.Empty;
			}

			_repository = repository;
		}


		/// <summary>Gets the current entry texts for repository location.</summary>
		public string ReposLocation
		{
			get { return _stLocation;  }
		}
		
		public string ReposName
		{
			get { return _stName; }
		}
		

		#endregion


		#region Protected methods
		
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			
			_locationTextBox.Text = _stLocation;
			_nameTextBox.Text = _stName;
			
			// The flag is set only after both boxes are filled. Setting Text above raises
			// TextChanged, and without the flag that first update would read the still-empty name
			// box and overwrite _stName before it is shown.
			_bLoaded = true;
			UpdateControlStates();
		}

		#endregion


		#region Helper methods

		/// <summary>Updates the enabled states of dialog controls.</summary>
		private void UpdateControlStates()
		{
			if(!_bLoaded)
				return;

			bool bLocationValid;
			// The fields are overwritten with the normalized location and trimmed name, so
			// ReposLocation and ReposName return these cleaned values rather than the raw typed
			// text.
			_stLocation = Common.NormalizePath(_locationTextBox.Text,out bLocationValid);
			_stName = _nameTextBox.Text.Trim();

			bool bLocationFilled = _stLocation != null && _stLocation.Length > 0 && bLocationValid;
			bool bNameFilled = _stName != null && _stName.Length > 0;

			IRepositorySource reposByLocation = FindRepositoryByLocation(_stLocation);
			IRepositorySource reposByName = FindRepositoryByName(_stName);

			// A match that is the repository being edited does not count, so an edited repository
			// can keep its own location and name.
			bool bLocationExists = reposByLocation != null && reposByLocation != _repository;
			bool bNameExists = reposByName != null && reposByName != _repository;

			_okButton.Enabled = bLocationFilled && bNameFilled && !bLocationExists  && !bNameExists;
		}

		
		private IRepositorySource FindRepositoryByLocation(string stLocation)
		{
			foreach (IRepositorySource source in Common.Repository.Sources)
			{
				// Both sides are normalized before comparing, and case is ignored, so two
				// locations that differ only in letter case count as the same.
				if(String.Compare(Common.NormalizePath(stLocation), Common.NormalizePath(source.LocationUrl),StringComparison.OrdinalIgnoreCase) == 0)
					return source;
			}

			return null;
		}


		private IRepositorySource FindRepositoryByName(string stName)
		{
			foreach (IRepositorySource source in Common.Repository.Sources)
			{
				// Names are trimmed and compared ignoring case, so " Main" and "main" collide.
				if(  String.Compare(stName.Trim(),source.RepositoryName.Trim(),StringComparison.OrdinalIgnoreCase) == 0)
				{
					return source;
				}
			}
			return null;
		}


		#endregion
		
		
		#region Member fields
		
		/// <summary>The reposity to edit.</summary>
		private IRepositorySource _repository;

		/// <summary>The entered location url.</summary>
		private string _stLocation;

		/// <summary>The entered name.</summary>
		private string _stName;
		
		/// <summary>Indicates whether the dialog has been fully loaded.</summary>
		private bool _bLoaded;
		
		private System.Windows.Forms.Button _locationBrowseButton;
		private System.Windows.Forms.TextBox _nameTextBox;
		private System.Windows.Forms.TextBox _locationTextBox;
		private System.Windows.Forms.Label _nameLabel;
		private System.Windows.Forms.Label _locationLabel;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.FolderBrowserDialog _folderBrowserDialog;
		
		private System.ComponentModel.Container components = null;
		
		#endregion

		#region Window designer code
		
		/// <summary>Releases the resources used by the dialog.</summary>
		/// <param name="disposing">
		/// True to release both managed and unmanaged resources; false to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// Designer-created components are released only on an explicit dispose; the base class
			// is released in both cases.
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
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
			this._locationBrowseButton.AccessibleDescription = null;
			this._locationBrowseButton.AccessibleName = null;
			resources.ApplyResources(this._locationBrowseButton, "_locationBrowseButton");
			this._locationBrowseButton.BackgroundImage = null;
			this._locationBrowseButton.Font = null;
			this._locationBrowseButton.Name = "_locationBrowseButton";
			this._locationBrowseButton.Click += new System.EventHandler(this.OnLocationBrowseButtonClick);
			// 
			// _nameTextBox
			// 
			this._nameTextBox.AccessibleDescription = null;
			this._nameTextBox.AccessibleName = null;
			resources.ApplyResources(this._nameTextBox, "_nameTextBox");
			this._nameTextBox.BackgroundImage = null;
			this._nameTextBox.Font = null;
			this._nameTextBox.Name = "_nameTextBox";
			this._nameTextBox.TextChanged += new System.EventHandler(this.OnNameTextBoxTextChanged);
			// 
			// _locationTextBox
			// 
			this._locationTextBox.AccessibleDescription = null;
			this._locationTextBox.AccessibleName = null;
			resources.ApplyResources(this._locationTextBox, "_locationTextBox");
			this._locationTextBox.BackgroundImage = null;
			this._locationTextBox.Font = null;
			this._locationTextBox.Name = "_locationTextBox";
			this._locationTextBox.TextChanged += new System.EventHandler(this.OnLocationTextBoxTextChanged);
			// 
			// _nameLabel
			// 
			this._nameLabel.AccessibleDescription = null;
			this._nameLabel.AccessibleName = null;
			resources.ApplyResources(this._nameLabel, "_nameLabel");
			this._nameLabel.Font = null;
			this._nameLabel.Name = "_nameLabel";
			// 
			// _locationLabel
			// 
			this._locationLabel.AccessibleDescription = null;
			this._locationLabel.AccessibleName = null;
			resources.ApplyResources(this._locationLabel, "_locationLabel");
			this._locationLabel.Font = null;
			this._locationLabel.Name = "_locationLabel";
			// 
			// _okButton
			// 
			this._okButton.AccessibleDescription = null;
			this._okButton.AccessibleName = null;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.BackgroundImage = null;
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Font = null;
			this._okButton.Name = "_okButton";
			// 
			// _cancelButton
			// 
			this._cancelButton.AccessibleDescription = null;
			this._cancelButton.AccessibleName = null;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.BackgroundImage = null;
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Font = null;
			this._cancelButton.Name = "_cancelButton";
			// 
			// _folderBrowserDialog
			// 
			resources.ApplyResources(this._folderBrowserDialog, "_folderBrowserDialog");
			// 
			// EditRepositoryLocationDialog
			// 
			this.AcceptButton = this._okButton;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._locationBrowseButton);
			this.Controls.Add(this._nameTextBox);
			this.Controls.Add(this._locationTextBox);
			this.Controls.Add(this._nameLabel);
			this.Controls.Add(this._locationLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditRepositoryLocationDialog";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		
		#region Event handlers
		private void OnLocationTextBoxTextChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}
		
		private void OnNameTextBoxTextChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}
		
		/// <summary>
		/// The browser opens at the typed path. Choosing a folder sets the text box, whose
		/// TextChanged handler then revalidates the entries.
		/// </summary>
		private void OnLocationBrowseButtonClick(object sender, EventArgs e)
		{
			_folderBrowserDialog.SelectedPath = _locationTextBox.Text;
			
			if(_folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
			{
				_locationTextBox.Text = _folderBrowserDialog.SelectedPath;
			}
		}
		#endregion
	}
}
