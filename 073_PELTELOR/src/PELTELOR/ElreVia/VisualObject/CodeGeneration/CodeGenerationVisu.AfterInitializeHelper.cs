// The code that the Initialize method of a visualization runs last (missing from the source; the language
// model counterpart of STCodeGenerator.AfterInitializeHelper, which writes the same code as text).
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    partial class CodeGenerationVisu
    {
        /// <summary>
        /// Builds the code that runs at the end of a visualization's initialization as a
        /// language-model statement tree. It reads the generator's builder, helper, context and
        /// variables on each access, so every read of MethodCode builds a new tree.
        /// </summary>
        private class AfterInitializeHelper
        {
            private readonly CodeGenerationVisu _codeGen;

            public AfterInitializeHelper(CodeGenerationVisu codeGen)
            {
                // A null generator is rejected here, so MethodCode can use _codeGen without
                // checks.
                if (codeGen == null)
                    throw new ArgumentNullException("codeGen");
                _codeGen = codeGen;
            }

            /// <summary>
            /// IF parent = 0 THEN {IF NOT defined(variable:VisuElemBase 3.1.2.0)} DeriveMaximalElementCount(); {END_IF}
            /// and for every frame SetPathElementInfo(frame, THIS^, 'name', '', 0); END_IF
            /// </summary>
            public IStatement MethodCode
            {
                get
                {
                    ILanguageModelBuilder3 lmBuilder = _codeGen.LMBuilder;
                    LanguageModelHelper lmHelp = _codeGen.LMHelp;
                    ILibraryIdentifiers idents = _codeGen._context.Identifiers;

                    ISequenceStatement2 body = lmHelp.CreateSequenceStatement();
                    IExpression notDefined = lmBuilder.CreatePragmaOperatorExpression(null, Operator.LOGICALNOT,
                        lmBuilder.CreateDefinedExpression(null, lmBuilder.CreateVariableReference(null, lmHelp.CreateVarExpr(idents.VersionIdentifiers.VisuElemBase_3_1_2_0))), null);
                    body.AddStatement(lmBuilder.CreatePragmaIfStatement(null, notDefined,
                        lmHelp.CreateSequenceStatement(lmHelp.CreateFunctionCallStatement(idents.Visu_FctDeriveMaximalElementCountInAllVisus)), null));

                    foreach (FlatVisualElementEntry fvee in _codeGen._context.AllElementsFlat)
                    {
                        IVisualElem elem = fvee.Element;
                        if (elem.IsFrame)
                        {   // Call with empty parameter strings to initialize the path
                            // The arguments are the frame's array instance expression, THIS^, its
                            // instance name as a literal, an empty string and 0, in that order.
                            body.AddStatement(lmHelp.CreateFunctionCallStatement(idents.Visu_FctCallFrameSetPathElementInfo,
                                _codeGen._instanceNameHelp.GetArrayInstanceNameExpr(elem.InstanceName),
                                lmHelp.ThisDeref,
                                lmBuilder.CreateLiteralExpression(null, elem.InstanceName),
                                lmBuilder.CreateLiteralExpression(null, string.Empty),
                                lmHelp.Value_0_Literal));
                        }
                    }

                    // The condition compares the parent variable with 0.
                    IExpression noParent = lmBuilder.CreateOperatorExpression(null, Operator.EQ,
                        lmHelp.CreateVarExpr(_codeGen._variables.ParentVisuVar), lmHelp.Value_0_Literal);
                    return lmBuilder.CreateIfStatement(null, noParent, body);
                }
            }
        }
    }
}
