// Part of the stand-in for the platform: the application composer helpers for extensions (namespace
// ACH): compile helpers; FindVar finds the variable that an instance path starts with in the
// declaration of a function block (its signature in the precompile context of the primary project).
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace ACH
{
    public static class CH
    {
        /// <summary>The variable of the block named by the path's first name, or null (also for an unknown block or no path).</summary>
        public static IVariable FindVar(IDecl fb, IInstanceAccess access)
        {
            if (fb == null || access == null || access.Names.Count == 0)
                return null;
            IDeclPos pos = fb.Pos;
            if (pos.ObjectGuid == System.Guid.Empty)
                return null;
            IPreCompileContext context = ContextOf(pos.ProjectHandle, pos.ObjectGuid);
            ISignature signature = context == null ? null : context.GetSignature(pos.ObjectGuid);
            return signature == null ? null : signature[access.Names[0]];
        }

        /// <summary>The precompile context that holds the object's signature: that of its nearest ancestor
        /// (an application) whose context has it, else the context outside any application.</summary>
        public static IPreCompileContext ContextOf(int nProjectHandle, System.Guid objectGuid)
        {
            for (System.Guid guid = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).ParentObjectGuid; guid != System.Guid.Empty; guid = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid).ParentObjectGuid)
            {
                IPreCompileContext context = SystemInstances.LanguageModelMgr.GetPrecompileContext(guid);
                if (context != null && context.GetSignature(objectGuid) != null)
                    return context;
            }
            return SystemInstances.LanguageModelMgr.GetPrecompileContext(System.Guid.Empty);
        }
    }
}
