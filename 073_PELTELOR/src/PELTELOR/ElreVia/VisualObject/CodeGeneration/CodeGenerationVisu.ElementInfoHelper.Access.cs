// The language model builder and helper of the element info helper: those of its code generation (the nested
// class's pieces read them as the outer class's pieces do), and its cases MaxSubElemCount and SetDialogInterfaceValues;
// missing from the source.
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    partial class CodeGenerationVisu
    {
        private partial class ElementInfoHelper
        {
            private ILanguageModelBuilder3 LMBuilder
            {
                get { return _codeGen.LMBuilder; }
            }

            private LanguageModelHelper LMHelp
            {
                get { return _codeGen.LMHelp; }
            }

            /// <summary>
            /// The case MaxSubElemCount: dwParam1 gets the maximal element count of the element array
            /// (as the textual generator's MaxSubElementCount writes it), the answer is ResultOk.
            /// </summary>
            private ICase GetMaxSubElementCount()
            {
                IStatement countAssignment = LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateDerefCompo(Param, "dwParam1"),
                    LMHelp.CreateFunctionCallExpression(_codeGen._context.Identifiers.Visu_FctGetMaximalElementsInList,
                        LMBuilder.CreateOperatorExpression(null, Operator.AddressOf, LMHelp.CreateVarExpr("IElemArray")),
                        LMBuilder.CreateLiteralExpression(null, _codeGen._context.VisualElemList.Count)));
                IStatement resultAssignment = LMBuilder.CreateAssignmentStatement(null, ReturnValue, LMHelp.CreateObjectExpression(_elemInfoIdents.ResultOk));
                return CreateCase(_elemInfoIdents.MaxSubElemCount, LMHelp.CreateSequenceStatement(countAssignment, resultAssignment));
            }

            /// <summary>
            /// The case SetDialogInterfaceValues, only for dialogs (as SetDialogFlags): the interface
            /// that dwParam1 points to is handed to SetDialogInterface, the answer is ResultOk; null for
            /// other visualizations.
            /// </summary>
            private ICase SetDialogInterfaceValues()
            {
                if (!Utilities.IsDialogVisualization(_codeGen._usage))
                    return null;
                IStatement setInterface = LMHelp.CreateFunctionCallStatement(VisualisationDialogMethods.SETDIALOGINTERFACE, LMHelp.CreateDerefCompo(Param, "dwParam1"));
                IStatement resultAssignment = LMBuilder.CreateAssignmentStatement(null, ReturnValue, LMHelp.CreateObjectExpression(_elemInfoIdents.ResultOk));
                return CreateCase(_elemInfoIdents.SetDialogInterfaceValues, LMHelp.CreateSequenceStatement(setInterface, resultAssignment));
            }
        }
    }
}
