// Part of the stand-in for the platform: the declaration of one variable (name : type) in a structured
// language model.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IVariableDeclarationStatement : IStatement
    {
        /// <summary>The initial value, null for none.</summary>
        IExpression InitializationExpression { get; }
    }
}
