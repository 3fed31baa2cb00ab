// Part of the stand-in for the platform: a WHILE loop.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IWhileStatement : IStatement
    {
        IExpression Condition { get; }
        IStatement Controlled { get; }
    }
}
