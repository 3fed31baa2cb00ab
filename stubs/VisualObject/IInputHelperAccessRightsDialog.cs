// Part of the stand-in for the platform: the interface IInputHelperAccessRightsDialog of the visualization parts
// (part 046's InputForAccessRightsDialog {A73CC1AF-...} implements it): the user groups' access rights of an
// element or hotkey, merged from the configured groups and the stored entries.
using System;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualObject
{
    public interface IInputHelperAccessRightsDialog
    {
        void InitializeForHotkeys(List<IVisuAccessRightHotkeyInfo> nodeGroupsAndRights, Guid ParentGuid, bool FromPropView);

        List<IVisuAccessRightHotkeyInfo> GetEntriesForHotkeyDialog();

        ArrayList GetEntriesForPropertyDialog();

        bool NoUserMgmtConfigured { get; }

        bool ShowErrorProvider { get; }
    }
}
