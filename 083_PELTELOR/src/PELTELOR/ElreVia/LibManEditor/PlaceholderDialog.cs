/*
 * Lets the user edit the placeholder resolutions of a library manager object, shown as a tree of
 * placeholders and placeholder groups. Initialize builds a PlaceholderModel from the control's
 * object and selects the first node. Each selection change fills the combo box, either with a
 * placeholder's current, default and browse choices or with the versions available to a group.
 * Choosing a group version rewrites each child placeholder's resolution from the library profile
 * entries. A browse result is applied later by the designer's 200 ms timer, after the combo box
 * event has finished. OK validates every changed placeholder, fetches the object again for
 * modification and writes the resolutions into its placeholder redirection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
    [AssociatedOnlineHelpTopic("core.libmaneditor.editor.chm::/editor_window.htm")]
    public partial class PlaceholderDialog : Form
    {
        /// <summary>
        /// Supplies the library manager object; it is read once in Initialize for display and again
        /// in OK for writing.
        /// </summary>
        private LibManControl _control;
        private PlaceholderModel _model;
        /// <summary>
        /// Text waiting to be put into the combo box by the timer tick, which then clears it; null
        /// means nothing is pending.
        /// </summary>
        private string _stDelayedResolutionComboBoxText;
        /// <summary>
        /// Reset at the start of every OK click, then set true as soon as one changed placeholder
        /// is found, even when validation later keeps the dialog open.
        /// </summary>
        private bool _bAnythingChanged;

        public PlaceholderDialog()
        {
            InitializeComponent();
        }

        internal void Initialize(LibManControl control)
        {
            if(control == null)
            {
                throw new ArgumentNullException("control");
            }

            _control = control;

            // Fetched with false here, whereas the OK handler fetches with true before writing.
            ILibManObject5 libManObject = control.GetLibManObject(false) as ILibManObject5;
            System.Diagnostics.Debug.Assert(libManObject != null);

            _model = new PlaceholderModel(libManObject);
            _view.Model = _model;

            if(_view.Nodes.Count > 0)
            {
                _view.Nodes[0].Selected = true;
                _view.Nodes[0].Focus(0);
            }
        }

        internal bool AnythingChanged
        {
            get
            {
                return _bAnythingChanged;
            }
        }

        /// <summary>
        /// Both selection properties map the first selected view node to its model node. At most
        /// one of them is non-null, and both are null when nothing, or some other kind of node, is
        /// selected.
        /// </summary>
        private PlaceholderNode SelectedPlaceholderNode
        {
            get
            {
                return _view.GetModelNode(_view.SelectedNodes.Count > 0 ? _view.SelectedNodes[0] : null) as PlaceholderNode;
            }
        }

        private PlaceholderGroupNode SelectedPlaceholderGroupNode
        {
            get
            {
                return _view.GetModelNode(_view.SelectedNodes.Count > 0 ? _view.SelectedNodes[0] : null) as PlaceholderGroupNode;
            }
        }

        private void _view_SelectionChanged(object sender, EventArgs e)
        {
            // All optional parts are hidden first; the branches below show only those the
            // selection needs.
            _warningPictureBox.Visible = false;
            _warningLabel.Visible = false;
            _resolutionInfoLabel.Visible = false;
            _resolutionInfoTextBox.Visible = false;

            if(SelectedPlaceholderNode != null || SelectedPlaceholderGroupNode != null)
            {
                _resolutionLabel.Visible = true;
                _resolutionComboBox.Visible = true;
                _defaultResolutionLabel.Visible = true;
                _defaultResolutionTextBox.Visible = true;
            }
            else
            {
                _resolutionLabel.Visible = false;
                _resolutionComboBox.Visible = false;
                _defaultResolutionLabel.Visible = false;
                _defaultResolutionTextBox.Visible = false;
            }

            if(SelectedPlaceholderNode != null)
            {
                _resolutionLabel.Text = Strings.PlaceholderResolution;

                _resolutionComboBox.Items.Clear();
                _resolutionComboBox.DropDownStyle = ComboBoxStyle.DropDown;

                // The current resolution is listed first when it is set. Otherwise the default
                // entry comes first, so index 0 always matches the placeholder's present state.
                if(!string.IsNullOrEmpty(SelectedPlaceholderNode.Resolution))
                {
                    _resolutionComboBox.Items.Add(SelectedPlaceholderNode.Resolution);
                }
                _resolutionComboBox.Items.Add(Strings.DefaultResolutionParens);
                _resolutionComboBox.Items.Add(Strings.BrowseResolutionParens);

                // Changing the selected index changes the text, which can run
                // _resolutionComboBox_TextChanged. That handler writes back the same resolution,
                // or null for the default entry.
                _resolutionComboBox.SelectedIndex = 0;

                _defaultResolutionLabel.Text = Strings.DefaultPlaceholderResolution;
                _defaultResolutionTextBox.Text = string.IsNullOrEmpty(SelectedPlaceholderNode.DefaultResolution) ? 
                    Strings.NoDefaultResolutionParens : SelectedPlaceholderNode.DefaultResolution;

                _resolutionInfoLabel.Visible = true;
                _resolutionInfoTextBox.Visible = true;
                _resolutionInfoTextBox.Text = SelectedPlaceholderNode.ResolutionInfo;

                // A warning is shown when the placeholder shares its parent with at least one
                // sibling. The previous bitmap is disposed whenever a new one is assigned, so
                // repeated selection does not pile up images.
                if(SelectedPlaceholderNode.Parent != null &&
                    SelectedPlaceholderNode.Parent.ChildCount > 1)
                {
                    Image oldWarningImage = _warningPictureBox.Image;
                    _warningPictureBox.Image = System.Drawing.Bitmap.FromHicon(SystemIcons.Warning.Handle);
                    if(oldWarningImage != null)
                    {
                        oldWarningImage.Dispose();
                    }
                    _warningPictureBox.Visible = true;
                    _warningLabel.Visible = true;
                }
                else
                {
                    _warningPictureBox.Visible = false;
                    _warningLabel.Visible = false;
                }
            }
            else if(SelectedPlaceholderGroupNode != null)
            {
                _resolutionLabel.Text = Strings.LibraryGroupVersion;

                Version[] versions;
                Version selectedVersion;
                Version defaultVersion;
                GetLibraryGroupInfo(SelectedPlaceholderGroupNode, out versions, out selectedVersion, out defaultVersion);

                _resolutionComboBox.Items.Clear();
                // DropDownList allows only the listed versions, unlike the free-text placeholder
                // mode.
                _resolutionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

                foreach(Version version in versions)
                {
                    _resolutionComboBox.Items.Add(version);
                }

                // When no version is free of conflicts, or the chosen version is not in the list,
                // nothing is preselected.
                if(selectedVersion != null)
                {
                    int nIndex = Array.IndexOf(versions, selectedVersion);
                    if(nIndex >= 0)
                    {
                        _resolutionComboBox.SelectedIndex = nIndex;
                    }
                }

                _defaultResolutionLabel.Text = Strings.DefaultLibraryGroupVersion;
                _defaultResolutionTextBox.Text = defaultVersion != null ? defaultVersion.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Groups every profile entry of this group by from-version, each version mapping
        /// placeholder names to resolutions, and returns the versions sorted ascending.
        /// defaultVersion is the highest from-version among the entries that Resolve returns for
        /// the group's placeholders. selectedVersion is the first version, in dictionary order
        /// rather than sorted order, whose entries contradict no child's current resolution. For
        /// example, with child A = "x" and child B unset, a version mapping A to "x" qualifies and
        /// one mapping A to "y" does not.
        /// </summary>
        private void GetLibraryGroupInfo(PlaceholderGroupNode node, out Version[] versions, out Version selectedVersion, out Version defaultVersion)
        {
            System.Diagnostics.Debug.Assert(node != null);
            System.Diagnostics.Debug.Assert(Common.LibraryProfileMgr != null);

            LDictionary<Version, LDictionary<string, string>> versionsWithEntries = new LDictionary<Version, LDictionary<string, string>>();

            defaultVersion = null;

            foreach(ILibraryProfileEntry entry in Common.LibraryProfileMgr.GetEntries())
            {
                if(entry.GroupName == node.Name)
                {
                    LDictionary<string, string> value;
                    // TryGetValue leaves value null for an unseen version, so the default lookup
                    // and the dictionary creation run only for the first entry of each
                    // from-version.
                    versionsWithEntries.TryGetValue(GetFromVersion(entry), out value);
                    if(value == null)
                    {
                        ILibraryProfileEntry syslibEntry = Common.LibraryProfileMgr.Resolve(entry.PlaceholderName);
                        if(syslibEntry != null)
                        {
                            if(defaultVersion == null || GetFromVersion(syslibEntry) > defaultVersion)
                            {
                                defaultVersion = GetFromVersion(syslibEntry);
                            }
                        }

                        value = new LDictionary<string, string>();
                        versionsWithEntries[GetFromVersion(entry)] = value;
                    }

                    // A later entry for the same placeholder in the same version overwrites the
                    // earlier one.
                    value[entry.PlaceholderName] = entry.Resolution;
                }
            }

            LList<Version> listAvailableVersions = new LList<Version>(versionsWithEntries.Keys);
            listAvailableVersions.Sort();
            versions = listAvailableVersions.ToArray();

            selectedVersion = null;
            foreach(KeyValuePair<Version, LDictionary<string, string>> kv in versionsWithEntries)
            {
                bool bConflictingFound = false;
                for(int i = 0; i < node.ChildCount; i++)
                {
                    PlaceholderNode childNode = node.GetChild(i) as PlaceholderNode;
                    if(childNode != null)
                    {
                        string stValue = childNode.Resolution;
                        string stOtherValue;
                        kv.Value.TryGetValue(childNode.Name, out stOtherValue);
                        // A child with no resolution, or a placeholder missing from this version,
                        // never counts as a conflict.
                        if(stOtherValue != null && stValue != null && stValue != stOtherValue)
                        {
                            bConflictingFound = true;
                            break;
                        }
                    }
                }

                if(!bConflictingFound)
                {
                    selectedVersion = kv.Key;
                    break;
                }
            }
        }

        /// <summary>
        /// The default entry clears the resolution to null and the browse entry is ignored. Any
        /// other text, typed or selected, becomes the resolution at once; it is checked only when
        /// OK is pressed.
        /// </summary>
        private void _resolutionComboBox_TextChanged(object sender, EventArgs e)
        {
            if(SelectedPlaceholderNode != null)
            {
                if(_resolutionComboBox.Text == Strings.DefaultResolutionParens)
                {
                    SelectedPlaceholderNode.Resolution = null;
                }
                else if(_resolutionComboBox.Text != Strings.BrowseResolutionParens)
                {
                    SelectedPlaceholderNode.Resolution = _resolutionComboBox.Text;
                }
            }
        }

        /// <summary>
        /// Uses the lower bound of the range when the entry has one, else its single compiler
        /// version, else NULL_VERSION. Entries without any version therefore all share one key.
        /// </summary>
        private static Version GetFromVersion(ILibraryProfileEntry entry)
        {
            if(entry is ILibraryProfileEntry2)
            {
                return ((ILibraryProfileEntry2) entry).CompilerVersionRange.FromVersion;
            }
            else if(entry.CompilerVersion != null)
            {
                return entry.CompilerVersion;
            }
            else
            {
                return Common.NULL_VERSION;
            }
        }
        
        private void _resolutionComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if(SelectedPlaceholderNode != null)
            {
                _stDelayedResolutionComboBoxText = null;

                // On OK, the first selected library becomes pending text for the timer; on cancel,
                // the box returns to index 0. The text is not set directly inside this handler.
                if(_resolutionComboBox.SelectedItem as string == Strings.BrowseResolutionParens)
                {
                    AddManagedLibraryDialog dialog = new AddManagedLibraryDialog();
                    dialog.Initialize(Strings.BrowseResolutionCaption, Strings.BrowseResolutionDescription, false, -1, Guid.Empty);
                    if(dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        _stDelayedResolutionComboBoxText = dialog.SelectedLibraries[0];
                    }
                    else
                    {
                        _resolutionComboBox.SelectedIndex = 0;
                    }
                    dialog.Dispose();
                }
            }
            else if(SelectedPlaceholderGroupNode != null)
            {
                Version newGroupVersion = _resolutionComboBox.SelectedItem as Version;
                bool bDefaultResolutionSelected;
                try
                {
                    // An empty or unparsable default text makes the Version constructor throw,
                    // which counts as "not the default". When the chosen version equals the
                    // default, every child's resolution is set to null, meaning it follows the
                    // default.
                    bDefaultResolutionSelected = new Version(_defaultResolutionTextBox.Text) == newGroupVersion;
                }
                catch
                {
                    bDefaultResolutionSelected = false;
                }

                for(int i = 0; i < SelectedPlaceholderGroupNode.ChildCount; i++)
                {
                    PlaceholderNode placeholderChild = SelectedPlaceholderGroupNode.GetChild(i) as PlaceholderNode;
                    if(placeholderChild != null)
                    {
                        placeholderChild.Resolution = bDefaultResolutionSelected ?
                            null : Resolve(placeholderChild.Name, _resolutionComboBox.SelectedItem as Version);
                    }
                }
            }
        }

        /// <summary>
        /// Among the profile entries for the placeholder whose range contains groupVersion, returns
        /// the resolution of the one with the highest FromVersion, or null when none match or the
        /// name is null. For example, ranges [1.0, 2.0] → A and [1.5, 3.0] → B at version 1.8 both
        /// match, and B wins because 1.5 &gt; 1.0. An entry with only a single version is treated
        /// as a SingleCompilerVersion range.
        /// </summary>
        private string Resolve(string placeholderName, Version groupVersion)
        {
            if(placeholderName == null)
            {
                return null;
            }

            Version bestFromVersion = null;
            string stBestResolution = null;

            foreach(ILibraryProfileEntry entry in Common.LibraryProfileMgr.GetEntries(placeholderName))
            {
                ICompilerVersionRange versionRange;
                if(entry is ILibraryProfileEntry2)
                {
                    versionRange = ((ILibraryProfileEntry2) entry).CompilerVersionRange;
                }
                else if(entry.CompilerVersion != null)
                {
                    versionRange = new SingleCompilerVersion(entry.CompilerVersion);
                }
                else
                {
                    versionRange = new SingleCompilerVersion(Common.NULL_VERSION);
                }

                if(versionRange.FromVersion <= groupVersion && groupVersion <= versionRange.ToVersion)
                {
                    if(bestFromVersion == null || versionRange.FromVersion > bestFromVersion)
                    {
                        bestFromVersion = versionRange.FromVersion;
                        stBestResolution = entry.Resolution;
                    }
                }
            }

            return stBestResolution;
        }

        /// <summary>
        /// Runs every 200 ms while the dialog exists. Assigning the pending text raises
        /// TextChanged, which stores it as the placeholder's resolution.
        /// </summary>
        private void _delayedResolutionComboBoxTextTimer_Tick(object sender, EventArgs e)
        {
            if(_stDelayedResolutionComboBoxText != null)
            {
                _resolutionComboBox.Text = _stDelayedResolutionComboBoxText;
                _stDelayedResolutionComboBoxText = null;
            }
        }

        /// <summary>
        /// The first pass validates. A null resolution, meaning default, passes; any other value
        /// must parse as a display name. The first failure shows an error and sets DialogResult to
        /// None, which keeps the dialog open with nothing written.
        /// </summary>
        private void _okButton_Click(object sender, EventArgs e)
        {
            _bAnythingChanged = false;
            foreach(PlaceholderNode placeholder in ChangedPlaceholderNodes())
            {
                _bAnythingChanged = true;

                string stLibname;
                AbstractVersion dummy;
                string stVendor;
                if(placeholder.Resolution == null || Common.ParseDisplayName(placeholder.Resolution, out stLibname, out dummy, out stVendor))
                {
                    continue;
                }
                string stMessage = string.Format(Strings.InvalidPlaceholderResolution, placeholder.Name, placeholder.Resolution);
                SystemInstances.Engine.MessageService.Error(stMessage);
                DialogResult = DialogResult.None;

                return;
            }

            // With no changes, the dialog closes without fetching the object for modification.
            if(!_bAnythingChanged)
            {
                DialogResult = DialogResult.OK;
                return;
            }

            ILibManObject5 libManObject = _control.GetLibManObject(true) as ILibManObject5;
            // A null object keeps the dialog open without any message.
            if(libManObject == null)
            {
                DialogResult = DialogResult.None;
                return;
            }
            IPlaceholderRedirection placeholderRedirection = libManObject.PlaceholderRedirection;
            System.Diagnostics.Debug.Assert(placeholderRedirection != null);

            // The iterator is lazy, so this walks the tree again from the start; it sees the same
            // nodes the validation pass accepted.
            foreach(PlaceholderNode placeholder in ChangedPlaceholderNodes())
            {
                placeholderRedirection.SetRedirectedPlaceholderResolution(placeholder.Name, placeholder.Resolution);
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Visits only two levels, top-level placeholders and placeholders directly under a group,
        /// and yields those marked Changed. Deeper nodes are not visited.
        /// </summary>
        private IEnumerable<PlaceholderNode> ChangedPlaceholderNodes()
        {
            for(int i = 0; i < _model.Sentinel.ChildCount; i++)
            {
                ITreeTableNode node = _model.Sentinel.GetChild(i);
                if(node is PlaceholderNode && ((PlaceholderNode) node).Changed)
                {
                    yield return (PlaceholderNode) node;
                }
                else if(node is PlaceholderGroupNode)
                {
                    for(int j = 0; j < node.ChildCount; j++)
                    {
                        ITreeTableNode childNode = node.GetChild(j);
                        if(childNode is PlaceholderNode && ((PlaceholderNode) childNode).Changed)
                        {
                            yield return (PlaceholderNode) childNode;
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the resolution timer, so disposing it stops the
            // timer's ticks.
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
