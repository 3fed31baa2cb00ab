// Part of the stand-in for the platform: the user management of projects (users, groups, sessions,
// permission checkers). No part supplies the service: UserManagement.cs is its stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.UserManagement
{
    /// <summary>The values are the choices of the permission editors (0 grant, 1 deny, 2 clear).</summary>
    public enum PermissionState
    {
        Granted = 0,
        Denied = 1,
        NotSpecified = 2,
        Alllowed = Granted,
        Cleared = NotSpecified
    }

    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
        string FullName { get; set; }
        string Description { get; set; }
        bool Active { get; set; }
    }

    public interface IGroup
    {
        Guid Id { get; }
        string Name { get; }
        string Description { get; set; }
        bool IsOwnerGroup { get; }
        bool IsEveryoneGroup { get; }
        void AddMember(Guid memberId);
        void RemoveMember(Guid memberId);
        bool IsMember(Guid memberId);
        IUser[] GetAllUserMembers(bool bRecursive);
        IGroup[] GetAllGroupMembers();
    }

    /// <summary>The users of a project, enumerable as IUser.</summary>
    public interface IUserList : IEnumerable
    {
        event UserEventHandler Added;
        event UserEventHandler Removed;
        event UserEventHandler Changed;
        IUser[] GetAll();
        IUser this[Guid id] { get; }
        IUser this[string stName] { get; }
        IUser Create(string stName);
        void Remove(Guid id);
        void Rename(Guid id, string stNewName);
    }

    /// <summary>The groups of a project, enumerable as IGroup.</summary>
    public interface IGroupList : IEnumerable
    {
        event GroupEventHandler Added;
        event GroupEventHandler Removed;
        event GroupEventHandler Changed;
        IGroup[] GetAll();
        IGroup this[Guid id] { get; }
        IGroup this[string stName] { get; }
        IGroup Create(string stName);
        void Remove(Guid id);
        void Rename(Guid id, string stNewName);
    }

    /// <summary>The login of the user of one project.</summary>
    public interface ISession
    {
        void Login(string stUserName, string stPassword);
        void Logout();
        DateTime LoginTime { get; }
        /// <summary>The id of the user logged on in the session.</summary>
        Guid LoggedOnUserId { get; }
        bool EnableMaxAuthenticationTrials { get; set; }
        int MaxAuthenticationTrials { get; set; }
        bool EnableMaxTimeOfInactivity { get; set; }
        TimeSpan MaxTimeOfInactivity { get; set; }
    }

    public interface ISession4 : ISession
    {
        /// <summary>Grants the session every permission until Demote (e.g. for changes that loading makes).</summary>
        void Promote(object reason);

        void Demote();

        /// <summary>The user logged on, also while the session is promoted.</summary>
        Guid NonPromotedLoggedOnUserId { get; }
    }

    public interface IUserAuthentication
    {
        bool CheckPassword(Guid userId, string stPassword);
        void SetPassword(Guid userId, string stPassword);
    }

    public interface IPermissionChecker
    {
        PermissionState GetPermissionState(Guid groupId, Guid permissionId, bool bResolveEffective);
        IPermission[] GetAllPermissions();
        void SetPermissionState(Guid[] groupIds, Guid[] permissionIds, PermissionState state);
    }

    public interface IObjectPermissionChecker : IPermissionChecker
    {
        Guid GetPermissionId(int nProjectHandle, Guid objectGuid, ObjectPermissionKind kind);
        Guid GetObjectGuid(int nProjectHandle, Guid permissionId, out ObjectPermissionKind kind);
    }

    /// <summary>Creates a permission checker; its TypeGuid names the checker.</summary>
    public interface IPermissionCheckerFactory
    {
        IPermissionChecker Create();
        string Name { get; }
    }

    public interface IUserManagement
    {
        ISession GetSession(int nProjectHandle);
        IUserList GetUsers(int nProjectHandle);
        IGroupList GetGroups(int nProjectHandle);
        IGroup[] GetGroupsOfUser(int nProjectHandle, Guid userId);
        IUserAuthentication GetAuthentication(int nProjectHandle);
        bool CheckPermission(int nProjectHandle, IPermissionChecker checker, Guid permissionId, bool bSilent);
        bool CheckPermissionForGroup(int nProjectHandle, IPermissionChecker checker, Guid permissionId, Guid groupId);
        IPermissionCheckerFactory[] GetAllPermissionCheckerFactories();
        /// <summary>Raised when an action needs a user with a permission; a handler logs one in or cancels.</summary>
        event RequestAuthorizationEventHandler RequestAuthorization;
    }

    public interface IUserManagement2 : IUserManagement
    {
    }

    public interface IUserManagement3 : IUserManagement2
    {
        void BeginTransaction();
        void EndTransaction();
        void SetPermissionState(IPermissionChecker checker, Guid groupId, Guid permissionId, PermissionState state);
        bool CheckSetPermissionState(IPermissionChecker checker, Guid groupId, Guid permissionId, PermissionState state, bool bSilent);
        void SetPermissionState(IPermissionChecker checker, Guid[] groupIds, Guid[] permissionIds, PermissionState state);
    }

    public class UserNotExistingException : Exception
    {
        public UserNotExistingException(Guid userId)
            : base(String.Format("The user {0} does not exist.", userId))
        {
            UserId = userId;
        }

        public Guid UserId { get; private set; }
    }

    public class GroupNotExistingException : Exception
    {
        public GroupNotExistingException(Guid groupId)
            : base(String.Format("The group {0} does not exist.", groupId))
        {
            GroupId = groupId;
        }

        public Guid GroupId { get; private set; }
    }

    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException(IUser user)
            : base(String.Format("The password of user {0} is wrong.", user.Name))
        {
            User = user;
        }

        public IUser User { get; private set; }
    }
}
