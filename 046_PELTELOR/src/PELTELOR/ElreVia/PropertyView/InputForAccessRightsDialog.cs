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
        private ArrayList _nodeDataProperty;
        private IVisuUserManagement _userMgmt;
        private Guid _parentGuid;
        private List<IVisuAccessRightHotkeyInfo> _nodeDateHotkey;
        private ArrayList _retListProperty;
        private bool _bExternalVisu;
        private bool _bForPropView;
        private List<IVisuAccessRightHotkeyInfo> _retListHotkey;
        private bool bOnlyGroupNameList;
        private bool bNoUserMgmtConfigured;
        private bool bShowErrorProvider;

        public InputForAccessRightsDialog()
        {
            this._bForPropView = true;
            this._nodeDateHotkey = new List<IVisuAccessRightHotkeyInfo>();
            this._retListProperty = new ArrayList();
            this._retListHotkey = new List<IVisuAccessRightHotkeyInfo>();
        }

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
        /// Only the hotkey input and mode change. Previously collected return lists are kept.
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

        public ArrayList GetEntriesForPropertyDialog()
        {
            this.GetGroupsAndRights();
            return this._retListProperty;
        }

        /// <summary>
        /// Merges the configured user groups with the stored entries and appends the result to the
        /// return list of the current mode. The return lists are never cleared here, so each call
        /// adds another full set of entries.
        /// </summary>
        private void GetGroupsAndRights()
        {
            ArrayList userManagementSettings = this.GetUserManagementSettings();
            // Counts configured groups that found a stored entry. It is used below to detect
            // stored data that no longer matches the configuration.
            int num = 0;
            if (!this.bOnlyGroupNameList)
            {
                if (this._bForPropView)
                {
                    foreach (IVisuAccessRightInfo info in userManagementSettings)
                    {
                        // A null or empty stored list leaves every group at its default right.
                        if ((this._nodeDataProperty != null) && (this._nodeDataProperty.Count > 0))
                        {
                            foreach (IVisuAccessRightInfo info2 in this._nodeDataProperty)
                            {
                                if (info2.GroupId == info.GroupId)
                                {
                                    // The first stored entry with the same GroupId wins; later
                                    // duplicates are ignored.
                                    info.AccessRight = info2.AccessRight;
                                    num++;
                                    break;
                                }
                            }
                        }
                        // Every configured group is returned, matched or not, so groups without
                        // stored data keep None here or IsOperable true in the hotkey branch.
                        this._retListProperty.Add(info);
                    }
                }
                else
                {
                    foreach (IVisuAccessRightHotkeyInfo info3 in userManagementSettings)
                    {
                        if ((this._nodeDateHotkey != null) && (this._nodeDateHotkey.Count > 0))
                        {
                            foreach (IVisuAccessRightHotkeyInfo info4 in this._nodeDateHotkey)
                            {
                                if (info4.GroupId == info3.GroupId)
                                {
                                    info3.IsOperable = info4.IsOperable;
                                    num++;
                                    break;
                                }
                            }
                        }
                        this._retListHotkey.Add(info3);
                    }
                }
                // For external visualizations the stored entries must match the configuration
                // exactly. With three groups and two stored entries the counts differ; with three
                // and three but one unknown id, num is 2, not 3. An empty stored list never raises
                // the flag.
                if (this._bExternalVisu)
                {
                    if (this._bForPropView)
                    {
                        if (((userManagementSettings.Count != this._nodeDataProperty.Count) || (num != userManagementSettings.Count)) && (this._nodeDataProperty.Count > 0))
                        {
                            this.bShowErrorProvider = true;
                        }
                    }
                    else if (((userManagementSettings.Count != this._nodeDateHotkey.Count) || (num != userManagementSettings.Count)) && (this._nodeDateHotkey.Count > 0))
                    {
                        this.bShowErrorProvider = true;
                    }
                }
            }
            else
            {
                // Here the settings list is enumerated as group names, not info objects. Matching
                // therefore goes by name, and each entry gets GroupId -1 because no id is known.
                IVisuAccessRightInfo info5;
                IVisuAccessRightHotkeyInfo info6;
                if (this._bExternalVisu)
                {
                    if (this._bForPropView)
                    {
                        // Only the counts are compared in this branch; names that differ with
                        // equal counts are not flagged.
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
                foreach (string str in userManagementSettings)
                {
                    if (this._bForPropView)
                    {
                        info5 = (IVisuAccessRightInfo)ComponentManager.Singleton.CreateInstance(Utils.Guids.VisuAccessRightInfo);
                        info5.GroupName = str;
                        info5.GroupId = -1;
                        info5.AccessRight = VisuAccessRightType.None;
                        if ((this._nodeDataProperty != null) && (this._nodeDataProperty.Count > 0))
                        {
                            foreach (IVisuAccessRightInfo info7 in this._nodeDataProperty)
                            {
                                // Names are compared with string ==, which is ordinal and
                                // case-sensitive.
                                if (info7.GroupName == str)
                                {
                                    info5.AccessRight = info7.AccessRight;
                                    break;
                                }
                            }
                        }
                        this._retListProperty.Add(info5);
                    }
                    else
                    {
                        info6 = (IVisuAccessRightHotkeyInfo)ComponentManager.Singleton.CreateInstance(Utils.Guids.VisuAccessRightHotkey);
                        info6.GroupName = str;
                        info6.GroupId = -1;
                        info6.IsOperable = true;
                        if ((this._nodeDateHotkey != null) && (this._nodeDateHotkey.Count > 0))
                        {
                            foreach (IVisuAccessRightHotkeyInfo info8 in this._nodeDateHotkey)
                            {
                                if (info8.GroupName == str)
                                {
                                    info6.IsOperable = info8.IsOperable;
                                    break;
                                }
                            }
                        }
                        this._retListHotkey.Add(info6);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one default entry per configured group, typed by _bForPropView: None for property
        /// dialogs, IsOperable true for hotkeys. The list passed in is replaced by the out
        /// argument. Groups are read from _userMgmt only when the lookup returns true.
        /// </summary>
        private ArrayList GetUserManagementSettings()
        {
            IVisuAccessRightInfo info;
            IVisuAccessRightHotkeyInfo info2;
            ArrayList list = new ArrayList();
            if (this.GetVisuUserManagementObject(out list))
            {
                IVisuGroup[] all = this._userMgmt.GetGroups().GetAll();
                if ((all != null) && (all.Length > 0))
                {
                    foreach (IVisuGroup group in all)
                    {
                        if (this._bForPropView)
                        {
                            info = (IVisuAccessRightInfo)ComponentManager.Singleton.CreateInstance(Utils.Guids.VisuAccessRightInfo);
                            info.GroupName = group.Name;
                            info.GroupId = group.Id;
                            info.AccessRight = VisuAccessRightType.None;
                            list.Add(info);
                        }
                        else
                        {
                            info2 = (IVisuAccessRightHotkeyInfo)ComponentManager.Singleton.CreateInstance(Utils.Guids.VisuAccessRightHotkey);
                            info2.GroupName = group.Name;
                            info2.GroupId = group.Id;
                            info2.IsOperable = true;
                            list.Add(info2);
                        }
                    }
                }
                else
                {
                    // No groups means the flag is set and a message box is shown. The list comes
                    // back without group entries.
                    this.bNoUserMgmtConfigured = true;
                    MessageBox.Show(Strings.GetString("UserMgmt_NoGroups"), Strings.GetString("Information"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            return list;
        }

        /// <summary>
        /// Meaningful only after one of the GetEntries methods has run.
        /// </summary>
        public bool NoUserMgmtConfigured
        {
            get
            {
                return this.bNoUserMgmtConfigured;
            }
        }

        /// <summary>
        /// Set by GetGroupsAndRights and never reset in this class.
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
