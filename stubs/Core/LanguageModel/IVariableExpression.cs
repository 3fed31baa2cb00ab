// Part of the stand-in for the platform: the language model's IVariableExpression.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IVariableExpression : IExpression
    {
        /// <summary>The name of the variable as written.</summary>
        string Name { get; }
    }
}
