using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    internal static class StructuralLanguageModelUtils
    {
        /// <summary>
        /// Throws on a null POU name or helper. The returned statement raises the error only at
        /// compile time, not when it is built.
        /// </summary>
        public static IStatement GetProfileCompatibilityError(string stPouName, long lNecessaryProfileId, LanguageModelHelper lmHelp)
        {
            if(stPouName == null)
                throw new ArgumentNullException("stPouName");
            if(lmHelp == null)
                throw new ArgumentNullException("lmHelp");

            // A negative profile id is clamped to 0 before the attribute name is derived.
            if(lNecessaryProfileId < 0)
                lNecessaryProfileId = 0;

            string stAttribute = Attributes.GeneratedVisuAttributes.GetProfileCompatibilityAttribute(lNecessaryProfileId);

            IExpression ExprProfile = lmHelp.CreatePouHasAttribute(stPouName, "visuattr_hasprofilecompatibility");
            IExpression ExprProfileSpecial = lmHelp.Builder.CreatePragmaOperatorExpression(null, Operator.Not, lmHelp.CreatePouHasAttribute(stPouName, stAttribute), null);

            IExpression ExprIgnore = lmHelp.Builder.CreatePragmaOperatorExpression(null, Operator.Not, lmHelp.CreateCompilerDefineDefined("VISU_PROFILECOMPATIBILITY_IGNORE"), null);
            // Dots in the POU name become underscores in the define name, so POU "Lib.Visu" is
            // ignored by defining VISU_PROFILECOMPATIBILITY_IGNORE_Lib_Visu.
            IExpression ExprIgnoreSpecial = lmHelp.Builder.CreatePragmaOperatorExpression(null, Operator.Not, lmHelp.CreateCompilerDefineDefined(string.Format("VISU_PROFILECOMPATIBILITY_IGNORE_{0}", stPouName.Replace('.', '_'))), null);

            IExpression ExprPre = lmHelp.Builder.CreatePragmaOperatorExpression(null, Operator.And, ExprProfile, ExprProfileSpecial);
            IExpression ExprIgnores = lmHelp.Builder.CreatePragmaOperatorExpression(null, Operator.And, ExprIgnore, ExprIgnoreSpecial);
            // The final condition is the AND of all four parts: the marker attribute is present,
            // the profile attribute is absent, and neither ignore define exists.
            IExpression ExprIf = lmHelp.Builder.CreatePragmaOperatorExpression(null, Operator.And, ExprPre, ExprIgnores);

            IStatement msg = lmHelp.CreateMessageStatement(Strings.VisuProfileMismatch_Error, Severity.Error, true);
            return lmHelp.Builder.CreatePragmaIfStatement(null, ExprIf, lmHelp.CreateSequenceStatement(msg), null);
        }
    }
}
