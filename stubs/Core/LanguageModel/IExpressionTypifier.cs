// Part of the stand-in for the platform: gives the expressions of a parse tree their data types in the
// scope of a signature of an application (ILanguageModelManager.CreateTypifier).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IExpressionTypifier
    {
        void TypifyStatement(IStatement statement);
    }

    /// <summary>The stand-in keeps statements as their text (IParser.ParseStatement); it has no types to give them.</summary>
    internal class ExpressionTypifier : IExpressionTypifier
    {
        public void TypifyStatement(IStatement statement)
        {
        }
    }
}
