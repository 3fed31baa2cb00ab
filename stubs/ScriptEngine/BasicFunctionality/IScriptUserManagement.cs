// Part of the stand-in for the platform: the user management of a project as scripts see it (users,
// groups, permissions; implemented by the projects script driver of part 039).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.ScriptEngine.BasicFunctionality
{
    public interface IScriptUserManagement
    {
        void login(string username, string password);
        void logout();
        IExtendedObject<IScriptProject> project { get; }
        IScriptUserList users { get; }
        IScriptGroupList groups { get; }
        DateTime login_time { get; }
        bool check_available(Guid type);
        IScriptPermission get_user_management_permission();
        IScriptCommandPermission get_command_permission(Guid commandguid);
        IScriptCommandPermission get_command_permission(IScriptCommand command);
        IScriptFactoryPermission get_factory_permission(Guid factoryguid);
        IScriptFactoryPermission get_factory_permission(IScriptObjectFactory factory);
        IScriptObjectPermission get_object_permission(IExtendedObject<IScriptObject> obj, ObjectPermissionKind kind);
        IExtendedObject<IScriptPermissionTypes> types { get; }
    }

    public interface IScriptUserOrGroup
    {
        IExtendedObject<IScriptProject> project { get; }
        IScriptUserManagement user_management { get; }
        bool is_user { get; }
        bool is_group { get; }
        Guid id { get; }
        string name { get; }
        string description { get; set; }
        void rename(string newname);
        void remove();
        void add_to(IScriptGroup parent);
        void remove_from(IScriptGroup parent);
    }

    public interface IScriptUser : IScriptUserOrGroup
    {
        IScriptUserList userlist { get; }
        string fullname { get; set; }
        bool active { get; set; }
        bool check_password(string password);
        void change_password(string old_password, string new_password);
        IList<object> groups { get; }
    }

    public interface IScriptGroup : IScriptUserOrGroup
    {
        IScriptGroupList grouplist { get; }
        void add_member(IScriptUserOrGroup member);
        void remove_member(IScriptUserOrGroup member);
        bool has_member(IScriptUserOrGroup member);
        IList<object> get_user_members(bool recursive);
        IList<object> get_group_members();
        bool is_everyone_group { get; }
        bool is_owner_group { get; }
    }

    public interface IScriptUserList : IEnumerable<IScriptUser>
    {
        IScriptUserManagement user_management { get; }
        IExtendedObject<IScriptProject> project { get; }
        IScriptUser create(string name);
        IScriptUser this[Guid id] { get; }
        IScriptUser this[string name] { get; }
    }

    public interface IScriptGroupList : IEnumerable<IScriptGroup>
    {
        IScriptUserManagement user_management { get; }
        IExtendedObject<IScriptProject> project { get; }
        IScriptGroup create(string name);
        IScriptGroup this[Guid id] { get; }
        IScriptGroup this[string name] { get; }
        IScriptGroup owner_group { get; }
        IScriptGroup everyone_group { get; }
    }

    public interface IScriptPermission
    {
        Guid type { get; }
        bool check_permission(bool silent);
        bool check_permission(IScriptGroup group);
        PermissionState get_permission_state(IScriptGroup group, bool resolve_effective, bool resolve_inherited);
        void set_permission_state(IScriptGroup group, PermissionState state);
        bool check_set_permission_state(IScriptGroup group, PermissionState state, bool silent);
    }

    public interface IScriptCommandPermission : IScriptPermission
    {
        Guid command_guid { get; }
    }

    public interface IScriptFactoryPermission : IScriptPermission
    {
        Guid factory_guid { get; }
    }

    public interface IScriptObjectPermission : IScriptPermission
    {
        IExtendedObject<IScriptObject> target_object { get; }
        ObjectPermissionKind access_kind { get; }
        Exception check_permission_extended();
    }

    /// <summary>The Guids of the permission checkers, enumerable.</summary>
    public interface IScriptPermissionTypes : IBaseObject<IScriptPermissionTypes>, IEnumerable<Guid>
    {
        Guid usermanagement { get; }
        Guid objectaccess { get; }
        Guid objectfactory { get; }
        Guid commandexecution { get; }
    }
}
