/*
 * Builds language-model statement trees for three cases of a generated element-info handler, each
 * wrapped by CreateCase with a selector from _elemInfoIdents. The generated code reads its inputs
 * from the components of Param, writes results through ReturnValue, Param or a local flags
 * variable, and uses PointerToString as scratch space. GetSetFramePath walks every flat element
 * and forwards a path to each frame. GetNestedEditElement and SetDialogFlags only build a case
 * when _codeGen._usage is VAR_INPUT and otherwise return null.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    partial class CodeGenerationVisu
    {
        private partial class ElementInfoHelper
        {
            /// <summary>
            /// creates the case SetFramePath
            /// </summary>
            private ICase GetSetFramePath()
            {
                // Copies Param^.dwParam1 into PointerToString so that each frame call below can
                // pass its dereferenced value.
                IStatement framePointerAssginment = LMBuilder.CreateAssignmentStatement(null, PointerToString, LMHelp.CreateDerefCompo(Param, "dwParam1"));

                // Starts the body run under bRecursive with the pointer assignment, so it runs
                // before any frame call.
                ISequenceStatement2 sequenceStatement = LMHelp.CreateSequenceStatement(framePointerAssginment);
                // Every flattened element is visited, but only frames get a call, in the order of
                // AllElementsFlat; with no frames the body holds only the pointer assignment.
                foreach (var f in _codeGen._context.AllElementsFlat)
                {
                    if (f.Element.IsFrame)
                    {
                        // Gives the array-instance expression for this frame's instance name,
                        // which the generated call passes as its first argument.
                        var frameExpr = _codeGen._instanceNameHelp.GetArrayInstanceNameExpr(f.Element.InstanceName);

                        // Arguments are the frame instance, THIS^, the frame's instance name as a
                        // literal, the dereferenced path, and Param^.dwParam2 passed through
                        // unchanged.
                        var call_SetFramePathElementInfo = LMHelp.CreateFunctionCallStatement(_codeGen._context.Identifiers.Visu_FctCallFrameSetPathElementInfo,
                            frameExpr, LMHelp.ThisDeref, LMBuilder.CreateLiteralExpression(null, f.Element.InstanceName),
                            LMBuilder.CreateDeRefAccessExpression(null, PointerToString), LMHelp.CreateDerefCompo(Param, "dwParam2"));
                        sequenceStatement.AddStatement(call_SetFramePathElementInfo);
                    }
                }

                // The whole body, including the pointer copy, is skipped at run time when
                // Param^.bRecursive is false, so that case does nothing.
                IStatement ifRecursivelyStatement = LMBuilder.CreateIfStatement(null, LMHelp.CreateDerefCompo(Param, "bRecursive"), sequenceStatement);

                // Wraps the IF in a one-statement sequence to form the case body.
                return CreateCase(_elemInfoIdents.SetFramePath, LMHelp.CreateSequenceStatement(ifRecursivelyStatement));
            }

            private ICase GetNestedEditElement()
            {
                // Null means no NestedEditElement case is emitted for any other usage type.
                if (_codeGen._usage == VisualUsageType.VAR_INPUT)
                {
                    IVisualElemList visElemList = _codeGen._context.VisualElemList;
                    int nrVisuElements = visElemList.Count;
                    for (int i = 0; i < nrVisuElements; i++)
                    {
                        // The comparison is an exact, case-sensitive match, and the loop returns
                        // on the first hit, so later elements with the same name are ignored.
                        if (visElemList[i].InstanceName.Equals("TextInputElement") == true)
                        {
                            // The zero-based list position is written into dwParam1; for example,
                            // a match at index 3 yields Param^.dwParam1 := 3.
                            IStatement nrParamAssignStatement = LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateDerefCompo(Param, "dwParam1"), LMBuilder.CreateLiteralExpression(null, (long)i));
                            // ResultOk is set only here, so the case exists only when a matching
                            // element was found.
                            IStatement resultAssignStatement = LMBuilder.CreateAssignmentStatement(null, ReturnValue, LMHelp.CreateObjectExpression(_elemInfoIdents.ResultOk));

                            return CreateCase(_elemInfoIdents.NestedEditElement, LMHelp.CreateSequenceStatement(nrParamAssignStatement, resultAssignStatement));
                        }
                    }
                }
                // Reached when the usage is not VAR_INPUT or no element matched; either way no
                // case is built.
                return null;
            }

            private ICase SetDialogFlags()
            {
                // Other usage types get null and no SetDialogFlags case.
                if (_codeGen._usage == VisualUsageType.VAR_INPUT)
                {
                    // Shared left side of every flag access below: VisuElems.Visu_InputFlags,
                    // whose ErrorMin and ErrorMax members are the masks.
                    IExpression inputFlagsExpr = LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr("VisuElems"), LMHelp.CreateVarExpr("Visu_InputFlags"));
                    /* "MIN" option> */
                    IExpression flags_errorMin_Or = LMBuilder.CreateOperatorExpression(null, Operator.BitOr, LMHelp.CreateVarExpr("flags"),
                        LMBuilder.CreateCompoAccessExpression(null, inputFlagsExpr, LMHelp.CreateVarExpr("ErrorMin")));
                    // The OR result is wrapped in a conversion between UDINT and DWORD before
                    // being assigned back to flags.
                    IStatement flagsAssignment_conv_errorMin_Or = LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr("flags"),
                        LMHelp.Builder.CreateConversionExpression(null, TypeClass.T_UDINT, TypeClass.T_DWORD, flags_errorMin_Or));
                    // Option 1 body: a single statement that sets the ErrorMin bits in flags.
                    ISequenceStatement2 sequence_flags_errorMin_Or = LMHelp.CreateSequenceStatement();
                    sequence_flags_errorMin_Or.AddStatement(flagsAssignment_conv_errorMin_Or);
                    /* </"MIN" option */

                    /* "MAX" option> */
                    IExpression flags_errorMAX_Or = LMBuilder.CreateOperatorExpression(null, Operator.BitOr, LMHelp.CreateVarExpr("flags"),
                        LMBuilder.CreateCompoAccessExpression(null, inputFlagsExpr, LMHelp.CreateVarExpr("ErrorMax")));
                    // Option 2 body: the same pattern, but setting the ErrorMax bits.
                    IStatement flagsAssignment_conv_errorMAX_Or = LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr("flags"),
                        LMHelp.Builder.CreateConversionExpression(null, TypeClass.T_UDINT, TypeClass.T_DWORD, flags_errorMAX_Or));
                    ISequenceStatement2 sequence_flags_errorMAX_Or = LMHelp.CreateSequenceStatement();
                    sequence_flags_errorMAX_Or.AddStatement(flagsAssignment_conv_errorMAX_Or);
                    /* </"MAX" option */

                    /* "ChangeRange>Min" option> */
                    IExpression flags_errorRangeMin_AndNot = LMBuilder.CreateOperatorExpression(null, Operator.BitAnd, LMHelp.CreateVarExpr("flags"),
                        LMBuilder.CreateOperatorExpression(null, Operator.Not, LMBuilder.CreateCompoAccessExpression(null, inputFlagsExpr, LMHelp.CreateVarExpr("ErrorMax"))));
                    // Builds flags := flags AND NOT ErrorMax, with the same conversion wrapping;
                    // it is used only in the -1 sequence.
                    IStatement flagsAssignment_conv_errorMAX_AndNOT = LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr("flags"),
                        LMHelp.Builder.CreateConversionExpression(null, TypeClass.T_UDINT, TypeClass.T_DWORD, flags_errorRangeMin_AndNot));
                    /* </"ChangeRange>Min" option */

                    /* "ChangeRange>Max" option> */
                    IExpression flags_errorRangeMax_AndNot = LMBuilder.CreateOperatorExpression(null, Operator.BitAnd, LMHelp.CreateVarExpr("flags"),
                        LMBuilder.CreateOperatorExpression(null, Operator.Not, LMBuilder.CreateCompoAccessExpression(null, inputFlagsExpr, LMHelp.CreateVarExpr("ErrorMin"))));
                    IStatement flagsAssignment_conv_errorMIN_AndNOT = LMBuilder.CreateAssignmentStatement(null, LMHelp.CreateVarExpr("flags"),
                        LMHelp.Builder.CreateConversionExpression(null, TypeClass.T_UDINT, TypeClass.T_DWORD, flags_errorRangeMax_AndNot));
                    ISequenceStatement2 sequence_flags_errorMAX_AndNot = LMHelp.CreateSequenceStatement();
                    // For -1, the ErrorMin bits are cleared from flags first and then the ErrorMax
                    // bits. All other bits of flags are kept.
                    sequence_flags_errorMAX_AndNot.AddStatement(flagsAssignment_conv_errorMIN_AndNOT);
                    sequence_flags_errorMAX_AndNot.AddStatement(flagsAssignment_conv_errorMAX_AndNOT);
                    /* </"ChangeRange>Max" option */

                    IExpression dwOptionEqualOne = LMBuilder.CreateOperatorExpression(null, Operator.Equal, LMHelp.CreateDerefCompo(Param, "dwParam1"),
                        LMHelp.Value_1_Literal);
                    // dwParam1 is compared with the literal 2 to select the ErrorMax option.
                    IExpression dwOptionEqualTwo = LMBuilder.CreateOperatorExpression(null, Operator.Equal, LMHelp.CreateDerefCompo(Param, "dwParam1"),
                        LMHelp.Builder.CreateLiteralExpression(null, 2L));
                    // The -1 literal is converted from SINT to DWORD so the comparison is made
                    // against dwParam1 as a DWORD.
                    IExpression dwOptionEqualMinusOne = LMBuilder.CreateOperatorExpression(null, Operator.Equal, LMHelp.CreateDerefCompo(Param, "dwParam1"),
                        LMHelp.Builder.CreateConversionExpression(null, TypeClass.T_SINT, TypeClass.T_DWORD, LMHelp.Builder.CreateLiteralExpression(null, -1L)));
                    // Builds nested IF/ELSE chains: 1 sets ErrorMin, else 2 sets ErrorMax, else -1
                    // clears both; any other value of dwParam1 leaves flags unchanged.
                    IStatement ifOptionOne = LMBuilder.CreateIfStatement(null, dwOptionEqualOne, sequence_flags_errorMin_Or,
                        LMHelp.CreateSequenceStatement(LMBuilder.CreateIfStatement(null, dwOptionEqualTwo, sequence_flags_errorMAX_Or,
                        LMHelp.CreateSequenceStatement(LMBuilder.CreateIfStatement(null, dwOptionEqualMinusOne, sequence_flags_errorMAX_AndNot)))));

                    // The case body holds just the outer IF.
                    ISequenceStatement2 executeCase = LMHelp.CreateSequenceStatement(ifOptionOne);
                    return CreateCase(_elemInfoIdents.SetDialogFlags, executeCase);
                }
                // Reached only when the usage is not VAR_INPUT.
                return null;
            }
        }
    }
}
