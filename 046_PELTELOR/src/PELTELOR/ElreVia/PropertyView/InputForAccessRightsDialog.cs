/*
 * Builds the access-right lists a dialog shows by merging the groups of a visualization user
 * management with entries stored earlier for a node. The _bForPropView flag picks the mode:
 * property mode works on IVisuAccessRightInfo entries carrying an access right, and hotkey mode
 * works on IVisuAccessRightHotkeyInfo entries carrying an operable flag. A caller passes the
 * stored entries through a constructor or InitializeForHotkeys, then calls
 * GetEntriesForPropertyDialog or GetEntriesForHotkeyDialog, which runs the merge and returns the
 * list for that mode. Entries are matched by group id, or by group name when only names are
 * available; NoUserMgmtConfigured and ShowErrorProvider report conditions found during the merge.
 */
namespace PELTELOR.ElreVia.PropertyView
{
    using PELTELOR.ElreVia;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.VisualElem;
    using PELTELOR.ElreVia.VisualObject;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Utils = Utilities;
    [TypeGuid("{A73CC1AF-193D-4757-815E-01562EF43E94}")]
    public partial class InputForAccessRightsDialog : IInputHelperAccessRightsDialog
    {
        /// <summary>
        /// Stored property entries from the constructor; null after the parameterless constructor,
        /// and compared by reference, not copied.
        /// </summary>
        private ArrayList _nodeDataProperty;
        private IVisuUserManagement _userMgmt;
        private Guid _parentGuid;
        /// <summary>
        /// Stored hotkey entries; starts as an empty list and is replaced by InitializeForHotkeys.
        /// </summary>
        private List<IVisuAccessRightHotkeyInfo> _nodeDateHotkey;
        /// <summary>
        /// Result list for property mode, filled by GetGroupsAndRights.
        /// </summary>
        private ArrayList _retListProperty;
        private bool _bExternalVisu;
        private bool _bForPropView;
        /// <summary>
        /// Result list for hotkey mode, filled by GetGroupsAndRights.
        /// </summary>
        private List<IVisuAccessRightHotkeyInfo> _retListHotkey;
        /// <summary>
        /// When set, GetGroupsAndRights reads the settings as plain group name strings and matches
        /// stored entries by name instead of id.
        /// </summary>
        private bool bOnlyGroupNameList;
        private bool bNoUserMgmtConfigured;
        /// <summary>
        /// Set when an external visualization's stored entries do not line up with the configured
        /// groups.
        /// </summary>
        private bool bShowErrorProvider;

        /// <summary>
        /// Starts in property mode with no stored property entries and an empty stored hotkey list.
        /// </summary>
        public InputForAccessRightsDialog()
        {
            this._bForPropView = true;
            this._nodeDateHotkey = new List<IVisuAccessRightHotkeyInfo>();
            this._retListProperty = new ArrayList();
            this._retListHotkey = new List<IVisuAccessRightHotkeyInfo>();
        }

        /// <summary>
        /// FromPropView overrides the default property mode set just above.
        /// </summary>
        public InputForAccessRightsDialog(ArrayList nodeGroupsAndRights, Guid ParentGuid, bool FromPropView)
        {
            this._bForPropView = true;
            this._nodeDateHotkey = new List<IVisuAccessRightHotkeyInfo>();
            this._retListProperty = new ArrayList();
            this._retListHotkey = new List<IVisuAccessRightHotkeyInfo>();
            this._nodeDataProperty = nodeGroupsAndRights;
            this._parentGuid = ParentGuid;
            this._bForPropView = FromPropView;
        }

        /// <summary>
        /// GetEntriesForHotkeyDialog only gets a filled list when FromPropView is false, because
        /// _retListHotkey is filled only in hotkey mode.
        /// </summary>
        public void InitializeForHotkeys(List<IVisuAccessRightHotkeyInfo> nodeGroupsAndRights, Guid ParentGuid, bool FromPropView)
        {
            this._nodeDateHotkey = nodeGroupsAndRights;
            this._parentGuid = ParentGuid;
            this._bForPropView = FromPropView;
        }

        public List<IVisuAccessRightHotkeyInfo> GetEntriesForHotkeyDialog()
        {
            this.GetGroupsAndRights();
            return this._retListHotkey;
        }

        /// <summary>
        /// The returned list stays empty unless the instance is in property mode.
        /// </summary>
        public ArrayList GetEntriesForPropertyDialog()
        {
            this.GetGroupsAndRights();
            return this._retListProperty;
        }

        /// <summary>
        /// Each configured group yields exactly one result entry; a stored entry with the same
        /// group id (or name) supplies its value, otherwise the default stays (None for access
        /// rights, operable for hotkeys). Example: groups with ids 1 and 2 and one stored entry for
        /// id 2 give two results, only the second taking the stored value, and matchedCount ends at
        /// 1.
        /// </summary>
        private void GetGroupsAndRights()
        {
            ArrayList userManagementSettings = this.GetUserManagementSettings();
            int matchedCount = 0;
            if (!this.bOnlyGroupNameList)
            {
                if (this._bForPropView)
                {
                    // The entries from the settings list are changed in place and then added to
                    // the result, and the break makes the first stored entry with a matching id
                    // win.
                    foreach (IVisuAccessRightInfo groupRight in userManagementSettings)
                    {
                        if ((this._nodeDataProperty != null) && (this._nodeDataProperty.Count > 0))
                        {
                            foreach (IVisuAccessRightInfo storedRight in this._nodeDataProperty)
                            {
                                if (storedRight.GroupId == groupRight.GroupId)
                                {
                                    groupRight.AccessRight = storedRight.AccessRight;
                                    matchedCount++;
                                    break;
                                }
                            }
                        }
                        this._retListProperty.Add(groupRight);
                    }
                }
                else
                {
                    foreach (IVisuAccessRightHotkeyInfo groupHotkey in userManagementSettings)
                    {
                        if ((this._nodeDateHotkey != null) && (this._nodeDateHotkey.Count > 0))
                        {
                            foreach (IVisuAccessRightHotkeyInfo storedHotkey in this._nodeDateHotkey)
                            {
                                if (storedHotkey.GroupId == groupHotkey.GroupId)
                                {
                                    groupHotkey.IsOperable = storedHotkey.IsOperable;
                                    matchedCount++;
                                    break;
                                }
                            }
                        }
                        this._retListHotkey.Add(groupHotkey);
                    }
                }
                // For external visualizations the stored entries must match the configuration
                // exactly. With three groups and two stored entries the counts differ; with three
                // and three but one unknown id, matchedCount is 2, not 3. An empty stored list never raises
                // the flag.
                if (this._bExternalVisu)
                {
                    if (this._bForPropView)
                    {
                        if (((userManagementSettings.Count != this._nodeDataProperty.Count) || (matchedCount != userManagementSettings.Count)) && (this._nodeDataProperty.Count > 0))
                        {
                            this.bShowErrorProvider = true;
                        }
                    }
                    else if (((userManagementSettings.Count != this._nodeDateHotkey.Count) || (matchedCount != userManagementSettings.Count)) && (this._nodeDateHotkey.Count > 0))
                    {
                        this.bShowErrorProvider = true;
                    }
                }
            }
            else
            {
                // Only names are known here, so each new entry gets GroupId -1 and takes its
                // stored value from the first stored entry with the same name.
                IVisuAccessRightInfo newRight;
                IVisuAccessRightHotkeyInfo newHotkey;
                if (this._bExternalVisu)
                {
                    if (this._bForPropView)
                    {
                        // Without id matching only the counts can be compared: three names against
                        // two stored entries raise the flag, while an empty stored list never
                        // does.
                        if ((userManagementSettings.Count != this._nodeDataProperty.Count) && (this._nodeDataProperty.Count > 0))
                        {
                            this.bShowErrorProvider = true;
                        }
                    }
                    else if ((userManagementSettings.Count != this._nodeDateHotkey.Count) && (this._nodeDateHotkey.Count > 0))
                    {
                        this.bShowErrorProvider = true;
                    }
                }
                // Each element is cast to string, so in this mode the settings list must hold
                // group names rather than info objects.
                foreach (string groupName in userManagementSettings)
                {
                    if (this._bForPropView)
                    {
                        newRight = (IVisuAccessRightInfo)ComponentManager.Singleton.CreateInstance(Utils.Guids.VisuAccessRightInfo);
                        newRight.GroupName = groupName;
                        newRight.GroupId = -1;
                        newRight.AccessRight = VisuAccessRightType.None;
                        if ((this._nodeDataProperty != null) && (this._nodeDataProperty.Count > 0))
                        {
                            foreach (IVisuAccessRightInfo storedRight in this._nodeDataProperty)
                            {
                                if (storedRight.GroupName == groupName)
                                {
                                    newRight.AccessRight = storedRight.AccessRight;
                                    break;
                                }
                            }
                        }
                        this._retListProperty.Add(newRight);
                    }
                    else
                    {
                        newHotkey = (IVisuAccessRightHotkeyInfo)ComponentManager.Singleton.CreateInstance(Utils.Guids.VisuAccessRightHotkey);
                        newHotkey.GroupName = groupName;
                        newHotkey.GroupId = -1;
                        // Defaulting to operable means a group missing from the stored list can
                        // still use the hotkey.
                        newHotkey.IsOperable = true;
                        if ((this._nodeDateHotkey != null) && (this._nodeDateHotkey.Count > 0))
                        {
                            foreach (IVisuAccessRightHotkeyInfo storedHotkey in this._nodeDateHotkey)
                            {
                                if (storedHotkey.GroupName == groupName)
                                {
                                    newHotkey.IsOperable = storedHotkey.IsOperable;
                                    break;
                                }
                            }
                        }
                        this._retListHotkey.Add(newHotkey);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one fresh default entry per configured group, typed for the current mode, or
        /// whatever list the user management lookup produced when that lookup reports false.
        /// </summary>
        private ArrayList GetUserManagementSettings()
        {
            IVisuAccessRightInfo rightInfo;
            IVisuAccessRightHotkeyInfo hotkeyInfo;
            ArrayList settings = new ArrayList();
            // The out argument replaces the list created above; only when the call returns true
            // are group entries appended from _userMgmt.
            if (this.GetVisuUserManagementObject(out settings))
            {
                IVisuGroup[] all = this._userMgmt.GetGroups().GetAll();
                if ((all != null) && (all.Length > 0))
                {
                    foreach (IVisuGroup group in all)
                    {
                        if (this._bForPropView)
                        {
                            rightInfo = (IVisuAccessRightInfo)ComponentManager.Singleton.CreateInstance(Utils.Guids.VisuAccessRightInfo);
                            rightInfo.GroupName = group.Name;
                            rightInfo.GroupId = group.Id;
                            rightInfo.AccessRight = VisuAccessRightType.None;
                            settings.Add(rightInfo);
                        }
                        else
                        {
                            hotkeyInfo = (IVisuAccessRightHotkeyInfo)ComponentManager.Singleton.CreateInstance(Utils.Guids.VisuAccessRightHotkey);
                            hotkeyInfo.GroupName = group.Name;
                            hotkeyInfo.GroupId = group.Id;
                            hotkeyInfo.IsOperable = true;
                            settings.Add(hotkeyInfo);
                        }
                    }
                }
                else
                {
                    // With no groups the flag is set, an information box is shown, and an empty
                    // list is returned, so the merge produces no entries.
                    this.bNoUserMgmtConfigured = true;
                    MessageBox.Show(Strings.GetString("UserMgmt_NoGroups"), Strings.GetString("Information"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            return settings;
        }

        /// <summary>
        /// True after a lookup found a user management with no groups.
        /// </summary>
        public bool NoUserMgmtConfigured
        {
            get
            {
                return this.bNoUserMgmtConfigured;
            }
        }

        /// <summary>
        /// Only meaningful after one of the GetEntries methods has run the merge.
        /// </summary>
        public bool ShowErrorProvider
        {
            get
            {
                return this.bShowErrorProvider;
            }
        }
    }
}
