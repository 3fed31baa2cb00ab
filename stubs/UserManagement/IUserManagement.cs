// Part of the stand-in for the platform: the user management of projects (users, groups, sessions,
// permission checkers). No part supplies the service, so SystemInstances has none and its callers
// report that user management is not available.
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.UserManagement
{
    public enum PermissionState
    {
        NotSpecified,
        Alllowed,
        Denied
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
        IEnumerable<IUser> GetAllUserMembers(bool bRecursive);
        IEnumerable<IGroup> GetAllGroupMembers();
    }

    /// <summary>The users of a project, enumerable as IUser.</summary>
    public interface IUserList : IEnumerable
    {
        IUser this[Guid id] { get; }
        IUser this[string stName] { get; }
        IUser Create(string stName);
        void Remove(Guid id);
        void Rename(Guid id, string stNewName);
    }

    /// <summary>The groups of a project, enumerable as IGroup.</summary>
    public interface IGroupList : IEnumerable
    {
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
    }

    public interface ISession4 : ISession
    {
        /// <summary>Grants the session every permission until Demote (e.g. for changes that loading makes).</summary>
        void Promote(object reason);

        void Demote();
    }

    public interface IUserAuthentication
    {
        bool CheckPassword(Guid userId, string stPassword);
        void SetPassword(Guid userId, string stPassword);
    }

    public interface IPermissionChecker
    {
        PermissionState GetPermissionState(Guid groupId, Guid permissionId, bool bResolveEffective);
    }

    public interface IObjectPermissionChecker : IPermissionChecker
    {
        Guid GetPermissionId(int nProjectHandle, Guid objectGuid, ObjectPermissionKind kind);
    }

    /// <summary>Creates a permission checker; its TypeGuid names the checker.</summary>
    public interface IPermissionCheckerFactory
    {
        IPermissionChecker Create();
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
        IEnumerable<IPermissionCheckerFactory> GetAllPermissionCheckerFactories();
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
