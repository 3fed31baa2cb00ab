/*
 * Holds one named group of a device's user management: its permission flags, its ordered user
 * members and its nested group members. A group is built either from explicit values or from a
 * Group XML element, and Save writes it back in the same shape. Every public change is gated first
 * by the group's flags and then by a per-list hook that checks the name against the owning
 * DeviceUserManagement's user or group list. The internal NoCheck paths skip both checks and are
 * used when loading or when renames and removals are propagated. A rename goes through the group
 * list first, so that other groups' member lists follow the new name.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    internal class DeviceGroup : IDeviceGroup
    {
        #region Private fields

        /// <summary>
        /// Owner used to look up users and groups by name and to propagate renames; it is set once
        /// in a constructor and is never null.
        /// </summary>
        private DeviceUserManagement _userMgmt = null;
        /// <summary>
        /// Permission bits of this group, checked by the Name setter and by both member lists
        /// before they change anything.
        /// </summary>
        private DeviceUserManagementFlags _flags = 0;
        private string _stName = null;
        private MemberList _userMembers = null;
        private MemberList _groupMembers = null;
        #endregion

        #region Initialization

        internal DeviceGroup(DeviceUserManagement userMgmt, DeviceUserManagementFlags flags, string stName)
        {
            if (userMgmt == null)
                throw new ArgumentNullException("userMgmt");
            if (stName == null)
                throw new ArgumentNullException("stName");
            _userMgmt = userMgmt;
            _flags = flags;
            _stName = stName;
            _userMembers = new UserMemberList(this);
            _groupMembers = new GroupMemberList(this);
        }

        internal DeviceGroup(DeviceUserManagement userMgmt, XmlElement element)
        {
            if (userMgmt == null)
                throw new ArgumentNullException("userMgmt");
            if (element == null)
                throw new ArgumentNullException("element");
            _userMgmt = userMgmt;
            // Reads the attributes and children that Save writes. Members are added without
            // checking that the named users or groups exist; a name that repeats within one kind
            // still throws ArgumentException.
            _flags = XmlHelper.ReadFlagsAttribute(element);
            _stName = element.GetAttribute("Name");
            _userMembers = new UserMemberList(this);
            _groupMembers = new GroupMemberList(this);
            // Only UserMember and GroupMember element children count; text, comments and other
            // elements are ignored.
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement && node.Name == "UserMember")
                    _userMembers.AddNoCheck(node.InnerText);
                else if (node is XmlElement && node.Name == "GroupMember")
                    _groupMembers.AddNoCheck(node.InnerText);
            }
        }

        /// <summary>
        /// Chains to the plain constructor for the null checks on owner and name, then adds both
        /// sequences unchecked; a repeated name in either sequence throws ArgumentException from
        /// InsertNoCheck.
        /// </summary>
        internal DeviceGroup(DeviceUserManagement userMgmt, DeviceUserManagementFlags flags, string stName, IEnumerable<string> userMembers, IEnumerable<string> groupMembers)
            : this(userMgmt, flags, stName)
        {
            if (userMembers == null)
                throw new ArgumentNullException("userMembers");
            if (groupMembers == null)
                throw new ArgumentNullException("groupMembers");
            foreach (string member in userMembers)
                _userMembers.AddNoCheck(member);
            foreach (string member in groupMembers)
                _groupMembers.AddNoCheck(member);
        }

        #endregion

        #region Public properties

        public DeviceUserManagementFlags Flags
        {
            get { return _flags; }
        }

        public string Name
        {
            get { return _stName; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                // Renaming requires both the Name and the Write bit; if either is missing,
                // NotSupportedException is thrown before anything changes.
                if ((_flags & DeviceUserManagementFlags.Name) != DeviceUserManagementFlags.Name)
                    throw new NotSupportedException();
                if ((_flags & DeviceUserManagementFlags.Write) != DeviceUserManagementFlags.Write)
                    throw new NotSupportedException();
                // The group list is updated first, while _stName still holds the old key. If it
                // throws because the new name is taken or the old one is not found, this group
                // keeps its old name.
                _userMgmt.GroupListImpl.RenameGroup(_stName, value);
                _stName = value;
            }
        }

        /// <summary>
        /// Same rename path without the flag checks, for internal callers.
        /// </summary>
        internal void SetNameNoCheck(string stName)
        {
            if (stName == null)
                throw new ArgumentNullException("stName");
            _userMgmt.GroupListImpl.RenameGroup(_stName, stName);
            _stName = stName;
        }

        public IList<string> UserMembers
        {
            get { return this.UserMembersImpl; }
        }

        /// <summary>
        /// Typed access so that internal code can reach the NoCheck methods, which the IList
        /// interface does not expose.
        /// </summary>
        internal MemberList UserMembersImpl
        {
            get { return _userMembers; }
        }

        public IList<string> GroupMembers
        {
            get { return this.GroupMembersImpl; }
        }

        internal MemberList GroupMembersImpl
        {
            get { return _groupMembers; }
        }

        #endregion

        #region Import & export methods

        internal void Save(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            // Layout read back by the XmlElement constructor: a Group element with Name and flags
            // attributes and one child element per member, users before groups.
            writer.WriteStartElement("Group");
            writer.WriteAttributeString("Name", _stName);
            XmlHelper.WriteFlagsAttribute(_flags, writer);
            foreach (string user in _userMembers)
                writer.WriteElementString("UserMember", user);
            foreach (string group in _groupMembers)
                writer.WriteElementString("GroupMember", group);
            writer.WriteEndElement();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Answers whether adding stNewGroupMember as a group member would close a cycle. It walks
        /// breadth-first from the candidate through the GroupMembers of each group found by name,
        /// and returns true once it reaches this group's own name. Example: this group is A, the
        /// candidate is B, B contains C and C contains A; the queue goes B, C, A and the method
        /// returns true. The visited set stops loops that do not pass through A, and a name with no
        /// matching group ends its branch.
        /// </summary>
        public bool CheckCyclicMembership(string stNewGroupMember)
        {
            if (stNewGroupMember == null)
                throw new ArgumentNullException("stNewGroupMember");
            LQueue<string> memberQueue = new LQueue<string>();
            memberQueue.Enqueue(stNewGroupMember);
            LDictionary<string, object> visited = new LDictionary<string, object>();
            while (memberQueue.Count > 0)
            {
                string member = memberQueue.Dequeue();
                if (visited.ContainsKey(member))
                    continue;
                visited.Add(member, null);
                // A candidate equal to this group's own name returns true on the first pass, so
                // self-membership counts as cyclic.
                if (member == _stName)
                    return true;
                IDeviceGroup group = _userMgmt.GroupList[member];
                if (group != null)
                    foreach (string groupMember in group.GroupMembers)
                        memberQueue.Enqueue(groupMember);
            }
            return false;
        }
        
        #endregion

        #region Auxiliary classes

        /// <summary>
        /// Ordered name list paired with a set of the same names, so Contains is a hash lookup
        /// while order and indexes come from the list. Every change updates both stores together,
        /// and names stay unique and non-null. Public mutators check the owning group's flags and
        /// then a subclass hook; the NoCheck variants skip both.
        /// </summary>
        internal abstract class MemberList : IList<string>
        {
            protected readonly DeviceGroup _group = null;
            private  readonly LList<string> _list = new LList<string>();
            private readonly LDictionary<string, object> _dictionary = new LDictionary<string, object>();

            #region Initialization

            internal MemberList(DeviceGroup group)
            {
                if (group == null)
                    throw new ArgumentNullException("group");
                _group = group;
            }

            #endregion

            #region IList<string> Members

            public int IndexOf(string item)
            {
                return _list.IndexOf(item);
            }

            /// <summary>
            /// Order of steps: null and duplicate checks, the AddMember flag, then the subclass
            /// hook, and only then both stores. A refusal therefore leaves the list unchanged, and
            /// a bad index throws from the list before the dictionary is touched.
            /// </summary>
            public void Insert(int index, string item)
            {
                if (item == null)
                    throw new ArgumentNullException("item");
                if (_dictionary.ContainsKey(item))
                    throw new ArgumentException("The specified user is already member of this group.");
                if ((_group.Flags & DeviceUserManagementFlags.AddMember) != DeviceUserManagementFlags.AddMember)
                    throw new NotSupportedException();
                InsertCheck(item); // Must not throw if already contained
                _list.Insert(index, item);
                _dictionary.Add(item, null);
            }

            internal void InsertNoCheck(int index, string item)
            {
                if (item == null)
                    throw new ArgumentNullException("item");
                if (_dictionary.ContainsKey(item))
                    throw new ArgumentException("The specified user is already member of this group.");
                _list.Insert(index, item);
                _dictionary.Add(item, null);
            }

            /// <summary>
            /// The RemoveMember flag and RemovalCheck run before removal; a bad index throws while
            /// reading _list[index].
            /// </summary>
            public void RemoveAt(int index)
            {
                if ((_group.Flags & DeviceUserManagementFlags.RemoveMember) != DeviceUserManagementFlags.RemoveMember)
                    throw new NotSupportedException();
                string old = _list[index];
                RemovalCheck(old); // Must not throw if not contained
                _list.RemoveAt(index);
                _dictionary.Remove(old);
            }

            /// <summary>
            /// Bypasses the flags and RemovalCheck, so it can empty a user list that RemoveAt would
            /// refuse to shrink.
            /// </summary>
            internal void RemoveAtNoCheck(int index)
            {
                string old = _list[index];
                _list.RemoveAt(index);
                _dictionary.Remove(old);
            }

            public string this[int index]
            {
                get { return _list[index]; }
                set
                {
                    if (value == null)
                        throw new ArgumentNullException();
                    // Writing the name already at that index is a no-op and skips the flag checks.
                    if (_list[index] == value)
                        return;
                    if (_dictionary.ContainsKey(value))
                        throw new ArgumentException("The specified user is already member of this group.");
                    if ((_group.Flags & DeviceUserManagementFlags.AddMember) != DeviceUserManagementFlags.AddMember)
                        throw new NotSupportedException();
                    if ((_group.Flags & DeviceUserManagementFlags.RemoveMember) != DeviceUserManagementFlags.RemoveMember)
                        throw new NotSupportedException();
                    EditCheck(value); // Must not throw if already contained
                    // Replacement inserts the new name before the old one and then removes the
                    // shifted old entry, so the public Insert and RemoveAt run their own checks
                    // and hooks. Because the index was valid, Count is at least 2 during that
                    // RemovalCheck. Example: [a, b] with [0] = c becomes [c, a, b], then [c, b].
                    this.Insert(index, value);
                    this.RemoveAt(index + 1);
                }
            }

            /// <summary>
            /// The unchecked replacement removes first and then inserts at the same index; the
            /// duplicate test runs before the removal, so a rejected name leaves the list intact.
            /// </summary>
            internal void SetItemNoCheck(int index, string item)
            {
                if (item == null)
                    throw new ArgumentNullException("item");
                if (_list[index] == item)
                    return;
                if (_dictionary.ContainsKey(item))
                    throw new ArgumentException("The specified user is already member of this group.");
                RemoveAtNoCheck(index);
                InsertNoCheck(index, item);
            }

            #endregion

            #region ICollection<string> Members

            public void Add(string item)
            {
                // Appends through Insert, so the same flag and hook checks apply.
                Insert(Count, item);
            }

            internal void AddNoCheck(string item)
            {
                InsertNoCheck(Count, item);
            }

            /// <summary>
            /// Requires RemoveMember and then ClearCheck; ClearNoCheck skips both.
            /// </summary>
            public void Clear()
            {
                if ((_group.Flags & DeviceUserManagementFlags.RemoveMember) != DeviceUserManagementFlags.RemoveMember)
                    throw new NotSupportedException();
                ClearCheck();
                _list.Clear();
                _dictionary.Clear();
            }

            internal void ClearNoCheck()
            {
                _list.Clear();
                _dictionary.Clear();
            }

            public bool Contains(string item)
            {
                return _dictionary.ContainsKey(item);
            }

            /// <summary>
            /// Copies in list order; the caller's array must have room from arrayIndex on.
            /// </summary>
            public void CopyTo(string[] array, int arrayIndex)
            {
                for (int i = 0; i < _list.Count; i++)
                    array[arrayIndex + i] = _list[i];
            }

            public int Count
            {
                get { return _list.Count; }
            }

            public bool IsReadOnly
            {
                // Reports false even when the group's flags forbid changes; those refusals surface
                // as NotSupportedException from the mutators.
                get { return false; }
            }

            /// <summary>
            /// Finds the first index and delegates to RemoveAt, so flag and hook refusals throw
            /// rather than return false; false only means the name was absent.
            /// </summary>
            public bool Remove(string item)
            {
                int index = IndexOf(item);
                if (index >= 0)
                {
                    RemoveAt(index);
                    return true;
                }
                else
                    return false;
            }

            internal bool RemoveNoCheck(string item)
            {
                int index = IndexOf(item);
                if (index >= 0)
                {
                    RemoveAtNoCheck(index);
                    return true;
                }
                else
                    return false;
            }

            #endregion

            #region IEnumerable Members

            public IEnumerator<string> GetEnumerator()
            {
                return _list.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _list.GetEnumerator();
            }

            #endregion

            /// <summary>
            /// Used when a user or group is renamed: the name is replaced in place, keeping its
            /// position, and nothing happens if the old name is absent.
            /// </summary>
            internal void RenameNoCheck(string stOldName, string stNewName)
            {
                // Parameter checks
                if (stOldName == null)
                    throw new ArgumentNullException("stOldName");
                if (stNewName == null)
                    throw new ArgumentNullException("stNewName");
                int index = _list.IndexOf(stOldName);
                if (index < 0)
                    return;
                _list[index] = stNewName;
                _dictionary.Remove(stOldName);
                _dictionary.Add(stNewName, null);
            }

            /// <summary>
            /// Hooks run by the public mutators after the flag checks and before any change; a
            /// throw from a hook cancels the change.
            /// </summary>
            protected abstract void InsertCheck(string item);
            protected abstract void RemovalCheck(string item);
            protected abstract void EditCheck(string item);
            protected abstract void ClearCheck();
        }

        internal class GroupMemberList : MemberList
        {
            public GroupMemberList(DeviceGroup deviceGroup)
                : base(deviceGroup)
            {
            }
			/// <summary>
			/// A group member must name an existing group in the owner's group list, otherwise
			/// InvalidOperationException is thrown.
			/// </summary>
			protected override void InsertCheck(string item)
            {
                if (_group._userMgmt.GroupList[item] == null)
                    throw new InvalidOperationException();
            }

            protected override void RemovalCheck(string item)
            {
                // Removal is allowed in any case
            }

            /// <summary>
            /// Replacing a member uses the same existence test as inserting one.
            /// </summary>
            protected override void EditCheck(string item)
            {
                this.InsertCheck(item);
            }

            protected override void ClearCheck()
            {
                // Clearing is allowed in any case
            }
        }

        internal class UserMemberList : MemberList
        {
            public UserMemberList(DeviceGroup deviceGroup)
                : base(deviceGroup)
            {
            }

            /// <summary>
            /// A user member must name an existing user in the owner's user list.
            /// </summary>
            protected override void InsertCheck(string item)
            {
                if (_group._userMgmt.UserList[item] == null)
                    throw new InvalidOperationException();
            }

            protected override void RemovalCheck(string item)
            {
                // Removing the last remaining user is refused unless the group carries
                // AdministratorGroup; with a Count of 1 and no such flag this throws.
                if (this.Count == 1 && !_group.Flags.HasFlag(DeviceUserManagementFlags.AdministratorGroup))
                    throw new InvalidOperationException();
            }

            protected override void EditCheck(string item)
            {
                this.InsertCheck(item);
            }

            protected override void ClearCheck()
            {
                // Clearing is allowed only for groups flagged AdministratorGroup; other groups can
                // shrink only through RemoveAt or Remove.
                if (!_group.Flags.HasFlag(DeviceUserManagementFlags.AdministratorGroup))
                    throw new InvalidOperationException();
            }
        }

        #endregion
    }
}
