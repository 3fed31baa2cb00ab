// Part of the stand-in for the platform: the constant evaluator of the language model utilities (the
// value of a constant expression, seen from an object of a project) and its evaluation context.
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
    public interface IEvaluationContext
    {
        int ProjectHandle { get; }
        /// <summary>The object the evaluation is seen from.</summary>
        Guid ObjectGuid { get; }
    }

    public interface IConstantEvaluator
    {
        /// <summary>The value of the constant expression; null (or an exception) where it is no constant.</summary>
        ILiteralValue Evaluate(string stExpression);

        /// <summary>The value of the parsed constant expression, as Evaluate(string).</summary>
        ILiteralValue Evaluate(IExpression expression);
    }

    public interface IConstantEvaluator2 : IConstantEvaluator
    {
        /// <summary>As Evaluate, and the signature that declares the constant (left as it is for a literal).</summary>
        ILiteralValue Evaluate(IExpression expression, ref ISignature owningSignature);
    }
}
