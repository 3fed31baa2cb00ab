// Part of the stand-in for the platform: the language model's IReturnStatement.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IReturnStatement : IStatement
    {
        /// <summary>The condition of a conditional return (RETC), null where it returns always.</summary>
        IExpression Condition { get; }
    }
}
