// Part of the stand-in for the platform: the user management of projects (system instance of
// IUserManagement). It keeps in memory, per open project, the users, the groups (Owner and Everyone
// from the start, with the user Owner without password in Owner), the salted password hashes and the
// session with the logged on user. Permission states are the permission checkers'; a logged on user changes an
// object of the primary project only with its Modify permission.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UserManagement
{
    [TypeGuid("{3E0C5B8A-6F21-4C7D-9A43-1B7E2D5C8F90}")]
    [SystemInterface("PELTELOR.ElreVia.UserManagement.IUserManagement")]
    public class UserManagement : IUserManagement3
    {
        private readonly Dictionary<int, ProjectUsers> _projects = new Dictionary<int, ProjectUsers>();
        private bool _bClosedHandled;

        public event RequestAuthorizationEventHandler RequestAuthorization;

        /// <summary>The users of an open project, made on first use; null for a handle of no open project. The handle -1
        /// (no project, which the users and groups options page passes then) has users of its own.</summary>
        private ProjectUsers Get(int nProjectHandle)
        {
            ProjectUsers users;
            if (_projects.TryGetValue(nProjectHandle, out users))
                return users;
            IEngine engine = SystemInstances.Engine;
            if (nProjectHandle != -1 && (engine == null || engine.Projects.GetProjectByHandle(nProjectHandle) == null))
                return null;
            if (!_bClosedHandled && SystemInstances.ObjectMgr != null)
            {
                SystemInstances.ObjectMgr.ProjectClosed += (sender, e) => _projects.Remove(e.ProjectHandle);
                SystemInstances.ObjectMgr.ObjectModificationRequested += OnObjectModificationRequested;
                SystemInstances.ObjectMgr.ObjectRenaming += OnObjectModificationRequested;
                _bClosedHandled = true;
            }
            users = new ProjectUsers(nProjectHandle);
            _projects[nProjectHandle] = users;
            return users;
        }

        public ISession GetSession(int nProjectHandle)
        {
            ProjectUsers users = Get(nProjectHandle);
            return users != null ? users.Session : null;
        }

        public IUserList GetUsers(int nProjectHandle)
        {
            ProjectUsers users = Get(nProjectHandle);
            return users != null ? users.Users : null;
        }

        public IGroupList GetGroups(int nProjectHandle)
        {
            ProjectUsers users = Get(nProjectHandle);
            return users != null ? users.Groups : null;
        }

        public IGroup[] GetGroupsOfUser(int nProjectHandle, Guid userId)
        {
            ProjectUsers users = Get(nProjectHandle);
            if (users == null)
                return new IGroup[0];
            return users.Groups.GetAll().Where(g => g.IsMember(userId)).ToArray();
        }

        public IUserAuthentication GetAuthentication(int nProjectHandle)
        {
            ProjectUsers users = Get(nProjectHandle);
            return users != null ? users.Authentication : null;
        }

        /// <summary>The logged on user holds the permission when one of his groups is the owner group or
        /// holds it; else (unless silent) a login is requested and the check made again.</summary>
        public bool CheckPermission(int nProjectHandle, IPermissionChecker checker, Guid permissionId, bool bSilent)
        {
            ProjectUsers users = Get(nProjectHandle);
            if (users == null)
                return false;
            if (users.Session.Promoted)
                return true;
            Guid userId = users.Session.LoggedOnUserId;
            if (userId != Guid.Empty && GetGroupsOfUser(nProjectHandle, userId).Any(g => CheckPermissionForGroup(nProjectHandle, checker, permissionId, g.Id)))
                return true;
            if (bSilent || RequestAuthorization == null)
                return false;
            RequestAuthorizationEventArgs e = new RequestAuthorizationEventArgs(nProjectHandle, checker, permissionId);
            RequestAuthorization(this, e);
            return !e.Cancel && userId != users.Session.LoggedOnUserId && CheckPermission(nProjectHandle, checker, permissionId, bSilent);
        }

        /// <summary>A user logged on to the primary project changes (or renames) an object of it where his groups hold its
        /// Modify permission (else a login is requested).</summary>
        private void OnObjectModificationRequested(object sender, ObjectCancelEventArgs e)
        {
            e.Exception = CheckObjectAccess(e.ProjectHandle, e.ObjectGuid, ObjectPermissionKind.Modify) ?? e.Exception;
        }

        /// <summary>The denial (null where granted) of the access of the user logged on to the primary project to an
        /// object of it, where his groups don't hold its permission of the kind (else a login is requested).</summary>
        internal Exception CheckObjectAccess(int nProjectHandle, Guid objectGuid, ObjectPermissionKind kind)
        {
            ProjectUsers users;
            IProject primary = SystemInstances.Engine.Projects.PrimaryProject;
            if (primary == null || primary.Handle != nProjectHandle || !_projects.TryGetValue(nProjectHandle, out users) || users.Session.LoggedOnUserId == Guid.Empty)
                return null;
            Guid permissionId = ObjectPermissionChecker.GetListedPermissionId(nProjectHandle, objectGuid, kind);
            if (CheckPermission(nProjectHandle, new ObjectPermissionCheckerFactory().Create(), permissionId, false))
                return null;
            return new UnauthorizedAccessException(string.Format("You may not {0} the object '{1}'.", kind == ObjectPermissionKind.AddRemoveChildren
                ? "add or remove children of" : kind.ToString().ToLowerInvariant(), SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).Name));
        }

        public bool CheckPermissionForGroup(int nProjectHandle, IPermissionChecker checker, Guid permissionId, Guid groupId)
        {
            IGroupList groups = GetGroups(nProjectHandle);
            IGroup group = groups != null ? groups[groupId] : null;
            if (group == null)
                return false;
            if (group.IsOwnerGroup)
                return true;
            return checker == null || checker.GetPermissionState(groupId, permissionId, true) != PermissionState.Denied;
        }

        /// <summary>The permission checker factories of the loaded plug-ins.</summary>
        public IPermissionCheckerFactory[] GetAllPermissionCheckerFactories()
        {
            return ComponentManager.Singleton.PlugInCache.GetTypes(typeof(IPermissionCheckerFactory).FullName)
                .Select(guid => ComponentManager.Singleton.CreateInstance(guid) as IPermissionCheckerFactory)
                .Where(factory => factory != null).ToArray();
        }

        public void BeginTransaction()
        {
        }

        public void EndTransaction()
        {
        }

        public void SetPermissionState(IPermissionChecker checker, Guid groupId, Guid permissionId, PermissionState state)
        {
            SetPermissionState(checker, new Guid[] { groupId }, new Guid[] { permissionId }, state);
        }

        public void SetPermissionState(IPermissionChecker checker, Guid[] groupIds, Guid[] permissionIds, PermissionState state)
        {
            if (checker == null)
                throw new ArgumentNullException("checker");
            checker.SetPermissionState(groupIds, permissionIds, state);
        }

        /// <summary>Permissions may be changed by a member of the owner group, or while the primary
        /// project's session is promoted.</summary>
        public bool CheckSetPermissionState(IPermissionChecker checker, Guid groupId, Guid permissionId, PermissionState state, bool bSilent)
        {
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            ProjectUsers users = project != null ? Get(project.Handle) : null;
            if (users == null)
                return false;
            Guid userId = users.Session.LoggedOnUserId;
            bool bAllowed = users.Session.Promoted
                || (userId != Guid.Empty && users.Groups.GetAll().Any(g => g.IsOwnerGroup && g.IsMember(userId)));
            if (!bAllowed && !bSilent)
                SystemInstances.Engine.MessageService.Error("Only a member of the group Owner may change permissions.");
            return bAllowed;
        }

        /// <summary>The users, groups, passwords and session of one project.</summary>
        private class ProjectUsers
        {
            public readonly UserList Users;
            public readonly GroupList Groups;
            public readonly Authentication Authentication;
            public readonly Session Session;

            public ProjectUsers(int nProjectHandle)
            {
                Users = new UserList(nProjectHandle);
                Groups = new GroupList(nProjectHandle, Users);
                Authentication = new Authentication(Users);
                Session = new Session(Users, Authentication);
                IUser owner = Users.Create("Owner");
                // The two groups have the same ids in each project, as the objects' access properties keep them.
                Groups.Add(new Group(Groups, "Owner", true, false, new Guid("{A9B3CD16-3E85-4A0B-8D2C-4F1E6B7A9C01}"))).AddMember(owner.Id);
                Groups.Add(new Group(Groups, "Everyone", false, true, new Guid("{5C2E8F47-B1D3-4E69-A07F-3D9B2C6E8F02}")));
            }
        }

        private class User : IUser
        {
            private readonly UserList _list;
            private string _stFullName = string.Empty;
            private string _stDescription = string.Empty;
            private bool _bActive = true;

            public User(UserList list, string stName)
            {
                _list = list;
                Id = Guid.NewGuid();
                Name = stName;
            }

            public Guid Id { get; private set; }

            public string Name { get; set; }

            public string FullName
            {
                get { return _stFullName; }
                set { _stFullName = value ?? string.Empty; _list.RaiseChanged(Id); }
            }

            public string Description
            {
                get { return _stDescription; }
                set { _stDescription = value ?? string.Empty; _list.RaiseChanged(Id); }
            }

            public bool Active
            {
                get { return _bActive; }
                set { _bActive = value; _list.RaiseChanged(Id); }
            }
        }

        private class UserList : IUserList
        {
            private readonly int _nProjectHandle;
            private readonly List<User> _users = new List<User>();

            public UserList(int nProjectHandle)
            {
                _nProjectHandle = nProjectHandle;
            }

            public event UserEventHandler Added;
            public event UserEventHandler Removed;
            public event UserEventHandler Changed;

            /// <summary>Called when a user is removed (groups drop the member, the session logs out).</summary>
            public event Action<Guid> Removing;

            public IUser this[Guid id]
            {
                get { return _users.FirstOrDefault(u => u.Id == id); }
            }

            public IUser this[string stName]
            {
                get { return _users.FirstOrDefault(u => string.Equals(u.Name, stName, StringComparison.OrdinalIgnoreCase)); }
            }

            public IUser[] GetAll()
            {
                return _users.ToArray();
            }

            public IEnumerator GetEnumerator()
            {
                return GetAll().GetEnumerator();
            }

            public IUser Create(string stName)
            {
                CheckNewName(stName);
                User user = new User(this, stName);
                _users.Add(user);
                Added?.Invoke(this, new UserEventArgs(_nProjectHandle, user.Id));
                return user;
            }

            public void Remove(Guid id)
            {
                User user = _users.FirstOrDefault(u => u.Id == id);
                if (user == null)
                    throw new UserNotExistingException(id);
                Removing?.Invoke(id);
                _users.Remove(user);
                Removed?.Invoke(this, new UserEventArgs(_nProjectHandle, id));
            }

            public void Rename(Guid id, string stNewName)
            {
                User user = _users.FirstOrDefault(u => u.Id == id);
                if (user == null)
                    throw new UserNotExistingException(id);
                if (!string.Equals(user.Name, stNewName, StringComparison.OrdinalIgnoreCase))
                    CheckNewName(stNewName);
                user.Name = stNewName;
                RaiseChanged(id);
            }

            public void RaiseChanged(Guid id)
            {
                Changed?.Invoke(this, new UserEventArgs(_nProjectHandle, id));
            }

            private void CheckNewName(string stName)
            {
                if (string.IsNullOrEmpty(stName))
                    throw new ArgumentException("A user needs a name.");
                if (this[stName] != null)
                    throw new ArgumentException(string.Format("A user named '{0}' exists already.", stName));
            }
        }

        private class Group : IGroup
        {
            private readonly GroupList _list;
            private readonly List<Guid> _members = new List<Guid>();
            private string _stDescription = string.Empty;

            public Group(GroupList list, string stName, bool bOwner, bool bEveryone, Guid id)
            {
                _list = list;
                Id = id;
                Name = stName;
                IsOwnerGroup = bOwner;
                IsEveryoneGroup = bEveryone;
            }

            public Guid Id { get; private set; }

            public string Name { get; set; }

            public string Description
            {
                get { return _stDescription; }
                set { _stDescription = value ?? string.Empty; _list.RaiseChanged(Id); }
            }

            public bool IsOwnerGroup { get; private set; }

            public bool IsEveryoneGroup { get; private set; }

            public void AddMember(Guid memberId)
            {
                if (IsEveryoneGroup || _members.Contains(memberId))
                    return;
                if (_list.Users[memberId] == null && _list[memberId] == null)
                    throw new UserNotExistingException(memberId);
                // As the device user management's groups (153 CheckCyclicMembership): no group contains itself.
                if (_list[memberId] != null && (memberId == Id || _list[memberId].IsMember(Id)))
                    throw new InvalidOperationException(string.Format("The membership would be cyclic: '{0}' is a member of '{1}'.", Name, _list[memberId].Name));
                _members.Add(memberId);
                _list.RaiseChanged(Id);
            }

            public void RemoveMember(Guid memberId)
            {
                if (IsOwnerGroup && _members.Count(m => _list.Users[m] != null) == 1 && _list.Users[memberId] != null && _members.Contains(memberId))
                    throw new InvalidOperationException("The group Owner needs a user.");
                if (_members.Remove(memberId))
                    _list.RaiseChanged(Id);
            }

            /// <summary>Every user is a member of Everyone; else direct members and members of member groups.</summary>
            public bool IsMember(Guid memberId)
            {
                if (IsEveryoneGroup)
                    return _list.Users[memberId] != null;
                return _members.Contains(memberId)
                    || _members.Select(m => _list[m]).Any(g => g != null && g != this && g.IsMember(memberId));
            }

            public IUser[] GetAllUserMembers(bool bRecursive)
            {
                if (IsEveryoneGroup)
                    return _list.Users.GetAll();
                IEnumerable<IUser> users = _members.Select(m => _list.Users[m]).Where(u => u != null);
                if (bRecursive)
                    users = users.Concat(GetAllGroupMembers().Where(g => g != this).SelectMany(g => g.GetAllUserMembers(true)));
                return users.Distinct().ToArray();
            }

            public IGroup[] GetAllGroupMembers()
            {
                return _members.Select(m => _list[m]).Where(g => g != null).ToArray();
            }

            public void Forget(Guid memberId)
            {
                _members.Remove(memberId);
            }
        }

        private class GroupList : IGroupList
        {
            private readonly int _nProjectHandle;
            private readonly List<Group> _groups = new List<Group>();

            public GroupList(int nProjectHandle, UserList users)
            {
                _nProjectHandle = nProjectHandle;
                Users = users;
                users.Removing += id => _groups.ForEach(g => g.Forget(id));
                // Every user is a member of Everyone: a new user changes it; a removed one is gone from it and the groups that held him (all told).
                users.Added += (sender, e) => _groups.Where(g => g.IsEveryoneGroup).ToList().ForEach(g => RaiseChanged(g.Id));
                users.Removed += (sender, e) => _groups.ToList().ForEach(g => RaiseChanged(g.Id));
            }

            public UserList Users { get; private set; }

            public event GroupEventHandler Added;
            public event GroupEventHandler Removed;
            public event GroupEventHandler Changed;

            public IGroup this[Guid id]
            {
                get { return _groups.FirstOrDefault(g => g.Id == id); }
            }

            public IGroup this[string stName]
            {
                get { return _groups.FirstOrDefault(g => string.Equals(g.Name, stName, StringComparison.OrdinalIgnoreCase)); }
            }

            public IGroup[] GetAll()
            {
                return _groups.ToArray();
            }

            public IEnumerator GetEnumerator()
            {
                return GetAll().GetEnumerator();
            }

            public Group Add(Group group)
            {
                _groups.Add(group);
                return group;
            }

            public IGroup Create(string stName)
            {
                CheckNewName(stName);
                Group group = Add(new Group(this, stName, false, false, Guid.NewGuid()));
                Added?.Invoke(this, new GroupEventArgs(_nProjectHandle, group.Id));
                return group;
            }

            public void Remove(Guid id)
            {
                Group group = _groups.FirstOrDefault(g => g.Id == id);
                if (group == null)
                    throw new GroupNotExistingException(id);
                if (group.IsOwnerGroup || group.IsEveryoneGroup)
                    throw new InvalidOperationException(string.Format("The group '{0}' can't be removed.", group.Name));
                _groups.Remove(group);
                _groups.ForEach(g => g.Forget(id));
                Removed?.Invoke(this, new GroupEventArgs(_nProjectHandle, id));
                // Its users are no longer members of it, nor the groups that held it (all told).
                _groups.ToList().ForEach(g => RaiseChanged(g.Id));
            }

            public void Rename(Guid id, string stNewName)
            {
                Group group = _groups.FirstOrDefault(g => g.Id == id);
                if (group == null)
                    throw new GroupNotExistingException(id);
                if (!string.Equals(group.Name, stNewName, StringComparison.OrdinalIgnoreCase))
                    CheckNewName(stNewName);
                group.Name = stNewName;
                RaiseChanged(id);
            }

            public void RaiseChanged(Guid id)
            {
                Changed?.Invoke(this, new GroupEventArgs(_nProjectHandle, id));
            }

            private void CheckNewName(string stName)
            {
                if (string.IsNullOrEmpty(stName))
                    throw new ArgumentException("A group needs a name.");
                if (this[stName] != null)
                    throw new ArgumentException(string.Format("A group named '{0}' exists already.", stName));
            }
        }

        /// <summary>Salted SHA-256 hashes of the passwords; a user without one has the empty password.</summary>
        private class Authentication : IUserAuthentication
        {
            private readonly UserList _users;
            private readonly Dictionary<Guid, byte[]> _salts = new Dictionary<Guid, byte[]>();
            private readonly Dictionary<Guid, byte[]> _hashes = new Dictionary<Guid, byte[]>();

            public Authentication(UserList users)
            {
                _users = users;
                users.Removing += id => { _salts.Remove(id); _hashes.Remove(id); };
            }

            public bool CheckPassword(Guid userId, string stPassword)
            {
                if (_users[userId] == null)
                    throw new UserNotExistingException(userId);
                byte[] salt;
                if (!_salts.TryGetValue(userId, out salt))
                    return string.IsNullOrEmpty(stPassword);
                return Hash(salt, stPassword ?? string.Empty).SequenceEqual(_hashes[userId]);
            }

            public void SetPassword(Guid userId, string stPassword)
            {
                if (_users[userId] == null)
                    throw new UserNotExistingException(userId);
                byte[] salt = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(salt);
                _salts[userId] = salt;
                _hashes[userId] = Hash(salt, stPassword ?? string.Empty);
            }

            private static byte[] Hash(byte[] salt, string stPassword)
            {
                using (SHA256 sha = SHA256.Create())
                    return sha.ComputeHash(salt.Concat(Encoding.UTF8.GetBytes(stPassword)).ToArray());
            }
        }

        private class Session : ISession4
        {
            private readonly UserList _users;
            private readonly Authentication _authentication;
            private int _nPromoted;

            public Session(UserList users, Authentication authentication)
            {
                _users = users;
                _authentication = authentication;
                users.Removing += id => { if (id == NonPromotedLoggedOnUserId) Logout(); };
                MaxAuthenticationTrials = 3;
                MaxTimeOfInactivity = TimeSpan.FromMinutes(10);
            }

            public DateTime LoginTime { get; private set; }

            public Guid NonPromotedLoggedOnUserId { get; private set; }

            public Guid LoggedOnUserId
            {
                get { return NonPromotedLoggedOnUserId; }
            }

            public bool Promoted
            {
                get { return _nPromoted > 0; }
            }

            public bool EnableMaxAuthenticationTrials { get; set; }

            public int MaxAuthenticationTrials { get; set; }

            public bool EnableMaxTimeOfInactivity { get; set; }

            public TimeSpan MaxTimeOfInactivity { get; set; }

            /// <summary>A wrong password or an inactive user is refused; the logged on user stays.</summary>
            public void Login(string stUserName, string stPassword)
            {
                IUser user = _users[stUserName ?? string.Empty];
                if (user == null)
                    throw new ArgumentException(string.Format("The user '{0}' does not exist.", stUserName));
                if (!user.Active)
                    throw new InvalidOperationException(string.Format("The user '{0}' is deactivated.", user.Name));
                if (!_authentication.CheckPassword(user.Id, stPassword))
                    throw new InvalidPasswordException(user);
                NonPromotedLoggedOnUserId = user.Id;
                LoginTime = DateTime.Now;
            }

            public void Logout()
            {
                NonPromotedLoggedOnUserId = Guid.Empty;
                LoginTime = DateTime.MinValue;
            }

            public void Promote(object reason)
            {
                _nPromoted++;
            }

            public void Demote()
            {
                if (_nPromoted > 0)
                    _nPromoted--;
            }
        }
    }
}
