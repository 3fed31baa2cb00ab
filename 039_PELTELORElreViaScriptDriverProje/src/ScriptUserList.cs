/*
 * Gives scripts the user list of one project, identified only by its owning ScriptUserManagement.
 * Every access fetches the project's IUserList anew from Common.UserManagement by handle.
 * Creation, lookup and enumeration each wrap users in new ScriptUser objects bound to this list.
 * The indexers return null for unknown users. Equality, ordering and hashing use the project
 * handle alone.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    /// <summary>This class represents the ElreVia scripting object UserList.</summary>
    public class ScriptUserList : ScriptEngine.BasicFunctionality.IScriptUserList, IEquatable<ScriptUserList>, IComparable<ScriptUserList>
    {
        internal readonly ScriptUserManagement Parent;

        internal ScriptUserList(ScriptUserManagement parent)
        {
            Parent = parent;
        }

        internal IUserList UserList
        {
            // The list is not cached; each use asks user management for the current list.
            get { return Common.UserManagement.GetUsers(Parent.Handle); }
        }

        #region IScriptUserList Member

        public ScriptEngine.BasicFunctionality.IScriptUser create(string name)
        {
            // The created user is wrapped at once so scripts receive a ScriptUser.
            IUser u = UserList.Create(name);

            return new ScriptUser(this, u);
        }

        public ScriptEngine.BasicFunctionality.IScriptUser this[Guid id]
        {
            get
            {
                IUser u = UserList[id];

                // An unknown id yields null rather than an exception.
                return u == null ? null : new ScriptUser(this, u);
            }
        }

        public ScriptEngine.BasicFunctionality.IScriptUser this[string name]
        {
            get
            {
                IUser u = UserList[name];

                // Lookup by name also returns null when no user has that name.
                return u == null ? null : new ScriptUser(this, u);
            }
        }

        #endregion

        #region IEnumerable<IScriptUser> Member

        public IEnumerator<ScriptEngine.BasicFunctionality.IScriptUser> GetEnumerator()
        {
            // The list is fetched when enumeration begins, and every item is a fresh wrapper.
            foreach (IUser user in UserList)
            {
                yield return new ScriptUser(this, user);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IEquatable<IScriptUserList> member
        public override int GetHashCode()
        {
            // The project handle serves as the hash, matching the handle-based equality.
            return Parent.Handle;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScriptUserList);
        }
        #endregion

        #region IComparable<IScriptUserList> Member
        public int CompareTo(ScriptUserList other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            if (other == null)
            {
                return 1;
            }

            // Example: handle 4 against handle 4 gives 0, so two lists of the same project are
            // equal even as separate instances.
            return Parent.Handle.CompareTo(other.Parent.Handle);
        }

        public bool Equals(ScriptUserList other)
        {
            return CompareTo(other) == 0;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("ScriptUserList({0})", Parent.Handle);
        }

        #region IScriptUserList Member

        public ScriptEngine.BasicFunctionality.IScriptUserManagement user_management
        {
            get { return Parent; }
        }

        public ScriptEngine.IExtendedObject<ScriptEngine.BasicFunctionality.IScriptProject> project
        {
            get { return Parent.project; }
        }

        #endregion
    }
}
