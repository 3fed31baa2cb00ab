// Part of the stand-in for the platform: the event of the user management when a group of a project
// is added, changed or removed.
using System;

namespace PELTELOR.ElreVia.UserManagement
{
    public delegate void GroupEventHandler(object sender, GroupEventArgs e);

    public class GroupEventArgs : EventArgs
    {
        public GroupEventArgs(int nProjectHandle, Guid groupId)
        {
            ProjectHandle = nProjectHandle;
            GroupId = groupId;
        }

        public int ProjectHandle { get; private set; }

        public Guid GroupId { get; private set; }
    }
}
