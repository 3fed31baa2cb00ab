/*
 * Wraps one project user for scripts while keeping only its Guid and its owning ScriptUserList.
 * Every member reads the user again from the parent's current user list and throws
 * UserNotExistingException once the user is gone. Password checks and changes go through the
 * project's IUserAuthentication, which is fetched per call. Equality and ordering use the list's
 * project handle, then the ordinal user name. The groups property wraps the user's groups in
 * ScriptGroups bound to the project's group list.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    /// <summary>This class represents the ElreVia scripting object User.</summary>
    public class ScriptUser : ScriptEngine.BasicFunctionality.IScriptUser, ScriptEngine.BasicFunctionality.IScriptUserOrGroup, IEquatable<ScriptUser>, IComparable<ScriptUser>
    {
        readonly ScriptUserList _parent;
        readonly Guid _id;

        internal ScriptUser(ScriptUserList parent, IUser user)
        {
            _parent = parent;
            _id = user.Id;
        }

        IUser User
        {
            get
            {
                // The user list is fetched anew on each access, so changes made elsewhere show up
                // immediately.
                IUser user = _parent.UserList[_id];

                if ( user == null )
                {
                    throw new UserNotExistingException(_id);
                }

                return user;
            }
        }

        IUserAuthentication Authentication
        {
            get
            {
                // A project without an authentication object makes every password operation throw
                // InvalidOperationException.
                IUserAuthentication authentication = Common.UserManagement.GetAuthentication(_parent.Parent.Handle);

                if ( authentication == null )
                {
                    throw new InvalidOperationException(Resource1.NoUserAuthenticationForProject);
                }

                return authentication;
            }
        }

        #region IEquatable<IScriptUser> member
        public override int GetHashCode()
        {
            // The hash uses the name alone, consistent with equality comparing project handle and
            // name.
            return User.Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScriptUser);
        }
        #endregion

        #region IComparable<IScriptUser> member

        public int CompareTo(ScriptUser other)
        {
            if ( ReferenceEquals(this, other) )
            {
                return 0;
            }

            if ( other == null )
            {
                return 1;
            }

            // Users are ordered by project handle first, then ordinally by name, so "Bob" sorts
            // before "bob".
            int ret = _parent.CompareTo(other._parent);
            
            if ( ret == 0 )
            {
                ret = string.Compare(User.Name, other.User.Name, StringComparison.Ordinal);
            }

            return ret;
        }

        public bool Equals(ScriptUser other)
        {
            // CompareTo returns 1 for null, so Equals(null) is false.
            return CompareTo(other) == 0;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("ScriptUser({0}, project={1})", User.Name, _parent.Parent.Handle);
        }

        #region IScriptUser Member

        public ScriptEngine.BasicFunctionality.IScriptUserList userlist
        {
            get { return _parent; }
        }

        public string fullname
        {
            get
            {
                return User.FullName;
            }
            set
            {
                // A null full name is stored as an empty string.
                User.FullName = value ?? "";
            }
        }

        public bool active
        {
            get
            {
                return User.Active;
            }
            set
            {
                User.Active = value;
            }
        }

        public bool check_password(string password)
        {
            // reduces the success rate of hackers
            System.Threading.Thread.Sleep(1000);
            // The one-second delay applies to every call, including the check that change_password
            // makes before it sets a password.
            return Authentication.CheckPassword(User.Id, password);
        }

        public void change_password(string old_password, string new_password)
        {
            // The old password must verify first; on a mismatch InvalidPasswordException is thrown
            // and nothing is written.
            if ( !check_password(old_password) )
            {
                throw new InvalidPasswordException(User);
            }

            Authentication.SetPassword(User.Id, new_password);
        }

        public void remove()
        {
            _parent.UserList.Remove(User.Id);
        }

        public void rename(string newname)
        {
            if ( string.IsNullOrEmpty(newname) )
            {
                // Null and empty names are both rejected with ArgumentNullException.
                throw new ArgumentNullException("newname");
            }

            _parent.UserList.Rename(User.Id, newname);
        }

        public IList<object> groups
        {
            get
            {
                // Group membership is read from user management by project handle and user id, not
                // from the wrapped IUser.
                IGroup[] g = Common.UserManagement.GetGroupsOfUser(_parent.Parent.Handle, User.Id);

                // Each group is wrapped with the project's lazily created group list so it
                // compares equal to wrappers obtained from that list.
                object[] res = Array.ConvertAll(g,
                                                group => (object)new ScriptGroup(_parent.Parent.GroupList.Value, group));

                return Common.ScriptEngine.CreatePythonTuple(res);
            }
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
            get { return true; }
        }

        public bool is_group
        {
            get { return false; }
        }

        public Guid id
        {
            get { return _id; }
        }

        public string name
        {
            get { return User.Name; }
        }

        public string description
        {
            get
            {
                return User.Description;
            }
            set
            {
                // A null description is stored as an empty string.
                User.Description = value ?? "";
            }
        }

        public void add_to( ScriptEngine.BasicFunctionality.IScriptGroup parent )
        {
            // This delegates to the target group, so the addition runs inside add_member's
            // transaction.
            parent.add_member(this);
        }

        public void remove_from( ScriptEngine.BasicFunctionality.IScriptGroup parent )
        {
            parent.remove_member(this);
        }

        #endregion
    }
}
