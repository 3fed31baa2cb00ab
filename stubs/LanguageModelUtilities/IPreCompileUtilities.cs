// Part of the stand-in for the platform: the precompile utilities of the language model utilities (evaluation
// contexts of an application's language model context, their constant evaluators, the signature that declares
// a variable), as far as the visualization parts (064, 082) use them.
using System;

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
    public interface IPreCompileUtilities
    {
        /// <summary>The context of the signature (language model context) inside the application.</summary>
        IEvaluationContext CreateContext(Guid applicationGuid, Guid languageModelContextGuid);

        IConstantEvaluator CreateConstantEvaluator(IEvaluationContext context);

        /// <summary>The signature in the context that declares the variable (the first name of the path); Guid.Empty if none does.</summary>
        Guid GetDeclaringSignature(IEvaluationContext context, string stVariableName);
    }
}
