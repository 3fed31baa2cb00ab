// Part of the stand-in for the platform: the type helper of trace objects (part 086 TraceObject) and the
// information it gives about an IEC expression.
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.TraceObject
{
    public interface IIECExprInfo
    {
        IType Type { get; }

        IVariable Var { get; }

        /// <summary>The expression accesses a property.</summary>
        bool IsProperty { get; }
    }

    public interface ITraceTypeHelper
    {
        bool IsPointerDeref(string stExp, out string stPointerExp);

        bool ContainsPointerDeref(string stExp);

        /// <summary>The type, variable and kind of access of the expression in the application.</summary>
        IIECExprInfo GetIECExprInfo(string stExpression, Guid gdApp);
    }

    public interface ITraceTypeHelper2 : ITraceTypeHelper
    {
        IIECExprInfo GetIECExprInfo(string stExpression, Guid gdApp);
    }

    /// <summary>The variables of the older trace interface (kept by the trace object, not used).</summary>
    public struct TraceVarInfo
    {
    }

    public interface ITraceVar
    {
    }
}
