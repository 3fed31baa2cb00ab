// Part of the stand-in for the platform: the users, groups and rights that a device keeps, read and
// written by the online manager.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.Online
{
    [Flags]
    public enum DeviceUserManagementFlags
    {
        None = 0
    }

    [Flags]
    public enum DevicePermissions
    {
        None = 0
    }

    public interface IDeviceUser { }

    public interface IDeviceUserList : IEnumerable<IDeviceUser> { }

    public interface IDeviceGroup { }

    public interface IDeviceGroupList : IEnumerable<IDeviceGroup> { }

    public interface IDeviceRightsObject { }

    public interface IDeviceRightsManagement { }

    public interface IDeviceUserManagement { }

    public interface IDeviceUserManagement2 : IDeviceUserManagement { }
}
