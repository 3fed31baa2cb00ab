/*
 * Gives scripts the group list of one project, identified only by the ScriptUserManagement that
 * owns it. Every access fetches the project's IGroupList anew from Common.UserManagement by
 * handle. Each lookup, creation and enumeration step returns a new ScriptGroup wrapper bound to
 * this list. The indexers return null for unknown groups. Equality, ordering and hashing use the
 * project handle alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    /// <summary>This class represents the ElreVia scripting object GroupList.</summary>
    public class ScriptGroupList : ScriptEngine.BasicFunctionality.IScriptGroupList, IEquatable<ScriptGroupList>, IComparable<ScriptGroupList>
    {
        internal readonly ScriptUserManagement Parent;

        internal ScriptGroupList(ScriptUserManagement parent)
        {
            Parent = parent;
        }

        internal IGroupList GroupList
        {
            // This is not cached; each call asks user management for the current list of this
            // handle.
            get { return Common.UserManagement.GetGroups(Parent.Handle); }
        }

        ScriptGroup FindGroup(Func<IGroup, bool> matcher)
        {
            // The first group in list order that satisfies the matcher is taken.
            IGroup foundGroup = GroupList.Cast<IGroup>().Where(matcher).FirstOrDefault();

            return new ScriptGroup(this, foundGroup);
        }

        #region IEquatable<IScriptUserList> member
        public bool Equals(ScriptGroupList other)
        {
            return CompareTo(other) == 0;
        }

        public int CompareTo(ScriptGroupList other)
        {
            if ( ReferenceEquals(this, other) )
            {
                return 0;
            }

            if ( other == null )
            {
                return 1;
            }

            // Example: handles 2 and 5 give a negative result, and lists of the same project
            // compare as 0 even when they are different instances.
            return Parent.Handle.CompareTo(other.Parent.Handle);
        }

        public override int GetHashCode()
        {
            // The handle itself is the hash, which matches the handle-based equality.
            return Parent.Handle;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScriptGroupList);
        }
        #endregion

        public override string ToString()
        {
            return string.Format("GroupList({0})", Parent.Handle);
        }

        #region IScriptGroupList Member

        public ScriptEngine.BasicFunctionality.IScriptUserManagement user_management
        {
            get { return Parent; }
        }

        public ScriptEngine.IExtendedObject<ScriptEngine.BasicFunctionality.IScriptProject> project
        {
            get { return Parent.project; }
        }
        #endregion

        #region IScriptGroupList MEMBER

        public ScriptEngine.BasicFunctionality.IScriptGroup create(string name)
        {
            // The new group is wrapped at once, so scripts get a usable ScriptGroup for it.
            IGroup g = GroupList.Create(name);

            return new ScriptGroup(this, g);
        }

        public ScriptEngine.BasicFunctionality.IScriptGroup this[Guid id]
        {
            get
            {
                IGroup g = GroupList[id];

                // A missing id yields null rather than an exception.
                return g == null ? null : new ScriptGroup(this, g);
            }
        }

        public ScriptEngine.BasicFunctionality.IScriptGroup this[string name]
        {
            get
            {
                IGroup g = GroupList[name];

                // Lookup by name likewise returns null when no group has that name.
                return g == null ? null : new ScriptGroup(this, g);
            }
        }
        #endregion

        #region IEnumerable<IScriptGroup> Member

        public IEnumerator<ScriptEngine.BasicFunctionality.IScriptGroup> GetEnumerator()
        {
            // The list is fetched when enumeration starts, and each item gets a new wrapper, so
            // repeated enumerations yield equal but not identical objects.
            foreach (IGroup group in GroupList)
            {
                yield return new ScriptGroup(this, group);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region IScriptGroupList Member

        public ScriptEngine.BasicFunctionality.IScriptGroup owner_group
        {
            get
            {
                // The owner group is found by scanning for the group flagged IsOwnerGroup, not by
                // a fixed id.
                return FindGroup(g => g.IsOwnerGroup);
            }
        }

        public ScriptEngine.BasicFunctionality.IScriptGroup everyone_group
        {
            get
            {
                return FindGroup(g => g.IsEveryoneGroup);
            }
        }

        #endregion
    }
}
