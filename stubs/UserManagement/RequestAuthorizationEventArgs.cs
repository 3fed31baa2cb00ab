// Part of the stand-in for the platform: the request of the user management for a user holding a
// permission (the login UI answers it by logging one in, or cancels it).
using System;

namespace PELTELOR.ElreVia.UserManagement
{
    public delegate void RequestAuthorizationEventHandler(object sender, RequestAuthorizationEventArgs e);

    public class RequestAuthorizationEventArgs : EventArgs
    {
        public RequestAuthorizationEventArgs(int nProjectHandle, IPermissionChecker checker, Guid permissionId)
        {
            ProjectHandle = nProjectHandle;
            PermissionChecker = checker;
            PermissionId = permissionId;
        }

        public int ProjectHandle { get; private set; }

        /// <summary>The checker of the permission asked for, or null where any logged on user will do.</summary>
        public IPermissionChecker PermissionChecker { get; private set; }

        public Guid PermissionId { get; private set; }

        public bool Cancel { get; set; }
    }
}
