using System;
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject.VisualUserManagement;

namespace PELTELOR.ElreVia.VisualObject.VisualUserManagement
{
    /// <summary>
    /// 	<para>This class represents a Visualization User Group in the object pool. By implementing the interface IVisuGroup it defines a group in the user management of ElreVia</para>
    /// </summary>
    [TypeGuid("{CBDFD22D-3118-4CD3-9DE0-6AD5F85C196B}")]
    [StorageVersion("3.5.2.0")]
    public class VisuGroup : GenericObject2, IVisuGroup
    {
        /// Unique id of the user group 
        [DefaultSerialization("Id")]
        [DefaultDuplication(DuplicationMethod.MemberwiseClone)]
        [StorageVersion("3.5.2.0")]
        private int	_id = -1;

        /// Group name
        [DefaultSerialization("Name")]
        [DefaultDuplication(DuplicationMethod.MemberwiseClone)]
        [StorageVersion("3.5.2.0")]
        private string _stName = String.Empty;

        /// AutoLogOf true if visualization time out
        [DefaultSerialization("AutoLogOff")]
        [DefaultDuplication(DuplicationMethod.MemberwiseClone)]
        [StorageVersion("3.5.2.0")]
        private bool _bAutoLogOff = false;
			
        /// Time value till visualization time out
        [DefaultSerialization("LogOffTimeValue")]
        [DefaultDuplication(DuplicationMethod.MemberwiseClone)]
        [StorageVersion("3.5.2.0")]
        private int _iLogOffTimeValue = 1;

        /// Time unit of the visualization time out
        [DefaultSerialization("LogOffTimeUnit")]
        [DefaultDuplication(DuplicationMethod.MemberwiseClone)]
        [StorageVersion("3.5.2.0")]
        private TimeUnit _iLogOffTimeUnit = TimeUnit.Minutes;

        /// Normal user has this write rigth to change the current user to a new user
        [DefaultSerialization("RightToChangeUser")]
        [DefaultDuplication(DuplicationMethod.MemberwiseClone)]
        [StorageVersion("3.5.2.0")]
        private bool _bRightToChangeUser = false;

        /// Description of the user group
        [DefaultSerialization("Description")]
        [DefaultDuplication(DuplicationMethod.MemberwiseClone)]
        [StorageVersion("3.5.2.0")]
        private string _stDescription = String.Empty;

        /// Group name index
        [DefaultSerialization("GroupNameIndex")]
        [DefaultDuplication(DuplicationMethod.MemberwiseClone)]
        [StorageVersion("3.5.2.0")]
        private string _stGroupNameIndex = String.Empty;

        /// Userlist
        [DefaultSerialization("UserMembers")]
        [DefaultDuplication(DuplicationMethod.MemberwiseClone)]
        [StorageVersion("3.5.2.0")]
        private System.Collections.ArrayList _userMemberList = new System.Collections.ArrayList();
			
        #region Constructor
        /// <summary>
        /// Create a new instance of VisuGroup
        /// </summary>
        public VisuGroup()
        {}

        /// <summary>
        /// Create a new instance of VisuGroup
        /// </summary>
        /// <param name="stName">Group name</param>
        public VisuGroup(string stName)
        {	
            // The Name setter throws ArgumentNullException for a null name, so this constructor
            // never creates a group with a null name.
            this.Name				= stName;
        }

        /// <summary>
        /// Create a new instance of VisuGroup
        /// </summary>
        /// <param name="stName">Group name</param>
        /// <param name="bAutoLogOff">Visualization timeout use this user true or false</param>
        /// <param name="iLogOffTime">Timeout time value</param>
        /// <param name="eTimeUnit">Time unit for timeout</param>
        /// <param name="bRightChangeUser">True if the user in this group has the right to change to an other user</param>
        /// <param name="stDescription">User group description</param>
        public VisuGroup(string stName, bool bAutoLogOff, int iLogOffTime, TimeUnit eTimeUnit, bool bRightChangeUser, string stDescription)
        {
            // Values go through the property setters, so a null name or description throws here.
            // The log-off time value is stored as given, including zero or negative values.
            this.Name				= stName;
            this.AutoLogOff			= bAutoLogOff;
            this.LogOffTimeValue	= iLogOffTime;
            this.LogOffTimeUnit		= eTimeUnit;
            this.RightToChangeUser	= bRightChangeUser;
            this.Description		= stDescription;
        }
        #endregion

        #region IVisuGroup Member

        /// <summary>
        /// Return the id property of the user group
        /// </summary>
        /// <value>id of the user group</value>
        public int Id
        {
            // -1 is the default and means no id has been assigned yet.
            // VisuGroupList.AddGroupToObject replaces only -1 with a new id, so any other value
            // set here is kept when the group is added.
            get
            {
                return _id;
            }
            set
            {
                _id	= value;
            }
        }

        /// <summary>
        /// Return the group name property of the group
        /// </summary>
        /// <value>group name of the group</value>
        public string Name 
        { 
            get
            {
                return _stName;
            }
            set
            {
                // This setter, together with the field default String.Empty, means a VisuGroup
                // never holds a null name. IsEmpty and the name lookup depend on that.
                if (value is null)
                    throw new System.ArgumentNullException();

                _stName = value;
            }
        } 

        /// <summary>
        /// Return _bAutoLogOf of the group
        /// </summary>
        /// <value>True if visualization time out is use for this group</value>
        public bool AutoLogOff 
        {
            get
            {
                return _bAutoLogOff;
            }
            set
            {
                _bAutoLogOff = value;
            }
        }

        /// <summary>
        /// Return the time value till visualization time out
        /// </summary>
        /// <value>Time value till visualization time out</value>
        public int LogOffTimeValue 
        {
            get
            {
                return _iLogOffTimeValue;
            }
            set
            {
                // Any int is accepted. This value is read together with LogOffTimeUnit, e.g. 5
                // with TimeUnit.Minutes.
                _iLogOffTimeValue =value;
            }
        }

        /// <summary>
        /// Return the time unit in seconds or minutes till visualization time out for this group
        /// </summary>
        /// <value>Get the time unit</value>
        public TimeUnit LogOffTimeUnit 
        {
            get
            {
                return _iLogOffTimeUnit;
            }
            set
            {
                _iLogOffTimeUnit = value;
            }
        }

        /// <summary>
        /// Return the right to change the user 
        /// </summary>
        /// <value>true if members of the group have this write right</value>
        public bool RightToChangeUser 
        {
            get
            {
                return _bRightToChangeUser;
            }
            set
            {
                _bRightToChangeUser = value;
            }
        }

        /// <summary>
        /// Return the description of the group
        /// </summary>
        /// <value>The description of the group</value>
        public string Description 
        {
            get
            {
                return _stDescription;
            }
            set
            {
                if (value is null)
                    throw new System.ArgumentNullException();

                _stDescription = value;
            }
        }

        /// <summary>
        /// Return the group name index of the group
        /// </summary>
        /// <value>group name index of the group</value>
        public string GroupNameIndex
        {
            get
            {
                return _stGroupNameIndex;
            }
            set
            {
                // A null index is rejected like a null name, but an empty string is allowed and is
                // the default.
                if (value is null)
                    throw new System.ArgumentNullException();

                _stGroupNameIndex = value;
            }
        }
        #endregion
			
        #region IVisuGroup Methods

        /// <summary>
        /// Add a new user to the group
        /// </summary>
        /// <param name="user">The user to add</param>
        public void AddMember(IVisuUser user)
        {
            if (user != null)
            {
                // The list holds user ids, not user objects. Removing before adding keeps each id
                // at most once, and re-adding an existing member moves its id to the end. Ids are
                // boxed ints, and Contains/Remove compare them by value.
                if (this._userMemberList.Contains(user.Id))
                    this._userMemberList.Remove(user.Id);

                this._userMemberList.Add(user.Id);
            }
            else
                throw new ArgumentNullException("UserValueisNotCorrect");
        }
			
        /// <summary>
        /// Remove an user from the group
        /// </summary>
        /// <param name="userId">User to remove</param>
        public void RemoveMember(int userId)
        {
            // An id that is not a member throws rather than being ignored. Callers that are unsure
            // should check IsMember first.
            if (this._userMemberList.Contains(userId))
                this._userMemberList.Remove(userId);
            else
                throw new ArgumentNullException("RemoveMemberUserNotInGroup");
        }
			
        /// <summary>
        /// Ask if the specific user is member of the group
        /// </summary>
        /// <param name="userId">Id of the user</param>
        /// <returns>true if it is a member false if not</returns>
        public bool IsMember(int userId)
        {
            if (this._userMemberList.Contains(userId) == true)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Enumerate all user of the group
        /// </summary>
        /// <returns>An array with all user</returns>
        public IVisuUser[] GetAllUserMembers(IVisuUserList userList)
        {
            System.Collections.ArrayList members = new System.Collections.ArrayList();

            // Ids that userList does not resolve are skipped. For example, 3 stored ids with one
            // unknown give an array of length 2. The result can therefore be shorter than the
            // member count that HasUserMembers relies on.
            foreach(int id in this._userMemberList)
                if (userList[id] != null)
                    members.Add(userList[id]);

            IVisuUser[] userMembers = new IVisuUser[ members.Count ];
            members.CopyTo(userMembers);

            return userMembers;
        }

        /// <summary>
        /// Receive if this group is empty
        /// </summary>
        /// <value>True if this group is empty</value>
        public bool IsEmpty
        {
            get
            {
                // Emptiness depends only on the name, not on members. A group made with the
                // parameterless constructor is empty until it is named, even if it has members.
                return string.IsNullOrEmpty(_stName);
            }
        }

        /// <summary>
        /// Command if this group has user
        /// </summary>
        public bool HasUserMembers()
        {
            // This counts stored ids, including ids that no longer resolve to a user.
            if (this._userMemberList.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Delete all user from this group
        /// </summary>
        public void DeleteAllUserMember()
        {
            this._userMemberList.Clear();
        }
        #endregion
    }
}
