/*
 * Wraps one user-management group for scripts while keeping only its Guid and its owning
 * ScriptGroupList. Every member looks the group up again in the parent's current group list, so a
 * wrapper whose group was removed throws GroupNotExistingException on use. Equality and ordering
 * compare the parent list's project handle first, then the group name ordinally. Membership
 * changes are passed to the underlying IGroup, and member lists are returned as Python tuples of
 * fresh wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    /// <summary>This class represents the ElreVia scripting object Group.</summary>
    public class ScriptGroup : ScriptEngine.BasicFunctionality.IScriptGroup, ScriptEngine.BasicFunctionality.IScriptUserOrGroup, IEquatable<ScriptGroup>, IComparable<ScriptGroup>
    {
        readonly ScriptGroupList _parent;
        /// <summary>
        /// Only the id is kept, so renames and description edits made elsewhere are seen on the
        /// next access.
        /// </summary>
        readonly Guid _id;

        internal ScriptGroup(ScriptGroupList parent, IGroup group)
        {
            _parent = parent;
            _id = group.Id;
        }

        IGroup Group
        {
            get
            {
                // The group list is fetched afresh through the parent on each access.
                IGroup group = _parent.GroupList[_id];

                if ( group == null )
                {
                    throw new GroupNotExistingException(id);
                }

                return group;
            }
        }

        #region IEquatable<IScriptGroup> member
        public override int GetHashCode()
        {
            // The hash uses the name alone; two equal wrappers share a project and a name, so
            // their hashes agree.
            return Group.Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScriptGroup);
        }
        #endregion

        #region IComparable<IScriptGroup> member

        /// <summary>
        /// Example: in project 3, "Admin" against "admin" gives a negative result, because ordinal
        /// comparison puts 'A' (65) before 'a' (97).
        /// </summary>
        public int CompareTo(ScriptGroup other)
        {
            if ( ReferenceEquals(this, other) )
            {
                return 0;
            }

            if ( other == null )
            {
                // A null other sorts first, so this instance compares as greater.
                return 1;
            }

            // Groups from different projects are ordered by project handle before names are looked
            // at.
            int ret = _parent.CompareTo(other._parent);

            if ( ret == 0 )
            {
                ret = string.Compare(Group.Name, other.Group.Name, StringComparison.Ordinal);
            }

            return ret;
        }

        public bool Equals(ScriptGroup other)
        {
            // Because CompareTo returns 1 for null, Equals(null) is false.
            return CompareTo(other) == 0;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("ScriptGroup({0}, project={1})", Group.Name, _parent.Parent.Handle);
        }

        #region IScriptGroup Member

        public ScriptEngine.BasicFunctionality.IScriptGroupList grouplist
        {
            get { return _parent; }
        }

        public void add_member(ScriptEngine.BasicFunctionality.IScriptUserOrGroup member)
        {
            // Only add_member wraps its change in a UserManagement3 transaction; remove_member
            // calls the group directly.
            Common.UserManagement3.BeginTransaction();
            try
            {
                Group.AddMember(member.id);
            }

            finally
            {
                Common.UserManagement3.EndTransaction();
            }
        }

        public void remove_member(ScriptEngine.BasicFunctionality.IScriptUserOrGroup member)
        {
            Group.RemoveMember(member.id);
        }

        public bool has_member(ScriptEngine.BasicFunctionality.IScriptUserOrGroup member)
        {
            return Group.IsMember(member.id);
        }

        public IList<object> get_user_members(bool recursive)
        {
            // Each user is wrapped in a ScriptUser bound to the project's user list, which is
            // created lazily through the Value property. The recursive flag is passed through
            // unchanged.
            IList<object> res = Common.ScriptEngine.CreatePythonTuple(Group.GetAllUserMembers(recursive)
                .Select(user => new ScriptUser(_parent.Parent.UserList.Value, user)));

            return res;
        }

        public void rename(string newname)
        {
            // A null or empty name both raise ArgumentNullException before the list is touched.
            if ( string.IsNullOrEmpty(newname) )
            {
                throw new ArgumentNullException("newname");
            }

            // The rename goes through the group list by id, so this wrapper stays valid and shows
            // the new name afterwards.
            _parent.GroupList.Rename(Group.Id, newname);
        }

        public IList<object> get_group_members()
        {
            // Child groups get wrappers that share this group's parent list.
            IList<object> res = Common.ScriptEngine.CreatePythonTuple(Group.GetAllGroupMembers()
                .Select(group => new ScriptGroup(_parent, group)));

            return res;
        }

        public bool is_everyone_group
        {
            get { return Group.IsEveryoneGroup; }
        }

        public bool is_owner_group
        {
            get { return Group.IsOwnerGroup; }
        }

        public void remove()
        {
            _parent.GroupList.Remove(Group.Id);
        }

        #endregion

        #region IScriptObject member
        public ScriptEngine.IExtendedObject<ScriptEngine.BasicFunctionality.IScriptProject> project
        {
            get { return _parent.project; }
        }
        #endregion

        #region IScriptUserOrGroup Members

        public ScriptEngine.BasicFunctionality.IScriptUserManagement user_management
        {
            get { return _parent.Parent; }
        }

        public bool is_user
        {
            get { return false; }
        }

        public bool is_group
        {
            get { return true; }
        }

        public Guid id
        {
            get { return _id; }
        }

        public string name
        {
            get { return Group.Name; }
        }

        public string description
        {
            get
            {
                return Group.Description;
            }
            set
            {
                // A null value is stored as an empty string.
                Group.Description = value ?? "";
            }
        }

        public void add_to(ScriptEngine.BasicFunctionality.IScriptGroup parent)
        {
            // This delegates to the target group, so adding a group goes through add_member and
            // its transaction.
            parent.add_member(this);
        }

        public void remove_from(ScriptEngine.BasicFunctionality.IScriptGroup parent)
        {
            parent.remove_member(this);
        }

        #endregion
    }
}
