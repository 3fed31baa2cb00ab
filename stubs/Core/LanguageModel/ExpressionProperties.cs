// Part of the stand-in for the platform: the properties of an expression that a code generator asks the compiler about.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum ExpressionProperties
    {
        /// <summary>Whether the expression's value is an intermediate result left in registers.</summary>
        IsIntermediateResult,
        IsIntermediate = IsIntermediateResult,
        IntermediateResult = IsIntermediateResult
    }
}
