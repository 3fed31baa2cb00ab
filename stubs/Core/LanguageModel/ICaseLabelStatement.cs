// Part of the stand-in for the platform: the labels (values and ranges) of one case of a CASE statement.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICaseLabelStatement : IStatement
    {
        IExpression[] cases { get; }
    }
}
