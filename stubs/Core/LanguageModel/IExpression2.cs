// Part of the stand-in for the platform: an expression of the precompiled language model (a
// declaration's expression, before compiling): whether it is a literal and its value in a scope.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IExpression2 : IExpression
    {
        bool IsLiteral { get; }

        /// <summary>The value of the literal in the scope, null where it has none.</summary>
        ILiteralValue Literal(IPrecompileScope scope);
    }

    public interface IVariableExpression2 : IVariableExpression
    {
        /// <summary>The variable that the expression names in the scope, null where there is none.</summary>
        IVariable GetVariable(IPrecompileScope scope);
    }
}
