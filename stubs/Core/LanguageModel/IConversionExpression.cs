// Part of the stand-in for the platform: a conversion of a value to another type.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IConversionExpression : IExpression
    {
        IExpression Exp { get; }
        TypeClass From { get; }
        TypeClass To { get; }
        /// <summary>Whether the compiler inserted the conversion (no _TO_ call in the source).</summary>
        bool Implicit { get; }
    }
}
