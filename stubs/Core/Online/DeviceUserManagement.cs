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
        MaxPasswordLifetime = 0x1000,
        CanSetPermissions = 0x2000,
        IsAdministrator = 0x4000,
        SupportsAddUser = 0x8000,
        AllowEmpty = 0x10000,
        IsCrypted = 0x20000,
        IsLocked = 0x40000,
        SupportsDeleteGroup = 0x80000,
        SupportsDeleteUser = 0x100000,
        SupportsEditGroup = 0x200000,
        SupportsEditUser = 0x400000
    }

    [Flags]
    public enum DevicePermissions
    {
        None = 0,
        AddRemoveChildren = 0x1,
        Delete = 0x2,
        Execute = 0x4,
        ExecuteMethod = 0x8,
        Modify = 0x10,
        View = 0x20
    }

    public interface IDeviceUser
    {
        DeviceUserManagementFlags Flags { get; }

        string Name { get; set; }

        void SetPassword(string stPassword);

        string PasswordHash { get; set; }
    }

    public interface IDeviceUserList : IEnumerable<IDeviceUser>
    {
        /// <summary>The user of the name, null where there is none.</summary>
        IDeviceUser this[string stName] { get; }

        IDeviceUser this[int index] { get; }

        DeviceUserManagementFlags Flags { get; }

        int Count { get; }

        IDeviceUser Add(string stName);

        bool Remove(string stName);

        void Clear();
    }

    public interface IDeviceGroup
    {
        DeviceUserManagementFlags Flags { get; }

        string Name { get; set; }

        /// <summary>Whether the group would be its own member, through the new member.</summary>
        bool CheckCyclicMembership(string stNewGroupMember);

        IList<string> UserMembers { get; }

        IList<string> GroupMembers { get; }
    }

    public interface IDeviceGroupList : IEnumerable<IDeviceGroup>
    {
        /// <summary>The group of the name, null where there is none.</summary>
        IDeviceGroup this[string stName] { get; }

        IDeviceGroup this[int index] { get; }

        DeviceUserManagementFlags Flags { get; }

        int Count { get; }

        IDeviceGroup Add(string stName);

        bool Remove(string stName);

        void Clear();
    }

    public interface IDeviceRightsObject
    {
        IDeviceRightsObject[] ChildObjects { get; }

        bool GetPermissions(string stGroup, out DevicePermissions explicitelyAllowedPermissions, out DevicePermissions explicitelyDeniedPermissions);

        string Name { get; }

        void SetPermissions(string stGroup, DevicePermissions explicitelyAllowedPermissions, DevicePermissions explicitelyDeniedPermissions);
    }

    public interface IDeviceRightsManagement
    {
        /// <summary>Reads the rights from the XML that the device gave.</summary>
        void Load(XmlElement element);

        void Download();

        void Save(XmlWriter writer);

        IDeviceRightsObject[] TopLevelObjects { get; }

        void Upload();
    }

    public interface IDeviceUserManagement
    {
        /// <summary>Reads the users and groups from the XML that the device gave.</summary>
        void Load(XmlElement element);

        IDeviceUserList UserList { get; }

        IDeviceGroupList GroupList { get; }

        /// <summary>Writes the users and groups as XML (the form that Load reads).</summary>
        void Save(XmlWriter writer);

        /// <summary>Reads the users and groups from the device.</summary>
        void Upload();

        /// <summary>Writes the users and groups to the device.</summary>
        void Download();
    }

    public interface IDeviceUserManagement2 : IDeviceUserManagement { }
}
