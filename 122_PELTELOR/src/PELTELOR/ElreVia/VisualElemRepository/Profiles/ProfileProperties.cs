/*
 * A Windows Forms options page for choosing the visualization profile and, when any extensions are
 * installed, the active extensions. The constructor copies the current active extensions into a
 * local list and fills the combo box with profiles in reverse sort order. It then selects the
 * profile matching the active profile, or the profile from options: first by name and version,
 * then ignoring the name, and finally by adding a placeholder entry. A selection change runs
 * CheckAvailability and then CheckExtensions, which may prompt the user and revert the selection.
 * The extensions control reports toggles through ChangeActiveExtensions, and nothing reaches
 * VisualProfileManager until Save writes the profile and the local extension list back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	/// <summary>
	/// The control to reload and save the visualization profiles.
	/// </summary>
	public class ProfileProperties : UserControl
	{
        #region Fields

		/// <summary>
		/// Extensions available
		/// </summary>
		private AvailableExtensionsControl _availableExtensionsControl;

        /// <summary>
        /// Working copy of the active extensions. ChangeActiveExtensions replaces it, and only Save
        /// writes it back to VisualProfileManager.
        /// </summary>
        private List<IVisualizationProfile> _activeExtensions = new List<IVisualizationProfile>();

		/// <summary>
		/// Remember on change.
		/// </summary>
		private IVisualizationProfile _prevSelectedProfile;

		#endregion

        #region Construction

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ProfileProperties()
        {
            // Must run first, because the code below uses _groupVisualizationExtension,
            // _cbProfiles and the error provider created here.
            InitializeComponent();

			// The extension group is shown only when at least one extension is installed.
			// Otherwise the group is hidden and _availableExtensionsControl stays null, which
			// later code checks before using it.
			if (VisualProfileManager.Singleton._AvailableExtensions.Length > 0)
			{
				if (VisualProfileManager.Singleton.ActiveExtensions != null)
				{
					foreach (IVisualizationProfile extension in VisualProfileManager.Singleton.ActiveExtensions)
					{
						_activeExtensions.Add(extension);
					}
				}

				_availableExtensionsControl = new AvailableExtensionsControl(this);
				// The control is inset 10 pixels from the left and 20 from the top, and is 15
				// pixels narrower and 30 shorter than the group box. For example, a 400×200 group
				// gives a 385×170 control.
				_availableExtensionsControl.Bounds = new Rectangle(10, 20, _groupVisualizationExtension.Bounds.Width - 15, _groupVisualizationExtension.Bounds.Height - 30);
				// no other control is at the controls collection
				_groupVisualizationExtension.Controls.Add(_availableExtensionsControl);
			}
			else
			{
				_groupVisualizationExtension.Visible = false;
			}

			#region reload profile

			//Fill the combobox with profiles
			bool bProfileFound = false;
            // The manager's active profile is preferred and the profile from options is the
            // fallback. If both are null, the "no profile" entry is added below.
            IVisualizationProfile selectedProfile = VisualProfileManager.Singleton.ActiveProfile;
            if (selectedProfile == null)
            {
                selectedProfile = VisualProfileManager.Singleton.ProfileFromOptions;
            }
            bool bNoProfile = (selectedProfile == null);


            IVisualizationProfile[] profiles = VisualProfileManager.Singleton.AvailableProfiles;
			// Array.Sort uses the profiles' own IComparable ordering, and the reverse puts the
			// highest-ordered profile first in the combo box.
			Array.Sort(profiles);
			Array.Reverse(profiles);
			foreach (IVisualizationProfile visuProfileInterface in profiles)
			{
				VisualizationProfile visuProfile = (VisualizationProfile)visuProfileInterface;
				
				//profile is OK
				bool valid = VisualProfileManager.Singleton.IsProfileValidForCurrentInstallation(visuProfile);			
				// Profiles that are not valid for this installation are left out, except the one
				// matching the selected profile, which is added anyway so the current choice stays
				// visible.
				if (valid)
				{
					_cbProfiles.Items.Add(visuProfile);
				}
				//if profile matches the selected one, add it to combobox (if it is not already) and select it
				if (selectedProfile != null && IsEqualWithCompatibility(visuProfile, selectedProfile, true))
				{
					if (!valid)
					{
						_cbProfiles.Items.Add(visuProfile);
					}
					// Setting SelectedItem raises SelectedIndexChanged, so CheckAvailability and
					// CheckExtensions already run here during construction. The loop does not
					// stop, so if several profiles match, the last match stays selected.
					_cbProfiles.SelectedItem = visuProfile;
                    this._prevSelectedProfile = visuProfile;
					bProfileFound = true;
				}
			}
			// The second pass ignores names and only considers profiles already in the combo box,
			// so it never adds an entry itself. Again, the last match wins.
			if (!bProfileFound)
			{
				foreach (IVisualizationProfile visuProfileInterface in profiles)
				{
					VisualizationProfile visuProfile = (VisualizationProfile)visuProfileInterface;
					if (selectedProfile != null && _cbProfiles.Items.Contains(visuProfile) && IsEqualWithCompatibility(visuProfile, selectedProfile, false))
					{
						_cbProfiles.SelectedItem = visuProfile;
						this._prevSelectedProfile = visuProfile;
						bProfileFound = true;
					}
				}
			}
			// The error text is attached to _errorLabel here. Only the missing-profile branch
			// below and CheckAvailability change the label's visibility.
			_errNotAvailable.SetIconAlignment(this._errorLabel, ErrorIconAlignment.MiddleLeft);
			_errNotAvailable.SetIconPadding(this._errorLabel, 2);
			string stErrorMsg = Strings.SelectedProfileNotAvailable;
			_errNotAvailable.SetError(this._errorLabel, stErrorMsg);
			if (bNoProfile)
			{
				_cbProfiles.Items.Add(Strings.NoProfile);
				// The "no profile" text is appended last, so index Count - 1 selects it.
				_cbProfiles.SelectedIndex = _cbProfiles.Items.Count - 1;
			}
			else if (!bProfileFound)
			{
                object entryToAdd;
                bool showMissingProfile = true;
                // A missing compatibility profile gets a name-only entry and no error label. Any
                // other missing profile gets a "not installed" entry and shows the error label.
                if (selectedProfile is VisualizationProfile && ((VisualizationProfile)selectedProfile).CompatibilityProfile)
                {
                    entryToAdd = new CompatibilityEntry(selectedProfile.Name);
                    showMissingProfile = false;
                }
                else
                {
                    entryToAdd = new NotInstalledEntry(selectedProfile);
                }

                _cbProfiles.Items.Add(entryToAdd);
                _cbProfiles.SelectedItem = entryToAdd;
                _errorLabel.Visible = showMissingProfile;
			}

			//reloads the extension control to fill it with available extensions
			if (this._availableExtensionsControl != null)
			{
				// Placeholder entries are not IVisualizationProfile, so the extensions control is
				// only loaded when a real profile is selected.
				if (this._cbProfiles.SelectedItem is IVisualizationProfile)
					_availableExtensionsControl.ReloadContent((IVisualizationProfile)this._cbProfiles.SelectedItem, this, this._activeExtensions.ToArray());
			}

			#endregion
            }
        
        /// <summary>
        /// compares profiles by version, and optionally compares by name
        /// </summary>
        /// <param name="profile1"></param>
        /// <param name="profile2"></param>
        /// <param name="bCompareName"></param>
        /// <returns></returns>
        private bool IsEqualWithCompatibility(IVisualizationProfile profile1, IVisualizationProfile profile2, bool bCompareName)
        {
			// Only the concrete VisualizationProfile type is compared; any other implementation,
			// or a null argument, counts as unequal.
			VisualizationProfile vp1 = profile1 as VisualizationProfile;
			VisualizationProfile vp2 = profile2 as VisualizationProfile;
			// during dev avoid handling different derived type
			if (vp1 == null || vp2 == null)
				return false;

            bool bEqualExceptProfileType = vp1.IsEqual(vp2, bCompareName);
            // The compatibility flag must also agree, so a compatibility profile never equals its
            // regular counterpart even when name and version match.
            return bEqualExceptProfileType && vp1.CompatibilityProfile == vp2.CompatibilityProfile;
        }

		#endregion

		#region Save

		/// <summary>
		/// Saves the changes to the visualization profile.
		/// </summary>
		/// <param name="control"></param>
		/// <param name="stMessage"></param>
		/// <param name="failedControl"></param>
		/// <returns></returns>
		public bool Save(Control control, ref string stMessage, ref Control failedControl)
		{
			// Any exception becomes a false result, with its message in stMessage. failedControl
			// is not assigned anywhere here.
			try
			{
				// Placeholder entries (the "no profile" text, compatibility and not-installed
				// entries) are not VisualizationProfile. With one of them selected, only the
				// extensions are saved.
				VisualizationProfile visuProfile = null;
				if (this._cbProfiles.SelectedItem != null)
				{
					if (this._cbProfiles.SelectedItem is VisualizationProfile)
						visuProfile = (VisualizationProfile)_cbProfiles.SelectedItem;
				}

				if (visuProfile != null)
				{
					// The prompt appears only when the selection differs from the active profile.
					// Cancel returns false so the dialog stays open. No returns true without
					// changing the profile or storing the extensions. Any other answer switches
					// the active profile.
					if (IsEqualWithCompatibility(visuProfile, VisualProfileManager.Singleton.ActiveProfile, true) == false)
					{
						PromptResult boxresult = PromptChangeProfile();

						if (boxresult == PromptResult.Cancel)
						{
							return false;
						}
						else if (boxresult == PromptResult.No)
						{
							return true;
						}
						else
						{
							VisualProfileManager.Singleton.ActiveProfile = visuProfile;
						}
					}

				}

				// Reached when the profile is unchanged or was just switched; the working
				// extension list replaces the manager's list.
				VisualProfileManager.Singleton.ActiveExtensions = _activeExtensions.ToArray();

				return true;
			}
			catch (Exception ex)
			{
				stMessage = ex.Message;
				return false;
			}
		}

        private PromptResult PromptChangeProfile()
        {
            return Utilities.Prompt("PromptChangeVisuProfile", null, PromptChoice.YesNoCancel, PromptResult.OK);
        }

        private PromptResult PromptChangeProfileExtension()
        {
            return Utilities.Prompt("PromptChangeVisuProfileExtension", null, PromptChoice.OkCancel, PromptResult.OK);
        }


		#endregion

		#region Changed profile or extensions

		/// <summary>
		/// Compares the active profile with the selected to adopt error message.
		/// </summary>
		private void CheckAvailability()
		{
			// A compatibility entry always counts as available. A real profile counts as available
			// when any installed profile equals it by name and version, whether or not that
			// profile is valid for this installation.
			bool bFound = false;
			VisualizationProfile selectedProfile = this._cbProfiles.SelectedItem as VisualizationProfile;
			bool bNoProfile = this._cbProfiles.SelectedItem is CompatibilityEntry;
			if (bNoProfile)
			{
				bFound = true;
			}
			else if (selectedProfile != null)
			{
				foreach (IVisualizationProfile visuProfileInterface in VisualProfileManager.Singleton.AvailableProfiles)
				{
					VisualizationProfile visuProfile = (VisualizationProfile)visuProfileInterface;
					if (selectedProfile.IsEqual(visuProfile, true))
					{
						bFound = true;
					}
				}
			}

			this._errorLabel.Visible = !bFound;
			string stError = bFound ? null : Strings.SelectedProfileNotAvailable;
			// Passing null removes the error message from the label.
			this._errNotAvailable.SetError(this._errorLabel, stError);
		}

		/// <summary>
		/// Used in <see cref="AvailableExtensionsControl"/> to reset active extensions if profile changes or extension is changed and no profile
		/// </summary>
		/// <param name="oldActiveExtension"></param>
		/// <param name="newActiveExtension"></param>
		public void ChangeActiveExtensions(IVisualizationProfile oldActiveExtension, IVisualizationProfile newActiveExtension)
		{
			// Rebuilds the list. The new extension goes first if it is active, followed by every
			// previous entry that is still active, except the one equal to oldActiveExtension. For
			// example, with [A, B] and a switch from A to an active C, the result is [C, B]. Both
			// arguments must be IVisualizationExtension instances, or the casts throw.
			List<IVisualizationProfile> newActiveExtensions = new List<IVisualizationProfile>();
			if (((IVisualizationExtension)newActiveExtension).Active)
			{
				newActiveExtensions.Add(newActiveExtension);
			}
			if (_activeExtensions != null)
			{
				foreach (IVisualizationProfile activeExtension in _activeExtensions)
				{
					if (oldActiveExtension == null || !((VisualizationProfile)activeExtension).IsEqual((VisualizationProfile)oldActiveExtension))
					{
						if (((IVisualizationExtension)activeExtension).Active)
						{
							newActiveExtensions.Add(activeExtension);
						}
					}
				}
			}
			_activeExtensions = newActiveExtensions;
		}

		/// <summary>
		/// Extensions and profiles should match together. If their versions are not same, an error information is shown to the user
		/// and he can select other appropriate a profile or an extension.
		/// </summary>
		private void CheckExtensions()
		{
			// Compatibility is checked only when there are active extensions, the extensions
			// control exists and a real profile is selected.
			if (_activeExtensions.Count > 0)
			{
				if (this._availableExtensionsControl != null)
				{
					VisualizationProfile selectedProfile = this._cbProfiles.SelectedItem as VisualizationProfile;
					IVisualizationProfile[] activeExtensions = this._activeExtensions.ToArray();
					if (activeExtensions != null)
					{
						bool correctExtensionWarning = false;
						if (selectedProfile != null)
						{
							IVisualizationProfile3 visuProfile3 = selectedProfile as IVisualizationProfile3;
							foreach (IVisualizationProfile visuProfileInterface in activeExtensions)
							{
								IVisualizationExtension ext = (IVisualizationExtension)visuProfileInterface;
								// A single incompatible extension is enough to trigger one prompt
								// after the loop.
								if (!visuProfile3.IsInterfaceVersionCompatible(ext))
								{
									correctExtensionWarning = true;
								}
							}
							if (correctExtensionWarning)
							{
								// OK accepts the new selection as the remembered profile. Cancel
								// restores _prevSelectedProfile, which raises SelectedIndexChanged
								// again and reruns both checks for the restored profile.
								PromptResult result = PromptChangeProfileExtension();
								if (result == PromptResult.OK)
								{
									this._prevSelectedProfile = this._cbProfiles.SelectedItem as VisualizationProfile;
								}
								else if (result == PromptResult.Cancel)
								{
									this._cbProfiles.SelectedItem = this._prevSelectedProfile;
								}
							}
							else
							{
								this._prevSelectedProfile = this._cbProfiles.SelectedItem as VisualizationProfile;
							}
						}
					}
				}
			}
			// The extensions control is reloaded with the current selection and the working list
			// in every case, including after a revert.
			if (this._availableExtensionsControl != null && this._cbProfiles.SelectedItem is IVisualizationProfile)
			{
				_availableExtensionsControl.ReloadContent((IVisualizationProfile)this._cbProfiles.SelectedItem, this, this._activeExtensions.ToArray());
			}
		}

		#endregion

        #region Events

        private void _cbProfiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckAvailability();
			CheckExtensions();
		}

		#endregion

        #region Initialize VisualProfilePropertyDialog

        /// <summary>
        /// Default Dispose Method
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The ErrorProvider was created with components as its container, so disposing the
            // container disposes it too.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Label _fixProfileLabel;
        private System.Windows.Forms.GroupBox _groupVisualizationProfile;
		private System.Windows.Forms.Label _errorLabel;
		private System.Windows.Forms.ComboBox _cbProfiles;
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ErrorProvider _errNotAvailable;
		private System.Windows.Forms.GroupBox _groupVisualizationExtension;
		
		/// <summary>
		/// Texts, sizes and positions come from this class's resource file. The
		/// SelectedIndexChanged handler is attached here, before the constructor fills the combo
		/// box.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileProperties));
			this._fixProfileLabel = new System.Windows.Forms.Label();
			this._groupVisualizationProfile = new System.Windows.Forms.GroupBox();
            this._errorLabel = new System.Windows.Forms.Label();
            this._cbProfiles = new System.Windows.Forms.ComboBox();
            this._errNotAvailable = new System.Windows.Forms.ErrorProvider(this.components);
			this._groupVisualizationExtension = new System.Windows.Forms.GroupBox();
			this._groupVisualizationProfile.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errNotAvailable)).BeginInit();
			this.SuspendLayout();			
			// 
			// _fixProfileLabel
			// 
			resources.ApplyResources(this._fixProfileLabel, "_fixProfileLabel");
			this._fixProfileLabel.Name = "_fixProfileLabel";
			// 
			// _groupVisualizationProfile
			// 
			resources.ApplyResources(this._groupVisualizationProfile, "_groupVisualizationProfile");
			this._groupVisualizationProfile.Controls.Add(this._fixProfileLabel);
			this._groupVisualizationProfile.Controls.Add(this._errorLabel);
			this._groupVisualizationProfile.Controls.Add(this._cbProfiles);
			this._groupVisualizationProfile.Name = "_groupVisualizationProfile";
			this._groupVisualizationProfile.TabStop = false;
			// 
			// _errorLabel
			// 
			resources.ApplyResources(this._errorLabel, "_errorLabel");
			this._errorLabel.Name = "_errorLabel";
			// 
			// _cbProfiles
			// 
			resources.ApplyResources(this._cbProfiles, "_cbProfiles");
			this._cbProfiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cbProfiles.FormattingEnabled = true;
			this._cbProfiles.Name = "_cbProfiles";
			this._cbProfiles.SelectedIndexChanged += new System.EventHandler(this._cbProfiles_SelectedIndexChanged);
			// 
			// _errNotAvailable
			// 
			this._errNotAvailable.ContainerControl = this; 
			// 
			// _groupVisualizationExtension
			// 
			resources.ApplyResources(this._groupVisualizationExtension, "_groupVisualizationExtension");
			this._groupVisualizationExtension.Name = "_groupVisualizationExtension";
			this._groupVisualizationExtension.TabStop = false;			
			// 
			// ProfileProperties
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._groupVisualizationExtension);
			this.Controls.Add(this._groupVisualizationProfile);
			this.Name = "ProfileProperties";
			this._groupVisualizationProfile.ResumeLayout(false);
			this._groupVisualizationProfile.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errNotAvailable)).EndInit();			
			this.ResumeLayout(false);
			
        }

        #endregion


        /// <summary>
        /// Combo box entry for a compatibility profile that is not among the installed profiles. It
        /// carries only the name and displays "name (compatibility label)".
        /// </summary>
        private class CompatibilityEntry
        {
            string _stProfileName;

            public CompatibilityEntry(string stProfileName)
            {
                _stProfileName = stProfileName;
            }

            public override string ToString()
            {
                return String.Format("{0} ({1})", _stProfileName, Strings.Compatibility_Profile);
            }
        }

        /// <summary>
        /// Combo box entry for a selected profile that was not found. It requires a non-null
        /// profile and displays "name (not installed label)".
        /// </summary>
        private class NotInstalledEntry
        {
            private IVisualizationProfile _profile;

            public NotInstalledEntry(IVisualizationProfile profile)
            {
                if (profile == null)
                    throw new ArgumentNullException("profile");

                _profile = profile;
            }

            public override string ToString()
            {
                return String.Format("{0} ({1})", _profile.Name, Strings.NotInstalled_Profile);
            }
        }
    }
}
