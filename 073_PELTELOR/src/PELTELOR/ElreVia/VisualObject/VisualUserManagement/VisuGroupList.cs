using System;
using System.Windows.Forms;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject.VisualUserManagement
{
    /// <summary>
    /// This class manage all groups
    /// </summary>
    [TypeGuid("{52CD9B36-C895-43A1-810E-C0AFB1947CEB}")]
    [StorageVersion("3.5.2.0")]
    public class VisuGroupList : GenericObject2, IVisuGroupList
    {
        /// <summary>
        /// This member contains all groups
        /// </summary>
        [DefaultSerialization("Groups")]
        [DefaultDuplication(DuplicationMethod.ReferenceDeep)]
        [StorageVersion("3.5.2.0")]
        private System.Collections.ArrayList _grouplist = new System.Collections.ArrayList();
			
        #region IVisuGroupList Member

        /// <summary>
        /// Create a new group in this group list
        /// </summary>
        /// <param name="stName">Name of the new group</param>
        public IVisuGroup Create(string stName)
        {
            VisuGroup newUser = new VisuGroup(stName);
            return (IVisuGroup)newUser;
        }

        /// <summary>
        /// Create a new group in this group list
        /// </summary>
        /// <param name="stName">Name of the new user group</param>
        /// <param name="bAutoLogOff">True or false use visualization time out for this user group</param>
        /// <param name="iLogOffTime">Time value till visualization time out</param>
        /// <param name="bRightChangeUser">True if the user in this group have the right to change the user</param>
        public IVisuGroup Create(string stName, bool bAutoLogOff, int iLogOffTime, TimeUnit eTimeUnit, bool bRightChangeUser, string stDescription)
        {
            VisuGroup newGroup = new VisuGroup(stName, bAutoLogOff, iLogOffTime, eTimeUnit, bRightChangeUser, stDescription);
            return (IVisuGroup)newGroup;
        }

        /// <summary>
        /// Get a group to the list with the specified idx
        /// </summary>
        /// <param name="id">The id of a group</param>
        /// <value>An group object from the list</value>
        public IVisuGroup this[int id]
        {
            get
            {
                // This is a linear scan that returns the first group with a matching id, or null
                // if none matches.
                foreach(IVisuGroup user in this._grouplist)
                {
                    if (user.Id.Equals(id))
                        return user;
                }

                return null;
            }
        }

        /// <summary>
        /// Get a group to the list with a specified name
        /// </summary>
        /// <param name="stName">Name of the user group</param>
        /// <value>Return the wanted group name if exist, else null</value>
        public IVisuGroup this[string stName]
        {
            get
            {
                foreach(IVisuGroup user in this._grouplist)
                {
                    // The comparison is ordinal and case-sensitive. A null stName matches nothing
                    // and yields null.
                    if (user.Name.Equals(stName))
                        return user;
                }

                return null;
            }
        }

        /// <summary>
        /// Add a group to the group list
        /// </summary>
        /// <param name="group">The group to add</param>
        /// <param name="Index">The index where the group has to be added</param>
        public void AddGroupToObject(IVisuGroup group, int Index, IVisuUserManagement userMgmt)
        {
            // The duplicate-name check runs against the groups returned by userMgmt, not against
            // this list. On a clash the user sees a message box and the group is not added, and
            // the caller gets no other signal.
            if (userMgmt.GetGroups()[group.Name] != null)
            {
                System.Windows.Forms.MessageBox.Show("Name allready exists",
                    "Invalid input",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Asterisk);
                return;
            }

            //Set new id
            if (group.Id == -1)
                group.Id = userMgmt.GetNewGroupId();

            // -1 appends. Any other value must be between 0 and Count, or Insert throws.
            if (Index == -1)
                this._grouplist.Add(group);
            else
                this._grouplist.Insert(Index, group);
        }

        /// <summary>
        /// Remove the group at the specific index
        /// </summary>
        /// <param name="index">Index of object to delete</param>
        public void RemoveGroupByIndex(int index)
        {
            // An out-of-range index throws from the ArrayList before the null check is reached.
            VisuGroup group = (VisuGroup)this._grouplist[index];

            if (null == group)
                throw new System.ArgumentNullException("GroupIndexNotInList");

            this._grouplist.RemoveAt(index);
        }

        /// <summary>
        /// Remove the group with the specific id
        /// </summary>
        /// <param name="id">Id of object to delete</param>
        public void RemoveGroupById(int id)
        {
            VisuGroup group = this[id] as VisuGroup;

            if (null == group)
                throw new System.ArgumentNullException("GroupIdNotInList");

            this._grouplist.Remove(group);
        }

        /// <summary>
        /// Move the group with the old to new index
        /// </summary>
        /// <param name="iOldIndex">The old index</param>
        /// <param name="iNewIndex">The new index</param>
        public void MoveGroup(int iOldIndex, int iNewIndex)
        {
            VisuGroup groupMove = (VisuGroup)this._grouplist[iOldIndex];
            if (groupMove != null)
            {
                // The new index applies to the list after removal. For example, with [A,B,C],
                // MoveGroup(0,2) gives [B,C] and then [B,C,A]. iNewIndex must be between 0 and
                // Count-1 of the original list.
                this._grouplist.RemoveAt(iOldIndex);
                this._grouplist.Insert(iNewIndex, groupMove);
            }
        }

        /// <summary>
        /// Adds a new group name into the text list if name is not null or empty
        /// </summary>
        /// <returns>The newly created guid key or an empty string in case name is null or empty</returns>
        public string AddGroupNameToGlobalTextList(System.Guid searchingObject, string name)
        {
            string guidstring = string.Empty;
            if (!String.IsNullOrEmpty(name))
            {
                // For a null or empty name nothing is added, and the caller gets String.Empty
                // instead of a key.
                guidstring = Utilities.AddTextToGlobalTextList(searchingObject, name, null);
            }

            return guidstring;
        }

        /// <summary>
        /// Enumerate all
        /// </summary>
        /// <returns>An array with all groups</returns>
        public IVisuGroup[] GetAll()
        {
            // This is a new array on each call, so changing it does not change the list. The group
            // objects themselves are shared.
            IVisuGroup[] aGroups = new IVisuGroup[ this._grouplist.Count ];

            this._grouplist.CopyTo(aGroups, 0);
            return aGroups;
        }

        /// <summary>
        /// Enumerate all
        /// </summary>
        /// <returns>An enumerator over all groups</returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerating a snapshot from GetAll lets callers add or remove groups while
            // iterating.
            return this.GetAll().GetEnumerator();
        }

        /// <summary>
        /// Delete all groups in the list
        /// </summary>
        public void ClearGroupList()
        {
            _grouplist.Clear();
        }
        #endregion
    }
}
