// Part of the stand-in for the platform: an assignment (LValue := RValue).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IAssignmentExpression : IExpression
    {
        IExpression LValue { get; }
        IExpression RValue { get; }
    }
}
