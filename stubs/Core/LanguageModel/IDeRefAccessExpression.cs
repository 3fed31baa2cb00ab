// Part of the stand-in for the platform: an access through a pointer (or to a member of an instance).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IDeRefAccessExpression : IExpression
    {
        IExpression Base { get; }
    }
}
