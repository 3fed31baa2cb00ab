/*
 * Lets scripts check, read and set one permission through a permission checker. Derived classes
 * supply the permission id and the project handle through the two abstract properties. Checks go
 * to Common.UserManagement, and state queries go to the checker itself. Changes go to
 * Common.UserManagement3.
 */
using System;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    abstract class AbstractScriptPermission : IScriptPermission
    {
        protected readonly IPermissionChecker Checker;
        protected abstract Guid PermissionId { get; }
        protected abstract Int32 ProjectHandle { get; }

        internal AbstractScriptPermission(IPermissionChecker checker)
        {
            Checker = checker;
        }

        #region IScriptPermission

        public Guid type
        {
            // This is the Guid that TypeGuidAttribute.FromObject reads from the checker, not
            // PermissionId, so every permission sharing one checker reports the same type.
            get { return Core.Components.TypeGuidAttribute.FromObject(Checker).Guid; }
        }

        public bool check_permission(bool silent)
        {
            return Common.UserManagement.CheckPermission(ProjectHandle, Checker, PermissionId, silent);
        }

        public bool check_permission(IScriptGroup group)
        {
            return Common.UserManagement.CheckPermissionForGroup(ProjectHandle, Checker, PermissionId, group.id);
        }

        public virtual PermissionState get_permission_state(IScriptGroup group, bool resolve_effective, bool resolve_inherited)
        {
            // Only resolve_effective is forwarded to the checker; the method is virtual so a
            // derived class can take resolve_inherited into account.
            return Checker.GetPermissionState(group.id, PermissionId, resolve_effective);
        }

        public void set_permission_state(IScriptGroup group, PermissionState state)
        {
            // The transaction opens before the write, and the finally block closes it even when
            // SetPermissionState throws.
            Common.UserManagement3.BeginTransaction();

            try
            {
                Common.UserManagement3.SetPermissionState(Checker, group.id, PermissionId, state);
            }

            finally
            {
                Common.UserManagement3.EndTransaction();
            }
        }

        public bool check_set_permission_state(IScriptGroup group, PermissionState state, bool silent)
        {
            // This only asks whether the change would be allowed; it writes nothing and opens no
            // transaction.
            return Common.UserManagement3.CheckSetPermissionState(Checker, group.id, PermissionId, state, silent);
        }

        #endregion
    }
}
