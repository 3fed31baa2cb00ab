// Part of the stand-in for the platform: the users, groups and rights that a device keeps, read and
// written by the online manager.
using System;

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

    public interface IDeviceUserList { }

    public interface IDeviceGroup { }

    public interface IDeviceGroupList { }

    public interface IDeviceRightsObject { }

    public interface IDeviceRightsManagement { }

    public interface IDeviceUserManagement { }

    public interface IDeviceUserManagement2 : IDeviceUserManagement { }
}
