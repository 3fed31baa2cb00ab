using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter.Calls
{
    /// <summary>The result types of functions that the interpreter knows without their declaration.</summary>
    internal interface IPredefinedCalleeTypeProvider
    {
        /// <summary>The type of the call's result, null where the callee is not known.</summary>
        ICompiledType GetType(ICallExpression callExpression);
    }
}
