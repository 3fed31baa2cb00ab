/*
 * Supplies concrete script permissions. StandardScriptPermission stores the permission Guid and
 * project handle that AbstractScriptPermission asks for. The command and factory variants fix the
 * checker and use the given command or factory Guid as the permission id, which they also expose
 * back to scripts. The user manager variant fixes both the checker and the permission Guid, so
 * only the project handle varies.
 */
using System;
using PELTELOR.ElreVia.UserManagement;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    class StandardScriptPermission : AbstractScriptPermission
    {
        readonly Guid _permissionId;
        readonly Int32 _nProjectHandle;

        internal StandardScriptPermission(IPermissionChecker checker, Guid permissionId, Int32 nProjectHandle)
            :base(checker)
        {
            _permissionId = permissionId;
            _nProjectHandle = nProjectHandle;
        }

        protected override Guid PermissionId
        {
            get { return _permissionId; }
        }

        protected override Int32 ProjectHandle
        {
            get { return _nProjectHandle; }
        }
    }

    class ScriptCommandPermission : StandardScriptPermission, ScriptEngine.BasicFunctionality.IScriptCommandPermission
    {
        internal ScriptCommandPermission(Guid commandguid, Int32 nProjectHandle) 
            : base(Common.CommandChecker, commandguid, nProjectHandle)
        { }

        #region IScriptCommandPermission Member

        public Guid command_guid
        {
            // The command Guid given to the constructor serves as the permission id.
            get { return PermissionId; }
        }
        #endregion
    }

    class ScriptFactoryPermission : StandardScriptPermission, ScriptEngine.BasicFunctionality.IScriptFactoryPermission
    {
        internal ScriptFactoryPermission(Guid factoryguid, Int32 nProjectHandle)
            : base(Common.FactoryChecker, factoryguid, nProjectHandle)
        { }

        #region IScriptFactoryPermission Member

        public Guid factory_guid
        {
            // The factory Guid given to the constructor serves as the permission id.
            get { return PermissionId; }
        }
        #endregion
    }

    class ScriptUserMgrPermission : StandardScriptPermission
    {
        /// <summary>
        /// The checker and the permission Guid are fixed here; only the project handle comes from
        /// the caller.
        /// </summary>
        internal ScriptUserMgrPermission(Int32 nProjectHandle)
            : base(Common.UserMgrChecker, Common.UserManagerPermissionGuid, nProjectHandle)
        {

        }
    }
}
