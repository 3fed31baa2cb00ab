// Part of the stand-in for the platform: the index of an array access.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IIndexInfo
    {
        IExpression IndexExpression { get; }
        /// <summary>The size of an element.</summary>
        int BaseSize { get; }
    }
}
