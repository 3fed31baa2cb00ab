/*
 * Keeps the device's groups in insertion order together with a name index, and keeps cross-group
 * references consistent. Removing a group strips it from every remaining group's GroupMembers, and
 * renames of users or groups are pushed into every group's member lists. Public operations check
 * either the list flags or the target group's Delete flag, and also whether any group that would
 * lose a membership lacks RemoveMember. The NoCheck variants and Load skip these checks. Load and
 * Save round-trip a GroupList element holding one Group element per group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    internal class DeviceGroupList : IDeviceGroupList
    {
        #region Private fields

        private DeviceUserManagement _userMgmt = null;
        /// <summary>
        /// Starts with every flag bit set except MaxPasswordLifetime, until Load or the internal
        /// setter replaces it.
        /// </summary>
        private DeviceUserManagementFlags _flags = ~DeviceUserManagementFlags.MaxPasswordLifetime;
        private LList<IDeviceGroup> _list = new LList<IDeviceGroup>();
        /// <summary>
        /// Name index kept in step with _list; every add, remove and clear updates both.
        /// </summary>
        private LDictionary<string, IDeviceGroup> _dictionary = new LDictionary<string, IDeviceGroup>();
        #endregion

        #region Initialization

        internal DeviceGroupList(DeviceUserManagement userMgmt)
        {
            if (userMgmt == null)
                throw new ArgumentNullException("userMgmt");
            _userMgmt = userMgmt;
        }

        #endregion

        #region Public methods and properties

        public DeviceUserManagementFlags Flags
        {
            get { return _flags; }
            internal set { _flags = value; }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public IDeviceGroup this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// Lookup by name: an unknown name gives null instead of throwing, and the add, remove and
        /// rename paths use that as their existence test.
        /// </summary>
        public IDeviceGroup this[string stName]
        {
            get
            {
                IDeviceGroup group;
                _dictionary.TryGetValue(stName, out group);
                return group;
            }
        }

        /// <summary>
        /// Requires the GroupManagement flag on the list; the new group gets every flag bit except
        /// MaxPasswordLifetime and is appended at the end.
        /// </summary>
        public IDeviceGroup Add(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            if (this[stName] != null)
                throw new ArgumentException("A group with the specified name already exists.");
            if ((_flags & DeviceUserManagementFlags.GroupManagement) != DeviceUserManagementFlags.GroupManagement)
                throw new NotSupportedException();
            DeviceGroup group = new DeviceGroup(_userMgmt, ~DeviceUserManagementFlags.MaxPasswordLifetime, stName);
            _list.Add(group);
            _dictionary.Add(stName, group);
            return group;
        }

        /// <summary>
        /// Used by Load. A name that is already present is skipped silently, so when the XML holds
        /// two groups with one name, the first one stays.
        /// </summary>
        internal void AddNoCheck(DeviceGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (this[group.Name] != null) // A group with the name does already exist - nothing to do
                return;
            _list.Add(group);
            _dictionary.Add(group.Name, group);
        }

        /// <summary>
        /// Checks run before any change: the group's own Delete flag, then that no group holding it
        /// as a member lacks RemoveMember. Only then is it removed from both stores and from every
        /// remaining group's GroupMembers. An unknown name returns false.
        /// </summary>
        public bool Remove(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            IDeviceGroup group = this[stName];
            if (group != null)
            {
                if ((group.Flags & DeviceUserManagementFlags.Delete) != DeviceUserManagementFlags.Delete)
                    throw new NotSupportedException();
                if (!CheckRemoveGroup(stName))
                    throw new NotSupportedException();
                _list.Remove(group);
                _dictionary.Remove(stName);
                RemoveGroupMemberships(stName);
                return true;
            }
            else
                return false;
        }

        internal bool RemoveNoCheck(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            IDeviceGroup group = this[stName];
            if (group != null)
            {
                _list.Remove(group);
                _dictionary.Remove(stName);
                RemoveGroupMemberships(stName);
                return true;
            }
            else
                return false;
        }

        public void Clear()
        {
            LList<string> keysCopy = new LList<string>(_dictionary.Keys); // Make a copy because we modify the dictionary in the loop(s)
            // Check is separated to make the operation atomic
            foreach (string stName in keysCopy)
            {
                // The first pass throws NotSupportedException for any group without Delete, or any
                // group still held by a group without RemoveMember.
                IDeviceGroup group = this[stName];
                if ((group.Flags & DeviceUserManagementFlags.Delete) != DeviceUserManagementFlags.Delete)
                    throw new NotSupportedException();
                if (!CheckRemoveGroup(stName))
                    throw new NotSupportedException();
            }
            foreach (string stName in keysCopy)
            {
                IDeviceGroup group = this[stName];
                _list.Remove(group);
                _dictionary.Remove(stName);
                RemoveGroupMemberships(stName);
            }
        }

        internal void ClearNoCheck()
        {
            LList<string> keysCopy = new LList<string>(_dictionary.Keys); // Make a copy because we modify the dictionary in the loop(s)
            foreach (string stName in keysCopy)
            {
                IDeviceGroup group = this[stName];
                _list.Remove(group);
                _dictionary.Remove(stName);
                RemoveGroupMemberships(stName);
            }
        }

        public IEnumerator<IDeviceGroup> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Replaces the user's name in every group's UserMembers, keeping its position; groups
        /// without that user are left as they are. Each entry is cast to DeviceGroup by the loop.
        /// </summary>
        internal void RenameUser(string stOldName, string stNewName)
        {
            // Parameter checks
            if (stOldName == null)
                throw new ArgumentNullException("stOldName");
            if (stNewName == null)
                throw new ArgumentNullException("stNewName");
            foreach (DeviceGroup group in _list)
                group.UserMembersImpl.RenameNoCheck(stOldName, stNewName);
        }

        /// <summary>
        /// Re-keys the group in the name index and replaces the old name in every group's
        /// GroupMembers; _list order is unchanged. The group object's own name is not changed here;
        /// DeviceGroup sets it after this returns.
        /// </summary>
        internal void RenameGroup(string stOldName, string stNewName)
        {
            // Parameter checks
            if (stOldName == null)
                throw new ArgumentNullException("stOldName");
            if (stNewName == null)
                throw new ArgumentNullException("stNewName");
            // Renaming to the same name returns before the existence checks, so it does not fail
            // as a duplicate.
            if (stOldName == stNewName)
                return;
            // A group with new name must not already exist
            if (this[stNewName] != null)
                throw new ArgumentException("A group with the specified name already exists.");
            // A group with the old name must exist
            IDeviceGroup group = this[stOldName];
            if (group == null)
                throw new ArgumentException("A group with the specified name does not exist.");
            _dictionary.Remove(stOldName);
            _dictionary.Add(stNewName, group);
            foreach (DeviceGroup gr in _list)
                gr.GroupMembersImpl.RenameNoCheck(stOldName, stNewName);
        }

        /// <summary>
        /// Returns false if any group that contains the user lacks RemoveMember, and true
        /// otherwise, including when no group contains the user.
        /// </summary>
        internal bool CheckRemoveUser(string stName)
        {
            // Parameter checks
            if (stName == null)
                throw new ArgumentNullException("stName");
            foreach (IDeviceGroup group in _list)
                if (group.UserMembers.Contains(stName) && (group.Flags & DeviceUserManagementFlags.RemoveMember) != DeviceUserManagementFlags.RemoveMember)
                    return false;
            return true;
        }

        /// <summary>
        /// Removes the user from every group without checks, even when that takes the last user out
        /// of a group without AdministratorGroup.
        /// </summary>
        internal void RemoveUserMemberships(string stName)
        {
            // Parameter checks
            if (stName == null)
                throw new ArgumentNullException("stName");
            foreach (DeviceGroup group in _list)
                group.UserMembersImpl.RemoveNoCheck(stName);
        }

        /// <summary>
        /// Group-member counterpart of CheckRemoveUser, used by Remove and Clear before anything
        /// changes.
        /// </summary>
        private bool CheckRemoveGroup(string stName)
        {
            // Parameter checks
            if (stName == null)
                throw new ArgumentNullException("stName");
            foreach (IDeviceGroup group in _list)
                if ((group.Flags & DeviceUserManagementFlags.RemoveMember) != DeviceUserManagementFlags.RemoveMember && group.GroupMembers.Contains(stName))
                    return false;
            return true;
        }

        private void RemoveGroupMemberships(string stName)
        {
            // Parameter checks
            if (stName == null)
                throw new ArgumentNullException("stName");
            foreach (DeviceGroup gr in _list)
                gr.GroupMembersImpl.RemoveNoCheck(stName);
        }

        #endregion

        #region Import & export methods

        internal void Load(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            // Clears first, so a load replaces the whole content; the list flags come from the
            // element, and groups are added in document order through AddNoCheck.
            ClearNoCheck();
            _flags = XmlHelper.ReadFlagsAttribute(element);
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement && node.Name == "Group")
                    AddNoCheck(new DeviceGroup(_userMgmt, ((XmlElement) node)));
            }
        }

        internal void Save(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            // Written in the same shape that Load reads: flags on the GroupList element, then each
            // group in list order.
            writer.WriteStartElement("GroupList");
            XmlHelper.WriteFlagsAttribute(_flags, writer);
            foreach (DeviceGroup group in _list)
                group.Save(writer);
            writer.WriteEndElement();
        }

        #endregion
    }
}
