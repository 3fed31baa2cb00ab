/*
 * Holds the users of one device in two parallel stores: an ordered list for index access,
 * enumeration and saving, and a dictionary for lookup by name. Every add, remove and rename must
 * update both. Public operations check flag bits and ask the group list whether removal is allowed
 * before changing anything. Removals also drop the user's group memberships, and renames are
 * passed on to the group list. The NoCheck variants skip those checks and are used when rebuilding
 * from XML or from a device upload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    class DeviceUserList : IDeviceUserList
    {
        #region attributes

        private DeviceUserManagement _userMgmt;
        /// <summary>
        /// Every flag bit except AdminUser is set by default; Upload sets the flags directly and
        /// Load reads them from XML, replacing this value.
        /// </summary>
        private DeviceUserManagementFlags _flags = ~DeviceUserManagementFlags.AdminUser;
        /// <summary>
        /// Keeps insertion order for the int indexer, enumeration and Save; _dictionary maps each
        /// name to the same object.
        /// </summary>
        private LList<IDeviceUser> _list = new LList<IDeviceUser>();
        private LDictionary<string, IDeviceUser> _dictionary = new LDictionary<string, IDeviceUser>();

        #endregion

        #region construction and destruction

        internal DeviceUserList(DeviceUserManagement userMgmt)
        {
            if (userMgmt == null)
                throw new ArgumentNullException("userMgmt");

            _userMgmt = userMgmt;
        }

        #endregion

        #region properties

        /// <inheritdoc cref="IDeviceUserList.Flags"/>
        public DeviceUserManagementFlags Flags
        {
            get { return _flags; }
            internal set { _flags = value; }
        }

        #endregion
        #region IDeviceUserList Members

        /// <inheritdoc cref="IDeviceUserList"/>
        public int Count
        {
            get { return _list.Count; }
        }

        /// <inheritdoc cref="IDeviceUserList"/>
        public IDeviceUser this[int index]
        {
            get { return _list[index]; }
        }

        /// <inheritdoc cref="IDeviceUserList"/>
        public IDeviceUser this[string stName]
        {
            // Returns null when no user has that name; Add, AddNoCheck, Remove and Rename rely on
            // null to mean "absent".
            get
            {
                IDeviceUser user;
                _dictionary.TryGetValue(stName, out user);
                return user;
            }
        }

        /// <inheritdoc cref="IDeviceUserList"/>
        public IDeviceUser Add(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");

            // The duplicate check runs before the capability check, so a duplicate name reports
            // ArgumentException even when the list is not modifiable.
            if (this[stName] != null)
                throw new ArgumentException("A user with the specified name already exists.");

            // check if modifying device user list is supported by device
            if ((Flags & DeviceUserManagementFlags.DownloadSupported) != DeviceUserManagementFlags.DownloadSupported)
                throw new NotSupportedException();

            // New users get every flag bit except AdminUser, the same pattern the list uses by
            // default and AddOnlineUser sends to the device.
            DeviceUser user = new DeviceUser(_userMgmt, ~DeviceUserManagementFlags.AdminUser, stName);
            _list.Add(user);
            _dictionary.Add(stName, user);
            return user;
        }

        internal void AddNoCheck(DeviceUser user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            // A duplicate name is ignored silently, so when loading, the first entry with a given
            // name wins.
            if (this[user.Name] != null)
                return; // user already exists

            _list.Add(user);
            _dictionary.Add(user.Name, user);
        }

        /// <inheritdoc cref="IDeviceUserList.Remove"/>
        public bool Remove(string stName)
        {
            if (stName == null)
                throw new System.ArgumentNullException("stName");

            IDeviceUser user = this[stName];

            if (user != null)
            {
                // First the user's deletable bit and then the group list's CheckRemoveUser must
                // pass; only then are the stores changed, so a refusal leaves users and groups
                // untouched.
                if ((user.Flags & DeviceUserManagementFlags.UserDeletable) != DeviceUserManagementFlags.UserDeletable)
                    throw new NotSupportedException();

                // is user removable? is at least one admin user remaining?
                if (!_userMgmt.GroupListImpl.CheckRemoveUser(stName))
                    throw new NotSupportedException();

                _list.Remove(user);
                _dictionary.Remove(stName);
                // Memberships are dropped so that no group keeps naming a user who no longer
                // exists.
                _userMgmt.GroupListImpl.RemoveUserMemberships(stName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes without the deletable-flag or group checks, keeping the list, dictionary and
        /// group memberships in step.
        /// </summary>
        internal bool RemoveNoCheck(string stName)
        {
            if (stName == null)
                throw new System.ArgumentNullException("stName");

            IDeviceUser user = this[stName];

            if (user != null)
            {
                _list.Remove(user);
                _dictionary.Remove(stName);
                _userMgmt.GroupListImpl.RemoveUserMemberships(stName);
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IDeviceUserList.Clear"/>
        public void Clear()
        {
            // Takes a copy of the names so that dictionary entries can be removed while looping
            // over them.
            LList<string> names = new LList<string>(_dictionary.Keys);
            // Every user is validated before any is removed. For example, with three users where
            // the third is not deletable, the exception leaves all three in place.
            foreach (string stName in names)
            {
                IDeviceUser user = this[stName];
                if ((user.Flags & DeviceUserManagementFlags.UserDeletable) != DeviceUserManagementFlags.UserDeletable)
                    throw new NotSupportedException();
                // is user removable? is at least one admin user remaining?
                if (!_userMgmt.GroupListImpl.CheckRemoveUser(stName))
                    throw new NotSupportedException();
            }

            foreach (string stName in names)
            {
                IDeviceUser user = this[stName];
                _list.Remove(user);
                _dictionary.Remove(stName);
                _userMgmt.GroupListImpl.RemoveUserMemberships(stName);
            }
        }

        /// <summary>
        /// Empties the list without checks; Load calls it before reading the XML.
        /// </summary>
        internal void ClearNoCheck()
        {
            LList<string> names = new LList<string>(_dictionary.Keys);

            foreach (string stName in names)
            {
                IDeviceUser user = this[stName];
                _list.Remove(user);
                _dictionary.Remove(stName);
                _userMgmt.GroupListImpl.RemoveUserMemberships(stName);
            }
        }

        #endregion

        #region IEnumerable<IDeviceUser> Members

        /// <inheritdoc cref="IEnumerable"/>
        public IEnumerator<IDeviceUser> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <inheritdoc cref="IEnumerable"/>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region methods

        /// <summary>
        /// Only the dictionary key changes, because the list holds the same object reference. The
        /// DeviceUser updates its own name after this returns. Equal names return early, so
        /// renaming "a" to "a" is a no-op. Renaming "a" to "b" when "b" exists throws before
        /// anything changes.
        /// </summary>
        internal void Rename(string stOldName, string stNewName)
        {
            if (stOldName == null)
                throw new ArgumentNullException("stOldName");
            if (stNewName == null)
                throw new ArgumentNullException("stNewName");

            if (stOldName == stNewName)
                return;

            if (this[stNewName] != null)
                throw new ArgumentException("A user with the specified name already exists.");

            IDeviceUser user = this[stOldName];
            if (user == null)
                throw new ArgumentException("A user with the specified name does not exist.");

            _dictionary.Remove(stOldName);
            _dictionary.Add(stNewName, user);
            _userMgmt.GroupListImpl.RenameUser(stOldName, stNewName);
        }

        /// <summary>
        /// Replaces all contents: clears without checks, reads the list flags, then adds one user
        /// per child element named User and ignores other children.
        /// </summary>
        internal void Load(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            this.ClearNoCheck();

            _flags = XmlHelper.ReadFlagsAttribute(element);

            foreach (XmlNode childNode in element.ChildNodes)
            {
                if ((childNode is XmlElement) && childNode.Name == "User")
                    this.AddNoCheck(new DeviceUser(_userMgmt, (XmlElement)childNode));
            }
        }

        /// <summary>
        /// Writes a UserList element with the flags and then one User element per entry in list
        /// order. The cast to DeviceUser holds because both Add and AddNoCheck insert only
        /// DeviceUser objects.
        /// </summary>
        internal void Save(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartElement("UserList");

            XmlHelper.WriteFlagsAttribute(_flags, writer);

            foreach (DeviceUser user in _list)
                user.Save(writer);

            writer.WriteEndElement();
        }
        #endregion
    }
}
