// Part of the stand-in for the platform: the event of the user management when a user of a project is
// added, changed or removed.
using System;

namespace PELTELOR.ElreVia.UserManagement
{
    public delegate void UserEventHandler(object sender, UserEventArgs e);

    public class UserEventArgs : EventArgs
    {
        public UserEventArgs(int nProjectHandle, Guid userId)
        {
            ProjectHandle = nProjectHandle;
            UserId = userId;
        }

        public int ProjectHandle { get; private set; }

        public Guid UserId { get; private set; }
    }
}
