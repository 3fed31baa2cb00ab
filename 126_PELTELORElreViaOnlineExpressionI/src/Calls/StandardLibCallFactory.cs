using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter.Calls
{
    /// <summary>Recognizes the calls of the standard library's string functions.</summary>
    internal sealed class StandardLibCallFactory
    {
        private static readonly StandardLibCallFactory s_Instance = new StandardLibCallFactory();

        private StandardLibCallFactory()
        {
        }

        internal static StandardLibCallFactory Instance
        {
            get { return s_Instance; }
        }

        /// <summary>Whether the call calls a function whose type the string function provider knows.</summary>
        internal bool IsStandardLibCall(ICallExpression call)
        {
            return StandardLibStringFunctionTypeProvider.Instance.GetType(call) != null;
        }

        /// <summary>The call as a standard library call, null where it is none.</summary>
        internal StandardLibCall GetCall(ICallExpression call, Guid gdOnlineApplication, Dictionary<Object, IOnlineVarRef> onlineVarRefs)
        {
            return IsStandardLibCall(call) ? new StandardLibCall(call, gdOnlineApplication, onlineVarRefs) : null;
        }
    }
}
