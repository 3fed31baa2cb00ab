// Part of the stand-in for the platform: the users, groups and rights that a device keeps, read and
// written by the online manager.
using System;
using System.Xml;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.Online
{
    /// <summary>What a user, group or list of the device allows (and how it is kept).</summary>
    [Flags]
    public enum DeviceUserManagementFlags
    {
        None = 0,
        Name = 0x1,
        Write = 0x2,
        Delete = 0x4,
        AddMember = 0x8,
        RemoveMember = 0x10,
        UserNameEditable = 0x20,
        UserDeletable = 0x40,
        Encrypted = 0x80,
        AdminUser = 0x100,
        AdministratorGroup = 0x200,
        GroupManagement = 0x400,
        DownloadSupported = 0x800,
        MaxPasswordLifetime = 0x1000
    }

    [Flags]
    public enum DevicePermissions
    {
        None = 0
    }

    public interface IDeviceUser
    {
        DeviceUserManagementFlags Flags { get; }
    }

    public interface IDeviceUserList : IEnumerable<IDeviceUser>
    {
        /// <summary>The user of the name, null where there is none.</summary>
        IDeviceUser this[string stName] { get; }
    }

    public interface IDeviceGroup
    {
        DeviceUserManagementFlags Flags { get; }

        IList<string> UserMembers { get; }

        IList<string> GroupMembers { get; }
    }

    public interface IDeviceGroupList : IEnumerable<IDeviceGroup>
    {
        /// <summary>The group of the name, null where there is none.</summary>
        IDeviceGroup this[string stName] { get; }
    }

    public interface IDeviceRightsObject
    {
        IDeviceRightsObject[] ChildObjects { get; }
    }

    public interface IDeviceRightsManagement
    {
        /// <summary>Reads the rights from the XML that the device gave.</summary>
        void Load(XmlElement element);
    }

    public interface IDeviceUserManagement
    {
        /// <summary>Reads the users and groups from the XML that the device gave.</summary>
        void Load(XmlElement element);
    }

    public interface IDeviceUserManagement2 : IDeviceUserManagement { }
}
