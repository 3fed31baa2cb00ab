using System;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// Provides access to the user management part on an online device.
    /// </summary>
    class DeviceUserManagement : IDeviceUserManagement2
    {
        #region constants

        private static class OnlineService
        {
            internal const long UserManagement = 12L;
        }

        private static class ServiceTag
        {
            internal const ushort Error = 0xFF7F;
            internal const ushort UserListFlags = 1;
            internal const ushort GroupListFlags = 2;
            internal const ushort UserEntry = 0x81;
            internal const ushort GroupEntry = 0x82;
            internal const ushort UserName = 3;
            internal const ushort UserFlags = 4;
            internal const ushort UserPasswordHash = 5;
            internal const ushort GroupName = 3;
            internal const ushort GroupFlags = 4;
            internal const ushort GroupGroupMember = 6;
            internal const ushort GroupUserMember = 7;
        }

        private static class ErrorCodes
        {
            internal const ushort Success = 0;
            internal const ushort WrongPassword = 1;
            internal const ushort WrongUser = 2;
            internal const ushort AccessDenied = 16;
            internal const ushort RemovingLastAdminDenied = 24;
            internal const ushort NoManager = 0x0301;
        }

        #endregion

        #region attributes

        private IOnlineDevice _onlineDevice;
        private DeviceUserList _userList;
        private DeviceGroupList _groupList;

        #endregion

        #region construction and destruction

        /// <summary>
        /// Creates a new instance of <see cref="DeviceUserManagement"/>.
        /// </summary>
        /// <param name="onlineDevice">The device this object refers to.</param>
        internal DeviceUserManagement(IOnlineDevice onlineDevice)
        {
            if (onlineDevice == null)
                throw new ArgumentNullException("onlineDevice");

            _onlineDevice = onlineDevice;
            _userList = new DeviceUserList(this);
            _groupList = new DeviceGroupList(this);
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets an <see cref="IDeviceUserList"/> which contains the user list information.
        /// </summary>
        /// <remarks>
        /// A new <see cref="IDeviceUserList"/> object is created each time <see cref="Upload"/> is performed.
        /// </remarks>
        public IDeviceUserList UserList
        {
            get { return this.UserListImpl; }
        }

        internal DeviceUserList UserListImpl
        {
            get { return _userList; }
        }

        /// <summary>
        /// Gets an <see cref="IDeviceGroupList"/> which contains the group list information.
        /// </summary>
        /// <remarks>
        /// A new <see cref="IDeviceGroupList"/> object is created each time <see cref="Upload"/> is performed.
        /// </remarks>
        public IDeviceGroupList GroupList
        {
            get { return this.GroupListImpl; }
        }

        internal DeviceGroupList GroupListImpl
        {
            get { return _groupList; }
        }

        #endregion

        #region methods

        /// <summary>
        /// Uploads the current user settings from the online device.
        /// </summary>
        public void Upload()
        {
            _userList = new DeviceUserList(this);
            _groupList = new DeviceGroupList(this);

            bool bRead = false;

            // create service to upload the device user list
            ITaggedServiceWriter serviceWriter = _onlineDevice.CreateService(OnlineService.UserManagement, 0x0001);

            // execute it
            IServiceReader serviceReader = _onlineDevice.ExecuteService(serviceWriter);

            // read information from the service
            foreach (IServiceTagReader tagReader in serviceReader)
            {
                if (tagReader.TagId == ServiceTag.Error)
                {
                    OnlineUtility.ThrowResultException((ERROR)tagReader.ReadUShort());
                    return;
                }

                if (tagReader.TagId == ServiceTag.UserListFlags)
                {
                    _userList.Flags = (DeviceUserManagementFlags)(int)tagReader.ReadUInt();
                    bRead = true;
                }
                else if (tagReader.TagId == ServiceTag.GroupListFlags)
                {
                    _groupList.Flags = (DeviceUserManagementFlags)(int)tagReader.ReadUInt();
                    bRead = true;
                }
                else if (tagReader.TagId == ServiceTag.UserEntry)
                {
                    // get user data
                    string stName = null;
                    DeviceUserManagementFlags userFlags = (DeviceUserManagementFlags)0;
                    string stPasswordHash = null;
                    foreach (IServiceTagReader userTagReader in tagReader)
                    {
                        if (userTagReader.TagId == ServiceTag.UserName)
                            stName = userTagReader.ReadString(Encoding.ASCII);
                        else if (userTagReader.TagId == ServiceTag.UserFlags)
                            userFlags = (DeviceUserManagementFlags)(int)userTagReader.ReadUInt();
                        else if (userTagReader.TagId == ServiceTag.UserPasswordHash)
                            stPasswordHash = userTagReader.ReadString(Encoding.ASCII);
                    }

                    // insert new user object if valid
                    if (stName != null)
                    {
                        DeviceUser user = new DeviceUser(this, userFlags, stName);
                        _userList.AddNoCheck(user);
                        if (stPasswordHash != null)
                            user.SetPasswordHashNoCheck(stPasswordHash);
                    }

                    bRead = true;
                }
                else if (tagReader.TagId == ServiceTag.GroupEntry)
                {
                    // get group data
                    string stName = null;
                    DeviceUserManagementFlags groupFlags = (DeviceUserManagementFlags)0;
                    LList<string> lstrUserMembers = new LList<string>();
                    LList<string> lstrGroupMembers = new LList<string>();
                    foreach (IServiceTagReader groupTagReader in tagReader)
                    {
                        if (groupTagReader.TagId == ServiceTag.GroupName)
                            stName = groupTagReader.ReadString(Encoding.ASCII);
                        else if (groupTagReader.TagId == ServiceTag.GroupFlags)
                            groupFlags = (DeviceUserManagementFlags)(int)groupTagReader.ReadUInt();
                        else if (groupTagReader.TagId == ServiceTag.GroupUserMember)
                            lstrUserMembers.Add(groupTagReader.ReadString(Encoding.ASCII));
                        else if (groupTagReader.TagId == ServiceTag.GroupGroupMember)
                            lstrGroupMembers.Add(groupTagReader.ReadString(Encoding.ASCII));
                    }

                    // insert new group object if valid
                    if (stName != null)
                    {
                        DeviceGroup group = new DeviceGroup(this, groupFlags, stName, lstrUserMembers, lstrGroupMembers);
                        _groupList.AddNoCheck(group);
                    }

                    bRead = true;
                }
            }

            if (!bRead)
                 throw new OnlineManagerException(Strings.UserMgmtUploadFailed);
        }

        /// <summary>
        /// Downloads the current user settings to the online device.
        /// </summary>
        public void Download()
        {
            // create service to download the device user list
            ITaggedServiceWriter serviceWriter = _onlineDevice.CreateService(OnlineService.UserManagement, 0x0002);

            IDataNodeWriter dataNodeWriter;

            // create nodes for user list flags and group list flags
            dataNodeWriter = serviceWriter.AddDataTag(ServiceTag.UserListFlags, ContentAlignment.Align40);
            dataNodeWriter.Write((uint)(int)_userList.Flags);
            dataNodeWriter = serviceWriter.AddDataTag(ServiceTag.GroupListFlags, ContentAlignment.Align40);
            dataNodeWriter.Write((uint)(int)_groupList.Flags);

            // create nodes for all device users
            foreach (DeviceUser user in _userList)
            {
                // create node to contain user information
                IComplexNodeWriter userWriter = serviceWriter.AddComplexTag(ServiceTag.UserEntry);

                // name
                IDataNodeWriter writer = userWriter.AddDataTag(ServiceTag.UserName, ContentAlignment.Align42);
                writer.Write(user.Name, Encoding.ASCII);
                writer.AlignWithFillByte(0x00);

                // flags
                writer = userWriter.AddDataTag(ServiceTag.UserFlags, ContentAlignment.Align40);
                writer.Write((uint) user.Flags);

                // password hash
                writer = userWriter.AddDataTag(ServiceTag.UserPasswordHash, ContentAlignment.Align42);
                writer.Write(user.PasswordHash, Encoding.ASCII);
                writer.AlignWithFillByte(0x00);
            }

            // create nodes for all device groups
            foreach (DeviceGroup group in _groupList)
            {
                // create node to contain group information
                IComplexNodeWriter groupWriter = serviceWriter.AddComplexTag(ServiceTag.GroupEntry);

                // name
                IDataNodeWriter writer = groupWriter.AddDataTag(ServiceTag.GroupName, ContentAlignment.Align42);
                writer.Write(group.Name, Encoding.ASCII);
                writer.AlignWithFillByte(0x00);

                // flags
                writer = groupWriter.AddDataTag(ServiceTag.GroupFlags, ContentAlignment.Align40);
                writer.Write((uint)group.Flags);

                // user members
                foreach (string stUserMember in group.UserMembers)
                {
                    writer = groupWriter.AddDataTag(ServiceTag.GroupUserMember, ContentAlignment.Align42);
                    writer.Write(stUserMember, Encoding.ASCII);
                    writer.AlignWithFillByte(0x00);
                }

                // group members
                foreach (string stGroupMember in group.GroupMembers)
                {
                    writer = groupWriter.AddDataTag(ServiceTag.GroupGroupMember, ContentAlignment.Align42);
                    writer.Write(stGroupMember, Encoding.ASCII);
                    writer.AlignWithFillByte(0x00);
                }
            }

            // execute it
            IServiceReader serviceReader = _onlineDevice.ExecuteService(serviceWriter);

            // read information from the service
            foreach (IServiceTagReader tagReader in serviceReader)
            {
                if (tagReader.TagId == ServiceTag.Error)
                {
                    ushort usErrorCode = tagReader.ReadUShort();
                    if (usErrorCode == ErrorCodes.AccessDenied)
                        throw new OnlineManagerException(Strings.OnlineUserMgmt_UploadFirst);
                    OnlineUtility.ThrowResultException((ERROR)usErrorCode);
                    return;
                }
            }
        }

        /// <summary>
        /// Loads the user settings from an XML element.
        /// </summary>
        /// <param name="element">Xml element that contains the user settings.</param>
        public void Load(XmlElement element)
        {
            if (element == null)
                throw new System.ArgumentNullException("element");

            foreach (XmlNode childNode in element.ChildNodes)
            {
                if ((childNode is XmlElement) && childNode.Name == "UserList")
                    _userList.Load((XmlElement)childNode);
                else if ((childNode is XmlElement) && childNode.Name == "GroupList")
                    _groupList.Load((XmlElement)childNode);
            }
        }

        /// <summary>
        /// Saves the user settings to an XML writer.
        /// </summary>
        /// <param name="writer">Opened xml writer to write the user settings.</param>
        public void Save(XmlWriter writer)
        {
            if (writer == null)
                throw new System.ArgumentNullException("writer");

            writer.WriteStartElement("DeviceUserManagement");

            _userList.Save(writer);

            _groupList.Save(writer);

            writer.WriteEndElement();
        }

        #endregion

        #region IDeviceUserManagement2 Members

        /// <summary>
        /// Gets the online device this object refers to.
        /// </summary>
        /// <returns>Online device.</returns>
        public IOnlineDevice OnlineDevice
        {
            get { return _onlineDevice; }
        }

        /// <summary>
        /// Adds a new user to the online device.
        /// </summary>
        /// <param name="userName">Name of the new user.</param>
        /// <param name="userPassword">Password of the new user.</param>
        public void AddOnlineUser(string userName, string userPassword)
        {
            // create service to complete the operation
            ITaggedServiceWriter serviceWriter = _onlineDevice.CreateService(OnlineService.UserManagement, 0x0005);

            // name
            IComplexNodeWriter writer = serviceWriter.AddComplexTag(ServiceTag.UserEntry);
            IDataNodeWriter node = writer.AddDataTag(ServiceTag.UserName, ContentAlignment.Align42);
            node.Write(userName, Encoding.ASCII);
            node.AlignWithFillByte(0x00);

            // flags
            node = writer.AddDataTag(ServiceTag.UserFlags, ContentAlignment.Align40);
            node.Write(unchecked((uint)~DeviceUserManagementFlags.AdminUser));

            // password hash
            node = writer.AddDataTag(ServiceTag.UserPasswordHash, ContentAlignment.Align42);
            node.Write(userPassword, Encoding.ASCII);
            node.AlignWithFillByte(0x00);

            // execute it
            IServiceReader serviceReader = _onlineDevice.ExecuteService(serviceWriter);

            // read information from the service
            foreach (IServiceTagReader tagReader in serviceReader)
            {
                if (tagReader.TagId == ServiceTag.Error)
                {
                    ushort usErrorCode = tagReader.ReadUShort();
                    if (usErrorCode == ErrorCodes.NoManager)
                        throw new OnlineManagerException(Strings.OnlineUser_NoUserMgrAvailable);
                    if (usErrorCode != ErrorCodes.Success)
                        OnlineUtility.ThrowResultException((ERROR)usErrorCode);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes an user from the online device.
        /// </summary>
        /// <param name="userName">Name of the user to remove.</param>
        /// <param name="userPassword">Password of the user to remove.</param>
        public void RemoveOnlineUser(string userName, string userPassword)
        {
            // create service to complete the operation
            ITaggedServiceWriter serviceWriter = _onlineDevice.CreateService(OnlineService.UserManagement, 0x0006);

            // name
            IComplexNodeWriter writer = serviceWriter.AddComplexTag(ServiceTag.UserEntry);
            IDataNodeWriter node = writer.AddDataTag(ServiceTag.UserName, ContentAlignment.Align42);
            node.Write(userName, Encoding.ASCII);
            node.AlignWithFillByte(0x00);

            // flags
            node = writer.AddDataTag(ServiceTag.UserFlags, ContentAlignment.Align40);
            node.Write(unchecked((uint)~DeviceUserManagementFlags.AdminUser));

            // password hash
            node = writer.AddDataTag(ServiceTag.UserPasswordHash, ContentAlignment.Align42);
            node.Write(userPassword, Encoding.ASCII);
            node.AlignWithFillByte(0x00);

            // execute it
            IServiceReader serviceReader = _onlineDevice.ExecuteService(serviceWriter);

            // read information from the service
            foreach (IServiceTagReader tagReader in serviceReader)
            {
                if (tagReader.TagId == ServiceTag.Error)
                {
                    ushort usErrorCode = tagReader.ReadUShort();
                    if (usErrorCode == ErrorCodes.NoManager)
                        throw new OnlineManagerException(Strings.OnlineUser_NoUserMgrAvailable);
                    if (usErrorCode == ErrorCodes.WrongUser)
                        throw new OnlineManagerException(Strings.OnlineUser_WrongUser);
                    if (usErrorCode == ErrorCodes.WrongPassword)
                        throw new OnlineManagerException(Strings.OnlineUser_WrongPassword);
                    if (usErrorCode == ErrorCodes.RemovingLastAdminDenied)
                        throw new OnlineManagerException(Strings.OnlineUser_CannotRemoveLastAdmin);
                    OnlineUtility.ThrowResultException((ERROR)usErrorCode);
                    return;
                }
            }
        }

        /// <summary>
        /// Changes the password of an user on current online device.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="userPassword">Password of the user.</param>
        public void ChangePasswordOnlineUser(string userName, string userPassword)
        {
            // create service to complete the operation
            ITaggedServiceWriter serviceWriter = _onlineDevice.CreateService(OnlineService.UserManagement, 0x0007);

            // name
            IComplexNodeWriter writer = serviceWriter.AddComplexTag(ServiceTag.UserEntry);
            IDataNodeWriter node = writer.AddDataTag(ServiceTag.UserName, ContentAlignment.Align42);
            node.Write(userName, Encoding.ASCII);
            node.AlignWithFillByte(0x00);

            // flags
            node = writer.AddDataTag(ServiceTag.UserFlags, ContentAlignment.Align40);
            node.Write(unchecked((uint)~DeviceUserManagementFlags.AdminUser));

            // password hash
            node = writer.AddDataTag(ServiceTag.UserPasswordHash, ContentAlignment.Align42);
            node.Write(userPassword, Encoding.ASCII);
            node.AlignWithFillByte(0x00);

            // execute it
            IServiceReader serviceReader = _onlineDevice.ExecuteService(serviceWriter);

            // read information from the service
            foreach (IServiceTagReader tagReader in serviceReader)
            {
                if (tagReader.TagId == ServiceTag.Error)
                {
                    ushort usErrorCode = tagReader.ReadUShort();
                    if (usErrorCode == ErrorCodes.NoManager)
                        throw new OnlineManagerException(Strings.OnlineUser_NoUserMgrAvailable);
                    if (usErrorCode != ErrorCodes.Success)
                        OnlineUtility.ThrowResultException((ERROR)usErrorCode);
                    return;
                }
            }
        }
        #endregion
    }
}
