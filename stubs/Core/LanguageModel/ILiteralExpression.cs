// Part of the stand-in for the platform: a literal in an expression.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ILiteralExpression : IExpression
    {
        ILiteralValue LiteralValue { get; }

        /// <summary>The class of the literal's type (part 111 reads it).</summary>
        TypeClass ConstantType { get; }

        /// <summary>The value as a signed integer.</summary>
        long LongValue { get; }
    }
}
