/*
 * Lets the user move from the active visualization profile to a newer installed one. InitProfiles
 * fills the fields from the profile manager: the newest profile, a sorted list of available
 * profiles, and the active profile. Initialize uses those fields to fill two labels, a combo box
 * and a note. The combo box holds a "do not update" entry plus one "update to version" entry for
 * each profile offered. Save turns the selected text back into a profile name and makes that
 * profile active. SetAllItemsToNewestVersion selects the first offered update. Initialize must run
 * before Save or SetAllItemsToNewestVersion, because both read the combo box and labels it fills.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.VersionCompatibilityManager;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    #region VersionSelectionControl Class Declaration (C#)
    /// <summary>
    /// A control for selecting from installed visualization versions.
    /// </summary>
    public class VersionSelectionControl : UserControl, IVersionSelectionControl
    {
        private IVisualizationProfile _activeProfile;
        private IVisualizationProfile _newestAvailableProfile;
        private List<IVisualizationProfile> _availableProfileList = new List<IVisualizationProfile>();
        /// <summary>
        /// Makes the NoProfile branch of SetAllItemsToNewestVersion answer only once per control
        /// instance.
        /// </summary>
        private bool _bNeedToInformOfNewestVersion = true;

        public VersionSelectionControl()
        {
            InitializeComponent();
        }

        #region IVersionSelectionControl Members

        /// <summary>
        /// Reloads the profiles on every call, then compares the active and newest profiles by
        /// reference. A null active profile with a non-null newest profile counts as a new version.
        /// Two nulls count as none.
        /// </summary>
        public bool NewVersionAvailable(bool bAutomaticCheck)
        {
            InitProfiles();
            if (_activeProfile == _newestAvailableProfile)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void Initialize()
        {
            String itemStr = string.Empty;
            String noteStr = string.Empty;
            bool bActiveExists = false;
            List<String> itemList = new List<String>();

            // Profiles are reloaded only when a field is still empty, so a preceding
            // NewVersionAvailable call saves a second reload.
            if (_availableProfileList.Count == 0 || _activeProfile == null || _newestAvailableProfile == null)
            {
                InitProfiles();
            }

            if (_activeProfile != null)
            {
                _lbCurrentVersion.Text = _activeProfile.Name;
            }
            else
            {
                _lbCurrentVersion.Text = Strings.NoProfile;
            }
            // Each item is cast to VisualizationProfile. itemList follows the sorted order of
            // _availableProfileList.
            foreach (VisualizationProfile currentProfile in _availableProfileList)
            {
                itemStr = string.Format(Strings.VersionSelection_UpdateToVersion, currentProfile.Name);
                itemList.Add(itemStr);

                if (_activeProfile == currentProfile)
                {
                    bActiveExists = true;
                }
            }
            if (_newestAvailableProfile != null)
            {
                _lbRecommendedVersion.Text = _newestAvailableProfile.Name;
            }
            else
            {
                _lbRecommendedVersion.Text = Strings.NoProfile;
            }

            // Items.Add returns the new index, so the first entry, "do not update", is added and
            // selected in one step.
            _cbVersions.SelectedIndex = _cbVersions.Items.Add(Strings.VersionSelection_DoNotUpdate);
            if (bActiveExists)
            {
                // Walks from the end of the sorted list and stops at the active profile's entry.
                // Only profiles after the active one are offered. Example: with the sorted list A,
                // B, C and B active, the combo gets "do not update" followed by C's entry.
                for (int i = itemList.Count - 1; i >= 0; i--)
                {
                    if (itemList[i] == string.Format(Strings.VersionSelection_UpdateToVersion, _activeProfile.Name))
                    {
                        break;
                    }
                    _cbVersions.Items.Add(itemList[i]);
                }
                if (_activeProfile == _newestAvailableProfile)
                {
                    noteStr = Strings.VersionSelection_Ok;
                }
                else
                {
                    noteStr = string.Format(Strings.VersionSelection_Outdated, _lbRecommendedVersion.Text);
                }
            }
            else
            {
                // With no matching active profile, every profile is listed, starting from the end
                // of the sorted list.
                for (int i = itemList.Count - 1; i >= 0; i--)
                {
                    _cbVersions.Items.Add(itemList[i]);
                }
            }
            // With no known active profile, every profile is offered. itemStr still holds the text
            // built for the last profile in sorted order, which is the first one listed. With no
            // profile at all "Do not update" stays selected (Mono clears the selection for an item
            // that is not listed).
            if (!bActiveExists)
            {
                if (itemList.Count > 0)
                    _cbVersions.SelectedItem = itemStr;
                noteStr = string.Format(Strings.VersionSelection_Missing, _lbRecommendedVersion.Text);
            }
            _noteLabel.Text = noteStr;
        }

        public void Save()
        {
            String wantedVersion;
            String lookupString;

            // Casting to string makes != compare text, not references.
            if ((string)_cbVersions.SelectedItem != Strings.VersionSelection_DoNotUpdate)
            {
                lookupString = Strings.VersionSelection_UpdateToVersion;
                // The name is cut out from the position of "{" in the format string. Example: for
                // the format "Update to version {0}", the index is 18, so Substring(18) on "Update
                // to version X" yields "X". This works only while nothing follows the placeholder
                // in the format.
                int lookupStringIndex = lookupString.IndexOf(@"{");
                wantedVersion = ((String)_cbVersions.SelectedItem).Substring(lookupStringIndex);
                foreach (VisualizationProfile currentProfile in _availableProfileList)
                {
                    // If no profile name matches, nothing is changed. This is the only place in
                    // this file where the active profile is set.
                    if (wantedVersion == currentProfile.Name)
                    {
                        VisualProfileManager.Singleton.ActiveProfile = currentProfile;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Nothing has been applied before Save, so there is nothing to undo.
        /// </summary>
        public void Cancel()
        {
        }

        public Dictionary<string, string> SetAllItemsToNewestVersion()
        {
            // Returns a map from the NoProfile text to the recommended name without changing the
            // selection. This happens only on the first call while no profile is active.
            if (_bNeedToInformOfNewestVersion && _lbCurrentVersion.Text == Strings.NoProfile)
            {
                _bNeedToInformOfNewestVersion = false;
                Dictionary<string, string> oldToNewMap = new Dictionary<string, string>();
                oldToNewMap.Add(_lbCurrentVersion.Text, _lbRecommendedVersion.Text);
                return oldToNewMap;
            }
            // Items[1] is the entry for the last profile in sorted order. It is selected only if
            // it is not already selected. A second call therefore returns null, as it does when
            // only "do not update" is listed.
            if ((_cbVersions.Items.Count > 1) && (_cbVersions.SelectedItem != _cbVersions.Items[1]))
            {
                _cbVersions.SelectedItem = _cbVersions.Items[1];
                Dictionary<string, string> oldToNewMap = new Dictionary<string, string>();
                oldToNewMap.Add(_lbCurrentVersion.Text, _lbRecommendedVersion.Text);
                return oldToNewMap;
            }
            else
            {
                return null;
            }
        }

        #endregion

        private void InitProfiles()
        {

            int positionOfInstalledPatch = -1;
            bool patch1Installed = false;
            IVisualizationProfile InstalPatch = null;
            List<IVisualizationProfile> tmpVP = new List<IVisualizationProfile>();
            
            // The newest profile is taken from the manager separately from the list, so it may
            // need to be remapped after the reorder below.
            _newestAvailableProfile = VisualProfileManager.Singleton.FindNewestProfile();
            tmpVP.AddRange(VisualProfileManager.Singleton.AvailableProfiles);
            tmpVP.Sort();

            try
            {
                for (int i = 0; i < tmpVP.Count; i++)
                {
                    //After profiles are sorted in the list, SP1 goes right after SP2 and SP1P1.
                    //That wrong order of profiles, makes the comboBox in VS have 'Update to version ElreVia SP1..' in 
                    //addition to 'Update to version ElreVia SP1P1..'. Reposition of items in list is intended to prevent this.
                    if (tmpVP[i].Name == "ElreVia V3.4 SP1")
                    {
                        positionOfInstalledPatch = i;
                        InstalPatch = tmpVP[i];
                    }
                    else if (tmpVP[i].Name == "ElreVia V3.4 SP1 Patch 1")
                    {
                        patch1Installed = true;
                    }
                }
                // Moves the SP1 profile one place earlier, and only when the SP1 Patch 1 profile
                // is also present and SP1 is not first. Example: the list A, SP1 Patch 1, SP1 (SP1
                // at index 2) becomes A, SP1, SP1 Patch 1. If SP1 was the newest, index 2 now
                // holds the profile that stood just before it, SP1 Patch 1 in this example.
                if (patch1Installed && positionOfInstalledPatch > 0)
                {
                    tmpVP.RemoveAt(positionOfInstalledPatch);
                    tmpVP.Insert((positionOfInstalledPatch - 1), InstalPatch);
                    if (_newestAvailableProfile.Name == "ElreVia V3.4 SP1")
                    {
                        _newestAvailableProfile = tmpVP[positionOfInstalledPatch];
                    }
                }
            }
            catch
            {
                // On any exception, including a null newest profile reaching the Name check above,
                // the list falls back to the plain sorted copy.
                tmpVP.Clear();
                tmpVP.AddRange(VisualProfileManager.Singleton.AvailableProfiles);
                tmpVP.Sort();
            }

            // Cleared and refilled in place, so the list object itself is kept. The active profile
            // is read after the list is built.
            _availableProfileList.Clear();
            _availableProfileList.AddRange(tmpVP);
            _activeProfile = VisualProfileManager.Singleton.ActiveProfile;
        }

        #region Visual Studio Designer stuff

        private System.ComponentModel.IContainer components = null;
        private ComboBox _cbVersions;
        private Label label1;
        private Label label2;
        private Label _lbCurrentVersion;
        private Label label3;
        private Label _lbRecommendedVersion;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label _noteLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sizes and texts come from this type's resources. The DropDownList style allows only
        /// listed entries to be chosen, which Save relies on when parsing the selected text.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VersionSelectionControl));
            this._cbVersions = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._lbCurrentVersion = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._lbRecommendedVersion = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._noteLabel = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _cbVersions
            // 
            this._cbVersions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbVersions.FormattingEnabled = true;
            resources.ApplyResources(this._cbVersions, "_cbVersions");
            this._cbVersions.Name = "_cbVersions";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _lbCurrentVersion
            // 
            resources.ApplyResources(this._lbCurrentVersion, "_lbCurrentVersion");
            this._lbCurrentVersion.Name = "_lbCurrentVersion";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _lbRecommendedVersion
            // 
            resources.ApplyResources(this._lbRecommendedVersion, "_lbRecommendedVersion");
            this._lbRecommendedVersion.Name = "_lbRecommendedVersion";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this._cbVersions);
            this.groupBox1.Controls.Add(this._lbRecommendedVersion);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this._lbCurrentVersion);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // _noteLabel
            // 
            resources.ApplyResources(this._noteLabel, "_noteLabel");
            this._noteLabel.BackColor = System.Drawing.SystemColors.Info;
            this._noteLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._noteLabel.ForeColor = System.Drawing.Color.Blue;
            this._noteLabel.Name = "_noteLabel";
            // 
            // VersionSelectionControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._noteLabel);
            this.Controls.Add(this.groupBox1);
            this.MinimumSize = new System.Drawing.Size(580, 486);
            this.Name = "VersionSelectionControl";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
    #endregion
}
