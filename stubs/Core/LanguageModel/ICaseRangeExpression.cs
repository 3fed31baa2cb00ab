// Part of the stand-in for the platform: a range of case values (Low..High).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICaseRangeExpression : IExpression
    {
        IExpression Low { get; }
        IExpression High { get; }
    }
}
