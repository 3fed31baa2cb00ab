// Part of the stand-in for the platform: a compiled expression that names the variable it reads in a scope.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IExpression3 : IExpression2
    {
        /// <summary>The variable that the expression reads in the scope, null where there is none.</summary>
        IVariable GetVariable(IScope scope);
    }
}
