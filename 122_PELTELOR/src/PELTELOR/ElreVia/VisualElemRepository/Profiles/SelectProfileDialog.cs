/*
 * Lets the user pick one of the available visualization profiles from a drop-down list, with an
 * explanatory label that the caller sets through ProfileSelectionReason.
 */
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	public partial class SelectProfileDialog : Form
	{
		public SelectProfileDialog()
		{
			InitializeComponent();
			Fill();
			UpdateControlStates();
		}

		private void Fill()
		{
			IVisualizationProfile[] profiles = VisualProfileManager.Singleton.AvailableProfiles;
			// Sorts the profiles by their own ordering and then reverses it, so the last profile
			// in that order is listed first and preselected.
			Array.Sort<IVisualizationProfile>(profiles);
			Array.Reverse(profiles);
			foreach (IVisualizationProfile profile in profiles)
			{
				_cbProfiles.Items.Add(profile.Name);
			}
			if (_cbProfiles.Items.Count > 0)
			{
				_cbProfiles.SelectedIndex = 0;
			}
		}

		private void UpdateControlStates()
		{
			_okButton.Enabled = _cbProfiles.Items.Count > 0;
		}

		public string ProfileSelectionReason
		{
			get { return _lblText.Text; }
			set { _lblText.Text = value; }
		}

		public string SelectedProfile
		{
			get
			{
				// Returns null when the list is empty, the same case in which OK is disabled.
				if (_cbProfiles.Items.Count == 0 || _cbProfiles.SelectedItem == null)
					return null;
				return _cbProfiles.SelectedItem.ToString();
			}
		}
	}
}
