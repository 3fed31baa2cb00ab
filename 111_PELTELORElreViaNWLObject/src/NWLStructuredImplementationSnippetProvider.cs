/*
 * Translates one graphical network into a structured-text language model, with one handler per
 * element kind: networks, operands, boxes, assign boxes, demuxes, terminators and parallel
 * elements. Each handler builds statements through the builder and emits them with AddStatement,
 * which writes to _switchStatements while a parallel element is open and to _result otherwise.
 * Each handler also leaves the value it produced in _exprLast, which CurrentExpression exposes so
 * it can be wired into the parent element. Two pieces of state live across handler calls. _seqEn
 * is opened by a box with EN but no ENO that feeds an assign box, and that assign handler closes
 * it. _pendingStatement gathers output-copy assignments, which are flushed after the next emitted
 * statement or merged into a call. Warnings collected in _seqPostProcessNetwork are appended by
 * PostProcess(INetwork), and many branches depend on the compiler version in use.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLObject
{
    /// <summary>
    /// Provides a ST snippet for a IEC network via callbacks.
    /// </summary>
    internal class NWLStructuredImplementationSnippetProvider : AbstractNWLStructuredSnippetProvider
    {
        #region fields

        /// <summary>An expression containing the last parsed box, parallel split, assign boxtree, etc.</summary>
        IExpression _exprLast = null;

        /// <summary>Sequence statement guarded by the EN-only condition.</summary>
        ISequenceStatement _seqEn;

        /// <summary>Whether to stop on the instance of a property access box.</summary>
        Boolean _bStopOnInstance;

        /// <summary>Indication for ignoring EN ENO feature.</summary>
        Boolean _bIgnoreEnEno;


        /// <summary>The temporary sequence statement to pile up some actually or temporarily unused input pins</summary>
        protected ISequenceStatement _pendingStatement;


        #endregion



        #region initialization

        /// <summary>
        /// Creates a st-snippet-provider for the given network or connection set.
        /// </summary>
        internal NWLStructuredImplementationSnippetProvider(ILanguageModelBuilder3 builder3, IObject ownerObject, SnippetParams snippetParams)
            : base(builder3, ownerObject, snippetParams)
        {
        }

        #endregion



        #region internal methods to emit language model

        /// <summary>
        /// Sets current output position to respective element.
        /// </summary>
        protected IExprementPosition SetPosition(INWLItem item, long lElementPosition)
        {
            // ParentId + OperatorField
            if (item != null)
                return ((INWLLanguageModelBuilder)_builder).CreateExprementPosition(NWLElementPosition.Combine(item.Id, lElementPosition));
            else
                return ((INWLLanguageModelBuilder)_builder).CreateExprementPosition(-1L);
        }

        #endregion


        #region INWLExtendedImplementationSnippetProvider Members

        /// <summary>
        /// Handles <see cref="INetwork"/>.
        /// </summary>
        protected override void Process(INetwork inw)
        {
            // extra init to correct position of an error statement if IL is not supported
            SetPosition(inw, NWLElementPosition.NoElement);


            // label handling as new feature from V3.5.4.0, with parsing the ST-snippet
            if (inw.Label != null && inw.Label != "")
            {
                // Newer compilers parse the label text as an ST snippet. Older ones build a label
                // statement directly from the bare name.
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_4_0)
                {
                    string strSnippet = inw.Label.Trim();
                    // insert missing ':' to create a well-formed label statement
                    IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(strSnippet, false, false, false, false);
                    IToken token;
                    // A label that scans as exactly one identifier followed by end of input gets a
                    // colon appended, so 'Loop' becomes 'Loop:'. 'Loop:' is left as it is, because
                    // its second token is not the end of the stream.
                    if ((scanner.GetNext(out token) == TokenType.Identifier) && scanner.GetNext(out token) == TokenType.EndOfStream)
                        strSnippet += ":";

                    // The label content position is the network id combined with the label-content
                    // domain. It is written in braces in front of the snippet text, so it is part
                    // of what ParseSTSnippet reads.
                    long lElementRef = NWLElementPosition.Combine(inw.Id, NWLConstants.eDomainLabel_Content);
                    strSnippet = "{p " + lElementRef + "}" + strSnippet;
                    ISequenceStatement lblStmt2 = ((INWLLanguageModelBuilder)_builder).ParseSTSnippet(strSnippet);
                    AddStatement(lblStmt2);
                }
                else
                {
                    // Strips one trailing colon so CreateLabelStatement receives the bare name:
                    // 'Loop:' becomes 'Loop', and 'Loop' stays unchanged.
                    string strNoSuffix = inw.Label.EndsWith(":") ? inw.Label.Substring(0, inw.Label.Length-1) : inw.Label;
                    SetPosition(inw, NWLConstants.eDomainLabel_Content);
                    ILabelStatement labelStmt = ((INWLLanguageModelBuilder)_builder).CreateLabelStatement(strNoSuffix);
                    AddStatement(labelStmt);
                }
            }

            // An IL network is rendered as ST text and parsed back, so its statements join the
            // result like any other sequence. Networks without active IL add nothing here beyond
            // the label.
            INetworkWithIL ilnw = inw as INetworkWithIL;
            if (ilnw != null)
            {
                // extra handling for IL
                if (ilnw.ILActive)
                {
                    LStringBuilder sb = new LStringBuilder();
                    (ilnw as Network).GetImplementationSnippetFromIL(sb, true, true);
                    string ilSnippet = sb.ToString();

                    ISequenceStatement seqIL = ((INWLLanguageModelBuilder)_builder).ParseSTSnippet(ilSnippet);
                    AddStatement(seqIL);
                }
            }
        }


        /// <summary>
        /// Handles <see cref="INetwork"/> with after evaluation of all other elements in this network.
        /// </summary>
        protected override void PostProcess(INetwork inw)
        {
            // Warnings gathered while the network's elements were handled are appended after them
            // as one sequence. This happens only when at least one warning exists, so a network
            // without warnings adds no empty sequence.
            if (_seqPostProcessNetwork.Statements.Length > 0)
                _result.AddStatement(_seqPostProcessNetwork);
        }

        /// <summary>
        /// Handles <see cref="IOperand"/> with no branch.
        /// </summary>
        protected override void Process(IOperand iop, bool bIsTopLevel)
        {
            // The trimmed operand text becomes the expression handed upward through _exprLast. An
            // empty operand resets _exprLast to null, so a value left by an earlier element is not
            // passed on.
            string strExpr = iop.OperandExpr.Trim();
            SetPosition(iop, NWLElementPosition.NoElement);
            if (!string.IsNullOrEmpty(strExpr))
            {
                IExpression expr = ((INWLLanguageModelBuilder)_builder).CreateExpression(strExpr, strExpr);
                // $$ hack for negation support
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
                    if ((iop.Flags as IFlags2).Negation2)
                        expr = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(expr);
                // Under newer compilers a negation modifier on the operand wraps the expression
                // before it is stored as the passed value.
                _exprLast = expr;

                // Only a top-level operand stands as a statement of its own. A nested operand
                // exists only as the value its parent reads from _exprLast.
                if (bIsTopLevel)
                {
                    AddStatement(((INWLLanguageModelBuilder)_builder).CreateExpressionStatement(expr));
                }
            }
            else
            {
                _exprLast = null;
            }
        }

        /// <summary>
        /// Handles input or output <see cref="IBoxTreeOperand"/>.
        /// </summary>
        protected override void PostProcess(IBoxTreeOperand ibto)
        {
            // Inside an active parallel branch that is not purely wired, the operand's value is
            // ANDed with the parallel root variable. For operand x the parent then receives
            // (rootVar AND x). The root variable is the one that receives the parallel element's
            // input in the IfThenMany handling.
            if (_ibtpActive != null && _bMayBeConnectedToParallelBranch && !_bPureWiredBranch && _exprLast != null)
            {
                string strVariableBranch = ImplVarList.GetImplicitParallelBranchVariableName(_stActionName, _ibtpActive.Id, true);
                IExpression exprVariable = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strVariableBranch);
                List<IExpression> expressions = new List<IExpression>();
                expressions.Add(exprVariable);
                expressions.Add(_exprLast);
                _exprLast = ((INWLLanguageModelBuilder)_builder).CreateOperatorExpression(Operator.And, expressions);
            }
        }

        /// <summary>
        /// Handles legacy <see cref="IOperand"/>.
        /// </summary>
        protected override void ProcessLegacyBranch(IOperand iop, bool bSplitPoint)
        {
            // At a split point nothing is read and _exprLast is left unchanged. Elsewhere the
            // branch value is read back from the implicit legacy-branch variable named after the
            // trimmed operand text. That is the same name that box and assign outputs marked as
            // legacy branches write to.
            if (!bSplitPoint)
            {
                string variableName = ImplVarList.GetImplicitLegacyBranchVariableName(_stActionName, iop.OperandExpr.Trim());
                _exprLast = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(variableName);
            }
        }

        /// <summary>Handles <see cref="IBoxTreeBox"/>.</summary>
        /// <param name="ibtb">The <see cref="IBoxTreeBox"/> which parameter's expression reside to.</param>
        /// <param name="expressions">An list of expressions, either of actually wired input parameter, or <c>null</c>, where the corresponding argument value is unwired.</param>
        /// <param name="ibtaTopLevel">When the target of an assign box, or <c>null</c>, when not.</param>
        /// <param name="bIsTopLevel">Whether this is tob-level.</param>
        protected override void Process(IBoxTreeBox ibtb, IList<IExpression> expressions, IBoxTreeAssign ibtaTopLevel, bool bIsTopLevel)
        {
            // Inputs and outputs are indexed by pin. When EN is present it takes input 0, and when
            // ENO is present it takes output 0; the loops below start at 1 in those cases.
            IBoxTree[] inputs = ibtb.InputItemList;
            IOperand[] outputs = ibtb.Outputs.List;

            // bCallNotRef lets a box without OperatorInfo still take the operator path. In that
            // case its upper-cased type name serves as the operator name.
            bool bOperatorLikeCall = Common.OperatorLikeCall(ibtb);
            bool bCallNotRef = ibtb.CallType == Operator.None;
            bool bEN = Common.GetEnByPropertyOrParam(ibtb);
            bool bENO = Common.GetEnoByPropertyOrParam(ibtb);
            // EN and ENO together switch on the guarded form. EN is stored in an implicit
            // variable, the box's work runs under an IF on that variable, and the variable becomes
            // the box's ENO value for the parent.
            bool bMaySkipFirstPin = bEN && bENO;
            int stInputFirst = bEN ? 1 : 0;

            // Index of the output pin treated as the box's main result, or null when there is
            // none. It selects the compo access and the implicit result variable used further
            // down.
            int? stMainOutputIdx = Common.GetBoxMainOutputIndex(ibtb);

            // Upper-cased, trimmed type name. It is the fallback operator name, and for method
            // calls it is cut back to the part before the last dot.
            string strFormalBox = ibtb.BoxType.ToUpperInvariant().Trim();
            string[] input_names = ibtb.InputParams.Names;
            string[] output_names = ibtb.OutputParams.Names;
            IExpression exprFormalBox = null;
            string strActualBox = string.Empty;

            bool bENwithAssign = false;
            bool bENonly = false;
            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
            {
                // EN without ENO is allowed in two cases. bENwithAssign covers a box feeding an assign box:
                // its result goes to an implicit variable under an IF. bENonly covers a top-level
                // box. Comparison operators are excluded because their EN is ANDed into the
                // comparison instead.
                if (bEN && !bENO)
                {
                    if (ibtaTopLevel != null)
                        bENwithAssign = true;
                    else if (bIsTopLevel)
                        bENonly = true;
                    // comparison operator has priority
                    if (Common.IsComparisonOperator(ibtb))
                        bENwithAssign = bENonly = false;
                }
            }

            // exprAssn is set only in the EN-without-ENO forms, and exprEN only in the EN+ENO
            // form. Later steps choose the guard and the passed value by testing which of the two
            // is non-null.
            IExpression exprAssn = null;
            IExpression exprEN = null;

            // handle EN pin at first, and also the EN-nature operators
            if (bEN)
            {
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
                {
                    // The newer path reads pin modifiers from the box's own InputFlags array,
                    // indexed by pin, rather than from the wired item's flags.
                    IFlags2 flag = ((IBoxTreeBox6)ibtb).InputFlags[0];
                    // An unwired EN is replaced by a variable expression with an empty name, so
                    // the negation, trigger or assignment below always has an operand.
                    if (expressions[0] == null)
                    {
                        SetPosition(inputs[0], NWLElementPosition.NoElement);
                        expressions[0] = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(string.Empty);
                    }
                    if (flag.Negation2)
                        exprFormalBox = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(expressions[0]);
                    else
                    {
                        if (flag.Rtrig || flag.Ftrig)
                        {
                            // Trigger emits the edge-detector call and leaves the detector's Q
                            // access in _exprLast. That value is read back at once as the EN
                            // value.
                            Trigger((IBoxTreeBox6)ibtb, 0, expressions[0]);
                            exprFormalBox = _exprLast;
                        }
                        else
                            exprFormalBox = expressions[0];
                    }

                    // warning: EN-input is always wired here
                    if ((inputs[0] as IBoxTreeBox) != null && (inputs[0].Flags.Ftrig || inputs[0].Flags.Rtrig) && _bFlagWarnings)
                    {
                        // A box feeding EN that carries an edge modifier itself is reported. The
                        // warning statement goes into _seqPostProcessNetwork and therefore appears
                        // after the network's statements. A repair hint is reported only when the
                        // input's flags do not have Fixed set.
                        SetPosition(inputs[0], NWLElementPosition.Wiring);
                        // edge detection not supported on certain output pins
                        string strMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLWarnEdgeDetectionInvalid");
                        IStatement stmtW = ((INWLLanguageModelBuilder)_builder).CreateWarningStatement(strMsg);
                        _seqPostProcessNetwork.AddStatement(stmtW);

                        if (!((Flags)inputs[0].Flags).Fixed)
                        {
                            // The repair context names the box, the offending input item, pin
                            // index 0 and GuessAction.TransferRight as the suggested action.
                            RepairContext rc = new RepairContext(ibtb.Id, inputs[0].Id, 0, GuessAction.TransferRight, string.Empty);
                            ReportFormatCheckWarning(NWLElementPosition.Combine(inputs[0].Id, NWLConstants.eDomainWire), strMsg, rc);
                        }
                    }
                }
                else
                {
                    // Older compilers take the modifiers from the wired item's flags and honour
                    // only negation here, so an edge modifier on EN has no effect on this path.
                    IFlags2 flag = (IFlags2)inputs[0].Flags;
                    if (flag.Negation2)
                        exprFormalBox = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(expressions[0]);
                    else
                        exprFormalBox = expressions[0];
                }

                // handle the EN/ENO-feature first
                if (bMaySkipFirstPin)
                {
                    // Example: with EN wired to a and ENO present, 'enEnoVar := a;' is emitted
                    // now, and the box's assignment is later wrapped as 'IF enEnoVar THEN ...'.
                    string strVar = ImplVarList.GetImpliciteEnEnoVariableName(_stActionName, ibtb.Id);
                    SetPosition(ibtb, NWLElementPosition.NoElement);
                    exprEN = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strVar);
                    IStatement stmtAssnEn = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(exprEN, exprFormalBox, new Flags(), false);
                    AddStatement(stmtAssnEn);
                }
                else if (bENwithAssign || bENonly)
                {
                    // For EN without ENO (assign feed or top level), the EN value goes to an
                    // implicit EN variable that becomes the IF condition. It is not passed upward
                    // as an ENO value.
                    string strVar = ImplVarList.GetImpliciteEnVariableName(_stActionName, ibtb.Id);
                    SetPosition(ibtb, NWLElementPosition.NoElement);
                    exprAssn = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strVar);
                    IStatement stmtAssnEn = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(exprAssn, exprFormalBox, new Flags(), false);
                    AddStatement(stmtAssnEn);
                }
            }

            // handle the data input pins
            List<IExpression> inputExpressions = new List<IExpression>(inputs.Length - stInputFirst);
            // Data pins start after EN, so inputExpressions[0] is the first data pin. With EN and
            // pins a and b, expressions holds [en, a, b] while inputExpressions becomes [a, b].
            for (int i = stInputFirst; i < inputs.Length; ++i)
            {
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
                {
                    // Each data pin gets the same modifier handling as EN. Negation wraps the
                    // wired expression. An edge modifier routes it through a trigger instance
                    // whose Q becomes the pin value. Otherwise the expression is used as it is,
                    // and an unwired pin stays null at this point.
                    SetPosition(inputs[i], NWLElementPosition.NoElement);
                    IFlags2 flag = ((IBoxTreeBox6)ibtb).InputFlags[i];
                    if (flag.Negation2)
                        inputExpressions.Add(((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(expressions[i]));
                    else
                    {
                        if (flag.Rtrig || flag.Ftrig)
                        {
                            Trigger((IBoxTreeBox6)ibtb, i, expressions[i]);
                            inputExpressions.Add(_exprLast);
                        }
                        else
                            inputExpressions.Add(expressions[i]);
                    }

                    // Same edge-modifier warning as for EN, with the actual pin index i in the
                    // repair context.
                    if ((inputs[i] as IBoxTreeBox) != null && (inputs[i].Flags.Ftrig || inputs[i].Flags.Rtrig) && _bFlagWarnings)
                    {
                        SetPosition(inputs[i], NWLElementPosition.Wiring);
                        // edge detection not supported on certain output pins
                        string strMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLWarnEdgeDetectionInvalid");
                        IStatement stmtW = ((INWLLanguageModelBuilder)_builder).CreateWarningStatement(strMsg);
                        _seqPostProcessNetwork.AddStatement(stmtW);

                        if (!((Flags)inputs[i].Flags).Fixed)
                        {
                            RepairContext rc = new RepairContext(ibtb.Id, inputs[i].Id, i, GuessAction.TransferRight, string.Empty);
                            ReportFormatCheckWarning(NWLElementPosition.Combine(inputs[i].Id, NWLConstants.eDomainWire), strMsg, rc);
                        }
                    }
                }
                else
                {
                    // The older path again honours only negation, taken from the wired item's
                    // flags.
                    IFlags2 flag = (IFlags2)inputs[i].Flags;
                    if (flag.Negation2)
                        inputExpressions.Add(((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(expressions[i]));
                    else
                        inputExpressions.Add(expressions[i]);
                }
            }


            bool bOperatorHandled = false;
            // The operator path builds an expression, or a MOVE/call assignment, directly instead
            // of a call statement. Once it runs, bOperatorHandled skips the
            // function-block/function path below.
            if (bOperatorLikeCall)
            {
                // OperatorInfo settings of the specified box are valid
                if (((BoxTreeBox)ibtb).OperatorInfo != null || bCallNotRef)
                {
                    string opname = strFormalBox;
                    // When OperatorInfo is present, its name wins over the box type name for the
                    // operator lookup.
                    if (((BoxTreeBox)ibtb).OperatorInfo != null)
                        opname = ((BoxTreeBox)ibtb).OperatorInfo.Name;
                    Operator op = Common.GetOperator(opname);

                    bool bComparisonOperator = Common.IsComparisonOperator(ibtb);

                    bool bBrokenBox = false;
                    string strBrokenMsg = string.Empty;
                    // ENO without EN marks the box broken. The pin-count check below may replace
                    // this message, so one error statement covers both causes.
                    if (!bEN)
                    {
                        if (bENO)
                        {
                            // force *all pins must be wired* for complicated case, does not make sense in any case for simple operators.
                            strBrokenMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "HintENMissing");
                            bBrokenBox = true;
                        }
                    }
                    if (((BoxTreeBox)ibtb).OperatorInfo != null)
                    {
                        // The data-pin count must lie within OperatorInfo's range. Example: with
                        // Min 2 and Max 2, a box with EN and three more inputs has 3 data pins.
                        // That is above 2, so the box is broken.
                        if (inputs.Length - stInputFirst > ((BoxTreeBox)ibtb).OperatorInfo.MaxInputPinCount || inputs.Length - stInputFirst < ((BoxTreeBox)ibtb).OperatorInfo.MinInputPinCount)
                        {
                            strBrokenMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "HintImproperInputsCount");
                            bBrokenBox = true;
                        }
                    }

                    // The error is placed at the box's wiring position, but translation goes on,
                    // so the rest of the box and network still produce statements.
                    if (bBrokenBox)
                    {
                        SetPosition(ibtb, NWLElementPosition.Wiring);
                        IStatement errStmt = ((INWLLanguageModelBuilder)_builder).CreateErrorStatement(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLWarnBrokenElementDetected"), strBrokenMsg);
                        AddStatement(errStmt);
                    }

                    // Under newer compilers, short-circuiting operators yield an error statement.
                    // Translation continues after it.
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_4_0)
                        if (Common.IsShortCircuitingOperator(ibtb))
                        {
                            SetPosition(ibtb, NWLElementPosition.Wiring);
                            IStatement errStmt = ((INWLLanguageModelBuilder)_builder).CreateErrorStatement(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLShortCircuitingOperatorNotSupported"));
                            AddStatement(errStmt);
                        }

                    // mend unwired pins for ST local variable or function parameter
                    for (int i = 0; i < inputExpressions.Count; ++i)
                        if (inputExpressions[i] == null)
                        {
                            // Unwired data pins are replaced by a variable expression with a fixed
                            // placeholder name, so no operand handed to CreateOperatorExpression
                            // is null.
                            string strDummy = "???";
                            inputExpressions[i] = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strDummy);
                        }


                    // assnSt and exprCallLike are filled case by case below. MOVE and Call leave
                    // exprCallLike null: MOVE later assigns input 0 directly, and Call emits a
                    // fixed call statement.
                    IStatement assnSt = null;
                    IExpression exprCallLike = null;
                    SetPosition(ibtb, NWLElementPosition.NoElement);
                    // For a conversion, the scanner reads the first token of the operator name,
                    // and GetConversion fills in the source and target type operators from it.
                    // Only input 0 is converted.
                    if (op == Operator.Conv)
                    {
                        // "BCD_"/"_TO_BCD" and explicit type conversion, named from 3.5.0.10
                        IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(opname, false, false, false, false);
                        Operator opOrigType = Operator.None;
                        Operator opTargetType = Operator.None;
                        IToken token;
                        scanner.GetNext(out token);
                        scanner.GetConversion(token, ref opOrigType, ref opTargetType);
                        // Newer compilers name the two types with the scanner's operator text.
                        // Older ones use the enum member names.
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_10)
                        {
                            string strOrigType = scanner.GetOperatorText(opOrigType);
                            string strTargetType = scanner.GetOperatorText(opTargetType);
                            exprCallLike = ((INWLLanguageModelBuilder)_builder).CreateConversionExpression(strOrigType, strTargetType, inputExpressions[0]);
                        }
                        else
                            exprCallLike = ((INWLLanguageModelBuilder)_builder).CreateConversionExpression(opOrigType.ToString(), opTargetType.ToString(), inputExpressions[0]);
                    }
                    else if (op == Operator.MOVE || op == Operator.Call)
                    {
                        // call-like expline needs 1 input pin only, with the wired parameter expression
                        exprCallLike = null;
                    }
                    else
                        exprCallLike = ((INWLLanguageModelBuilder)_builder).CreateOperatorExpression(op, inputExpressions);


                    // EN without ENO on a comparison becomes "EN AND comparison". On other
                    // operators it is an error, unless the bENwithAssign/bENonly guard already handles the EN.
                    if (exprFormalBox != null && !bENO)
                    {
                        // handle wrong EN wiring
                        if (bComparisonOperator)
                        {
                            // alternative of EN pin for comparison operator
                            List<IExpression> expAnd = new List<IExpression>(2);
                            // Example: EN wired to a on a GT box with inputs b and c gives (a AND
                            // (b > c)). The EN value is thus folded into the result instead of
                            // guarding a statement.
                            expAnd.Add(exprFormalBox);
                            expAnd.Add(exprCallLike);
                            exprCallLike = ((INWLLanguageModelBuilder)_builder).CreateOperatorExpression(Operator.And, expAnd);
                        }
                        else if (!bENwithAssign && !bENonly)
                        {
                            // On a non-comparison operator, an EN without ENO that the
                            // assign/top-level guard does not cover cannot be expressed, so an
                            // error statement is emitted.
                            SetPosition(ibtb, NWLElementPosition.Wiring);
                            IStatement errStmt = ((INWLLanguageModelBuilder)_builder).CreateErrorStatement(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLErrEnOnlyForComparison"));
                            AddStatement(errStmt);
                        }
                    }


                    IExpression exprExtraOutput = null;
                    IOperand ipOutput0 = null;
                    // The result target is the first output after ENO: index 1 with ENO, 0
                    // without. A box with only ENO, or with no outputs, has no target and takes
                    // the implicit-variable branch.
                    if (ibtb.Outputs.List.Length > (bENO ? 1 : 0))
                        ipOutput0 = ibtb.Outputs.List[bENO ? 1 : 0];
                    if (ipOutput0 != null)
                    {
                        // has assignment target
                        string strVariable;
                        // Output text that is not a valid identifier is replaced by an implicit
                        // variable keyed on the output operand's id, so the assignment still has a
                        // target.
                        if (IsWrongIdentifier(ipOutput0.OperandExpr))
                        {
                            strVariable = ImplVarList.GetImplicitVariableName(_stActionName, ipOutput0.Id, 0);
                        }
                        else
                        {
                            strVariable = ipOutput0.OperandExpr;
                        }
                        SetPosition(ipOutput0, NWLElementPosition.NoElement);
                        IExpression expr = ((INWLLanguageModelBuilder)_builder).CreateExpression(strVariable);
                        IFlags2 flag = (IFlags2)ipOutput0.Flags;

                        // Output negation wraps the computed value. For MOVE it wraps input 0
                        // instead, because MOVE assigns that input directly. The MOVE assignment
                        // gets fresh flags, while other operators hand the output's own flags to
                        // the assignment.
                        if (flag.Negation2)
                            exprCallLike = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(exprCallLike);

                        if (op == Operator.MOVE)
                        {
                            if (flag.Negation2)
                                inputExpressions[0] = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(inputExpressions[0]);
                            assnSt = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(expr, inputExpressions[0], new Flags(), false);
                        }
                        else
                        {
                            assnSt = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(expr, exprCallLike, flag, false);
                        }
                    }
                    else
                    {
                        // Without an output target, the box either becomes a fixed call statement
                        // (Call) or stores its value in an implicit variable keyed on the box id
                        // with index 0.
                        SetPosition(ibtb, NWLElementPosition.NoElement);
                        if (op == Operator.Call)
                        {
                            ICallExpression exprNextCall = ((INWLLanguageModelBuilder)_builder).CreateCallExpression(null, false, "SUPER^", null, null);
                            assnSt = ((INWLLanguageModelBuilder)_builder).CreateCallStatement(exprNextCall);
                        }
                        else
                        {
                            // Without an output target, the result goes to an implicit variable
                            // keyed on the box id. When bENwithAssign is set, that variable is the value
                            // passed upward.
                            string strVariable = ImplVarList.GetImplicitVariableName(_stActionName, ibtb.Id, 0);
                            IExpression expr = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strVariable);
                            // MOVE has no operator expression, so its implicit variable receives
                            // input 0.
                            if (op == Operator.MOVE)
                                exprCallLike = inputExpressions[0];

                            // flip the negation for computed output
                            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
                                if (((IFlags2)ibtb.Flags).Negation2)
                                    exprCallLike = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(exprCallLike);

                            // sure: no FLAG_EDGE on an internal variable
                            assnSt = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(expr, exprCallLike, new Flags(), false);
                            // Only the assign-feed case remembers the implicit variable. That
                            // variable is what the following assign box receives as its source
                            // through _exprLast.
                            if (bENwithAssign)
                                exprExtraOutput = expr;
                        }
                    }

                    // assign the assignment statement
                    if (assnSt != null)
                    {
                        // EN+ENO wraps the assignment in an IF on the EN variable. With
                        // _bIgnoreEnEno set, that case instead falls through to the top-level rule
                        // and is emitted without a guard. EN without ENO wraps it in an IF on the
                        // EN variable. Otherwise only a top-level box emits its assignment, and a
                        // nested one contributes only its value.
                        if (bMaySkipFirstPin && !_bIgnoreEnEno)
                        {
                            //guard like "if EN...;"
                            if (exprEN != null)
                            {
                                IStatement stmtGRD = ((INWLLanguageModelBuilder)_builder).CreateIfStatement(exprEN, assnSt);
                                AddStatement(stmtGRD);
                            }
                        }
                        else if (bENwithAssign || bENonly)
                        {
                            //guard like "IF EN ...;"
                            if (exprAssn != null)
                            {
                                // _seqEn stays set when bENwithAssign is true, so the assign box processed
                                // next appends its assignments inside this same IF (see the assign
                                // handler, which resets it afterwards).
                                _seqEn = ((INWLLanguageModelBuilder)_builder).CreateSequenceStatement();
                                // Example: EN a on an operator feeding an assign to x produces
                                // 'enVar := a; IF enVar THEN implVar := op(...); x := implVar;
                                // END_IF'. The line 'x := implVar' is appended by the assign
                                // handler into this same sequence.
                                _seqEn.AddStatement(assnSt);
                                IStatement stmtGRD = ((INWLLanguageModelBuilder)_builder).CreateIfStatement(exprAssn, _seqEn);
                                AddStatement(stmtGRD);
                            }
                            // Only the bENwithAssign case keeps _seqEn open for the following assign box; the
                            // EN-only case closes it here.
                            if (!bENwithAssign)
                                _seqEn = null;
                        }
                        else if (bIsTopLevel)
                            AddStatement(assnSt);
                    }


                    // make complement for output
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
                        if (((IFlags2)ibtb.Flags).Negation2)
                            if (exprEN != null)
                                exprEN = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(exprEN);


                    // A top-level box leaves _exprLast unchanged. Otherwise the value handed on is
                    // chosen in this order: the EN variable (EN+ENO), null (EN only), the implicit
                    // result variable (assign feed), or the operator expression itself.
                    if (bIsTopLevel)
                    {
                        // to be temporarily identified as top-level statement by now
                    }
                    else if (exprEN != null)
                    {
                        _exprLast = exprEN;
                    }
                    else if (bENonly)
                    {
                        // pass command in case EN-only
                        _exprLast = null;
                    }
                    else if (bENwithAssign)
                    {
                        // the output via extra variable in case single output standard function
                        _exprLast = exprExtraOutput;
                    }
                    else
                    {
                        // in case of statement, or any subexpression
                        _exprLast = exprCallLike;
                    }

                    bOperatorHandled = true;
                }
            }


            // Handle a FB instance, a FUNC, or a operator has no outputs
            if (!bOperatorHandled)
            {
                // The non-operator path covers function blocks, functions, methods, properties,
                // and operator-like boxes that the operator path did not take. They are emitted as
                // a call with formal parameter and output lists.
                string strInstanceActual;
                bool bBoxMistyped = false;

                // FB box OR compare/conversion operator
                bool bInstanceValid = !string.IsNullOrEmpty(ibtb.Instance.OperandExpr);
                // FuncOrMethod marks boxes handled as function-like below, whose call expression
                // can become the passed value. bEnsureStatement starts as the top-level flag and
                // is raised wherever the call must stand as its own statement.
                bool bPureFuction = FuncOrMethod(ibtb);
                bool bEnsureStatement = bIsTopLevel;

                // box type preparation, which is different between either an real instance or an simple type name
                if (ibtb.CallType == Operator.MethodCall || ibtb.CallType == Operator.Method)
                {
                    // nonstatic method, remove method name from type info
                    int lastPointPos = strFormalBox.LastIndexOf('.');
                    // Method box types carry the method name after the last dot, so 'MOTOR.START'
                    // becomes 'MOTOR'. A static Method box that has an instance but no such dot is
                    // flagged as mistyped, which suppresses the type assertion later.
                    if (lastPointPos > 0)
                    {
                        strFormalBox = strFormalBox.Substring(0, lastPointPos);
                    }
                    // static method
                    else if (ibtb.Instance != null && ibtb.CallType == Operator.Method)
                        bBoxMistyped = true;
                }
                // With an instance the callee is the instance text. Otherwise it is the box type
                // name.
                if (bInstanceValid)
                {
                    strInstanceActual = ibtb.Instance.OperandExpr;
                    // get rid of the dot separated method name from type info
                    strActualBox = ibtb.Instance.OperandExpr;
                    // For methods, the last identifier in the box type is taken as the method
                    // name. BoxType 'Motor.Start' scans to Motor, dot, Start, so instance 'm1'
                    // gives callee 'm1.Start'.
                    if (ibtb.CallType == Operator.Method || ibtb.CallType == Operator.MethodCall)
                    {
                        IScanner boxTypeScanner = SystemInstances.LanguageModelMgr.CreateScanner(ibtb.BoxType, false, false, false, false);

                        string strMethodName = null;
                        IToken token;
                        while (boxTypeScanner.GetNext(out token) != TokenType.EndOfStream)
                        {
                            if (token.Type == TokenType.Identifier)
                                strMethodName = boxTypeScanner.GetIdentifier(token);
                        }

                        // for real instance
                        if (strInstanceActual == string.Empty)
                            strInstanceActual = strMethodName;
                        // for type name
                        else if (strMethodName != null)
                            strInstanceActual += "." + strMethodName;
                    }
                    // switch to static call in the case of function methods
                    if (!bPureFuction || Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_5_3_0)
                        bEnsureStatement = true;
                }
                else
                {
                    // Without an instance, the box type is both the callee and the prefix for
                    // compo access.
                    strInstanceActual = ibtb.BoxType;
                    strActualBox = ibtb.BoxType;
                    // Property boxes without an instance always stand as statements.
                    if (ibtb.CallType == Operator.Property)
                        bEnsureStatement = true;

                    // hack for method call in property setter
                    if (ibtb.CallType == Operator.MethodCall && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_41)
                        bEnsureStatement = true;
                }


                // error, in case EN-only and no outputs, the statement is missing.
                if (exprFormalBox != null && !bENO && !bENwithAssign && !bENonly)
                {
                    // EN without ENO outside the guarded forms cannot be expressed on this path
                    // either, so an error statement is emitted at the wiring position.
                    SetPosition(ibtb, NWLElementPosition.Wiring);
                    IStatement errorStmt = ((INWLLanguageModelBuilder)_builder).CreateErrorStatement(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLErrEnOnlyForComparison"));
                    AddStatement(errorStmt);
                }


                // for FB in ST engine
                System.Nullable<int> stMainReturnIdx = MainReturnPinIndex(ibtb);
                // exprCallLike, the value passed upward, starts as the compo access of the main
                // output, e.g. 'm1.Q' for instance m1 and output name Q. When EN+ENO is active it
                // starts as the EN variable instead.
                IExpression exprCallLike = null;
                if (stMainOutputIdx.HasValue)
                {
                    // The main index must fall inside the declared output names. Otherwise
                    // exprCallLike stays null at this point.
                    if (output_names.Length > stMainOutputIdx)
                    {
                        if (bInstanceValid)
                            SetPosition(ibtb.Instance, NWLElementPosition.NoElement);
                        else
                            SetPosition(ibtb, NWLElementPosition.NoElement);

                        if (exprEN != null)
                        {
                            exprCallLike = exprEN;
                        }
                        else
                            exprCallLike = ((INWLLanguageModelBuilder)_builder).CreateCompoAccessExpression(strActualBox, output_names[(int)stMainOutputIdx]);
                    }
                }


                // ignore for property getter next pin access
                if (_bStopOnInstance && ibtb.Instance.OperandExpr != null && !bMaySkipFirstPin && ibtb.CallType == Operator.PropAccess && exprCallLike != null)
                {
                    // With _bStopOnInstance set, a property access box without EN+ENO yields only
                    // its compo access as the value. It emits no call and no type assertion.
                    _exprLast = exprCallLike;
                    return;
                }


                // prepare assignment list
                List<IAssignmentExpression> lstAssign = new List<IAssignmentExpression>();
                // lstParam collects the 'input := value' parameters, and lstAssign the 'output =>
                // variable' outputs of the call.
                List<IAssignmentExpression> lstParam = new List<IAssignmentExpression>();

                // formal EN value as input pin of FB call statement
                if (exprFormalBox != null)
                    inputExpressions.Insert(0, exprFormalBox);

                // input parameters
                for (int i = stInputFirst; i < inputs.Length; ++i)
                {
                    // When EN supplied a value, it was inserted at index 0 just above, so
                    // inputExpressions[i] lines up with pin i again. For example [a, b] becomes
                    // [en, a, b], and the loop starting at 1 reads a and b. Unwired pins and pins
                    // beyond the declared names are left out of the call.
                    if (inputExpressions[i] != null && i < input_names.Length)
                    {
                        IExpression exprInput = inputExpressions[i];
                        IExpression exprVar = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(input_names[i]);
                        IAssignmentExpression exprParamAssn = ((INWLLanguageModelBuilder)_builder).CreateAssignmentExpression(exprVar, exprInput, false);
                        lstParam.Add(exprParamAssn);
                    }
                }

                // output parameters
                for (int i = bENO ? 1 : 0; i < outputs.Length; ++i)
                {
                    // Each output starts unnamed with fresh flags. A 'node' output is not listed
                    // in the call; a separate assignment statement handles it afterwards.
                    string strVariable = string.Empty;
                    bool node = false;
                    IFlags2 flag = new Flags();
                    
                    // Under newer compilers, every output of an instance call is a node. At any
                    // version, outputs with a negation, set or reset modifier are nodes as well.
                    if (bInstanceValid && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_30)
                        node = true;
                    if (outputs[i] != null)
                    {
                        SetPosition(outputs[i], NWLElementPosition.NoElement);
                        strVariable = outputs[i].OperandExpr.Trim();
                        flag = (IFlags2)outputs[i].Flags;
                        // Outputs marked as legacy branches write to the implicit legacy-branch
                        // variable, which ProcessLegacyBranch later reads back.
                        if (IsLegacyBranch(outputs[i]) && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_0)
                            strVariable = ImplVarList.GetImplicitLegacyBranchVariableName(_stActionName, strVariable);
                        if (flag.Negation2 || flag.Set2 || flag.Reset)
                            node = true;
                    }
                    if (bPureFuction)
                    {
                        // Function-like boxes leave the return pin out of the output list. Their
                        // main output is redirected to an implicit variable, which becomes the
                        // passed value.
                        if (stMainReturnIdx.HasValue && stMainReturnIdx.Value == i)
                            continue;
                        if (stMainOutputIdx.HasValue && stMainOutputIdx.Value == i)
                        {
                            strVariable = ImplVarList.GetImplicitVariableName(_stActionName, ibtb.Id, stMainOutputIdx.Value);

                            exprCallLike = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strVariable);
                        }
                    }
                    // Outputs with no target text, and pins beyond the declared output names, are
                    // left out of the call.
                    if (!string.IsNullOrEmpty(strVariable) && i < output_names.Length)
                    {
                        IExpression exprFormal = ((INWLLanguageModelBuilder)_builder).CreateExpression(strVariable, strVariable);
                        if (node)
                        {
                            IExpression expNode;
                            // For a function, the call writes the node output into an implicit
                            // variable per pin index. A separate statement then copies it, negated
                            // if flagged and with the output's flags, to the real target. For an
                            // instance, the separate statement reads the compo access instead,
                            // e.g. 'x := m1.Q'.
                            if (bPureFuction)
                            {
                                string implvar = ImplVarList.GetImplicitVariableName(_stActionName, ibtb.Id, i);
                                expNode = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(implvar);
                                IExpression exprNodeVar = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(output_names[i]);
                                IAssignmentExpression exprNodeAssn = ((INWLLanguageModelBuilder)_builder).CreateAssignmentExpression(exprNodeVar, expNode, false);
                                lstAssign.Add(exprNodeAssn);

                                // remake expression for the node with nessesery negation
                                exprFormal = ((INWLLanguageModelBuilder)_builder).CreateExpression(strVariable);
                                // When CreateExpression returns null for the target text, the
                                // plain variable form of the same text is used.
                                if (exprFormal == null)
                                    exprFormal = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strVariable);

                            }
                            else
                            {
                                expNode = ((INWLLanguageModelBuilder)_builder).CreateCompoAccessExpression(strActualBox, output_names[i]);
                            }
                            if (flag.Negation2)
                                expNode = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(expNode);
                            IStatement errStmt = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(exprFormal, expNode, flag, false);
                            // Node statements pile up in _pendingStatement. They are flushed after
                            // the next AddStatement or merged into the call statement below, and
                            // either way they follow that statement.
                            if (_pendingStatement == null)
                                _pendingStatement = ((INWLLanguageModelBuilder)_builder).CreateSequenceStatement();
                            _pendingStatement.AddStatement(errStmt);
                        }
                        else
                        {
                            // Plain outputs go straight into the call's output list as 'name =>
                            // variable'.
                            IExpression exprVar = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(output_names[i]);
                            IAssignmentExpression exprOutAssn = ((INWLLanguageModelBuilder)_builder).CreateAssignmentExpression(exprVar, exprFormal, false);
                            lstAssign.Add(exprOutAssn);
                        }
                    }
                }


                if (bInstanceValid)
                    SetPosition(ibtb.Instance, NWLElementPosition.NoElement);
                else
                    SetPosition(ibtb, NWLElementPosition.NoElement);
                // The call expression uses strInstanceActual as the callee. The same expression
                // may serve as the passed value (function-like boxes) or be wrapped as a
                // statement.
                ICallExpression exprCall = ((INWLLanguageModelBuilder)_builder).CreateCallExpression(null, false, strInstanceActual, lstParam, lstAssign);
                IStatement stmtCall = ((INWLLanguageModelBuilder)_builder).CreateCallStatement(exprCall);


                // For function-like boxes, this decides what the parent receives and whether the
                // call must stand alone as a statement.
                if (bPureFuction)
                {
                    if (stMainReturnIdx.HasValue)
                    {
                        if (stMainOutputIdx.HasValue)
                        {
                            // When the return pin is the main output, the call expression itself
                            // is the passed value, e.g. 'F(a := x)' nested in the parent.
                            if (stMainReturnIdx.Value == stMainOutputIdx.Value)
                                exprCallLike = exprCall;
                            else
                            {
                                System.Diagnostics.Debug.Assert(stMainReturnIdx.Value < outputs.Length);

                                // in case of return var must be inserted
                                IOperand ipReturn = outputs[stMainReturnIdx.Value];
                                System.Diagnostics.Debug.Assert(ipReturn != null);
                                SetPosition(ipReturn, NWLElementPosition.NoElement);
                                // Otherwise the call result is assigned to the return pin's
                                // operand, negated if flagged, and the parent reads the implicit
                                // main-output variable. An operand that yields no expression falls
                                // back to that implicit variable, together with an error
                                // statement.
                                IExpression exprReturn = ((INWLLanguageModelBuilder)_builder).CreateExpression(ipReturn.OperandExpr);
                                IExpression exprValue = exprCall;
                                if (((IFlags2)ipReturn.Flags).Negation2)
                                    exprValue = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(exprValue);

                                if (exprReturn == null)
                                {
                                    string strVariable = ImplVarList.GetImplicitVariableName(_stActionName, ibtb.Id, stMainOutputIdx.Value);
                                    exprReturn = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strVariable);
                                    IStatement errStmt = ((INWLLanguageModelBuilder)_builder).CreateErrorStatement(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLErrNoAssignmentExpression"));
                                    AddStatement(errStmt);

                                }

                                stmtCall = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(exprReturn, exprValue, (IFlags2)ipReturn.Flags, false);

                                // expression for reuse for another single one output
                                // because "FB_instance.OUTPUT" is not allowed in right operand of assignment in FC or PROG
                                bEnsureStatement = true;
                                if (exprEN == null)
                                {
                                    string strVariable = ImplVarList.GetImplicitVariableName(_stActionName, ibtb.Id, stMainOutputIdx.Value);
                                    exprCallLike = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strVariable);
                                }
                            }
                        }
                    }
                    else if (InternalOutputMissing(ibtb) && !bIsTopLevel)
                    {
                        // A function with an internal output missing that is used nested is passed
                        // as a call expression and is not emitted as a statement.
                        bEnsureStatement = false;
                        // trick for SEL AND OR XOR MAX MIN of NWL-build-in FUNCTions, operator is converted to FUNC type during insertion
                        exprCallLike = exprCall;
                    }
                    else if (stMainOutputIdx.HasValue)
                    {
                        // function with no return, but single output
                        bEnsureStatement = true;
                        string strVariable;
                        // With EN+ENO under newer compilers, the passed value is the EN/ENO
                        // variable. Otherwise it is the implicit variable of the main output.
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_0 && bMaySkipFirstPin)
                            strVariable = ImplVarList.GetImpliciteEnEnoVariableName(_stActionName, ibtb.Id);
                        else
                            strVariable = ImplVarList.GetImplicitVariableName(_stActionName, ibtb.Id, stMainOutputIdx.Value);
                        exprCallLike = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strVariable);
                    }
                    else if (stMainOutputIdx == null && stMainReturnIdx == null  && ibtb.Outputs.List.Length == 0 && bMaySkipFirstPin && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_0)
                    {
                        //special case: pure Boolean. Only one expression should be returned
                        exprCallLike = exprEN;
                        bEnsureStatement = true;
                        
                    }
                    else if (ibtb.Outputs.List.Length == 0 && !bIsTopLevel)
                    {
                        // function with no output, used as folded macro
                        exprCallLike = exprCall;
                    }
                    // In the EN-without-ENO forms, the function's value is stored in the implicit
                    // main-output variable, so the statement can sit under the IF guard and the
                    // variable is passed up. Example: 'implVar := F(...)' inside 'IF enVar THEN'.
                    if (exprAssn != null && stMainOutputIdx.HasValue)
                    {
                        bEnsureStatement = true;
                        string strVariable = ImplVarList.GetImplicitVariableName(_stActionName, ibtb.Id, stMainOutputIdx.Value);
                        IExpression expr = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strVariable);
                        stmtCall = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(expr, exprCallLike, new Flags(), false);
                        exprCallLike = expr;

                        bEnsureStatement = true;
                    }
                }

                // Pending node assignments are joined to the call for instance calls under newer
                // compilers, or for EN-guarded calls. The single IF guard below then covers both
                // the call and its output copies.
                if (bInstanceValid && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_30 || exprEN != null && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
                {
                    if (_pendingStatement != null)
                    {
                        // insert one ore more output var switching
                        ISequenceStatement stmtSq = stmtCall as ISequenceStatement;
                        if (stmtSq != null)
                            (stmtCall as ISequenceStatement).AddStatement(_pendingStatement);
                        else
                        {
                            stmtSq = ((INWLLanguageModelBuilder)_builder).CreateSequenceStatement();
                            stmtSq.AddStatement(stmtCall);
                            stmtSq.AddStatement(_pendingStatement);
                            stmtCall = stmtSq;
                        }
                        _pendingStatement = null;
                    }
                }

                // EN+ENO guards the call with the EN variable. The EN-only forms open _seqEn,
                // which stays open only in the assign-feed case, as on the operator path.
                if (exprEN != null)
                    stmtCall = ((INWLLanguageModelBuilder)_builder).CreateIfStatement(exprEN, stmtCall);
                else if (exprAssn != null)
                {
                    _seqEn = ((INWLLanguageModelBuilder)_builder).CreateSequenceStatement();
                    _seqEn.AddStatement(stmtCall);
                    stmtCall = ((INWLLanguageModelBuilder)_builder).CreateIfStatement(exprAssn, _seqEn);
                    if (!bENwithAssign)
                        _seqEn = null;
                }
                // Only calls flagged as needing a statement are emitted. The others exist only as
                // the passed value.
                if (bEnsureStatement)
                    AddStatement(stmtCall);

                // Property accesses assert their type without runtime typing. Every other call
                // type asserts with it.
                bool bRuntimeTyping = true;
                if (ibtb.CallType == Operator.PropAccess)
                    bRuntimeTyping = false;
                else if (ibtb.CallType == Operator.MethodCall || ibtb.CallType == Operator.Method)
                    bRuntimeTyping = true;
                // An instance call is followed by a type assertion of the instance against the box
                // type, unless the method box was flagged as mistyped.
                if (!bBoxMistyped)
                {
                    if (bInstanceValid)
                    {
                        IStatement stmtTypeAssert = ((INWLLanguageModelBuilder)_builder).CreateTypeAssertionStatement(ibtb.Instance.OperandExpr, ibtb.BoxType, bRuntimeTyping);
                        AddStatement(stmtTypeAssert);
                    }
                }

                // A negated box negates its passed value. At top level the EN variable is negated
                // too, before the ENO store below.
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
                {
                    if (((IFlags2)ibtb.Flags).Negation2)
                    {
                        exprCallLike = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(exprCallLike);
                        if (bIsTopLevel && exprEN != null)
                            exprEN = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(exprEN);
                    }
                }

                // The resulting value is handed to the parent. It may be null when no main output,
                // return or special case supplied one.
                _exprLast = exprCallLike;
            }


            // pass the last output-expression one level above
            // postprocessing is needed for the case only an address of complex function data output is requested,
            // anotherwise, it is uncompilable.
            // complex function used not ass folded macro, but only pass its last output, but the single required one,
            // and an assignment statement of whole input and output set need to be emitted.
            if (bIsTopLevel && exprEN != null)
            {
                // in case of FB in ST-engine
                string strVar = ImplVarList.GetImplicitVariableName(_stActionName, ibtb.Id, 0);
                // A top-level box with EN+ENO stores the EN variable into the box's implicit
                // variable with index 0, so the ENO result ends up in a named variable.
                SetPosition(ibtb, NWLElementPosition.NoElement);
                IExpression expr = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strVar);
                IStatement stmtAssn = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(expr, exprEN, new Flags(), false);
                AddStatement(stmtAssn);
            }
        }


        /// <summary>Handles <see cref="IBoxTreeAssign"/>.</summary>
        /// <param name="ibta">The <see cref="IBoxTreeAssign"/> which parameter's expression reside to.</param>
        /// <param name="expression">The expression is wired in the right operand of the box, or it is <c>null</c>, when not wired.</param>
        /// <param name="bIsTopLevel">Whether this is tob-level.</param>
        protected override void Process(IBoxTreeAssign ibta, IExpression expression, bool bIsTopLevel)
        {
            IOperand[] outputs = ibta.Outputs.List;
            // A temporary is needed for several outputs or for a nested assign, so the source is
            // computed once. Outputs x and y give 'tmp := src; x := tmp; y := tmp'.
            bool bTmpVarRequired = outputs.Length > 1 || !bIsTopLevel;

            // Without a source nothing is assigned. An error statement is emitted, and _exprLast
            // and _seqEn are left unchanged.
            if (expression == null)
            {
                SetPosition(ibta, NWLElementPosition.NoElement);
                IStatement errStmt = ((INWLLanguageModelBuilder)_builder).CreateErrorStatement(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLErrNoAssignmentSource"));
                AddStatement(errStmt);
                return;
            }

            // main assignment expression
            // handle the input edge detection or negation
            IExpression expr;
            string strTmpVarName = String.Empty;
            // Newer compilers read modifiers from the assign box's own flags. Older ones honour
            // only negation on its right-hand operand.
            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
            {
                // Negation on the assign box itself is applied and, unless its flags have Fixed
                // set, reported. At top level it is reported as probably unintended, with a
                // clear-modifier repair. Nested, it is reported as probably wrong and needing
                // manual correction. The warning also sets CriticalWarning.
                if (((IFlags2)ibta.Flags).Negation2)
                {
                    expr = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(expression);
                    if (_bFlagWarnings)
                        if (!((Flags)ibta.Flags).Fixed)
                        {
                            IStatement warnStmt;
                            string strMsg;
                            GuessAction eGuessAction;
                            string strMore = string.Empty;

                            // differentiate two problems: top-level unintentional OR internal mistaken
                            SetPosition(ibta, NWLElementPosition.NoElement);
                            if (bIsTopLevel)
                            {
                                strMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLWarnProbableUnintentionalNegation");
                                eGuessAction = GuessAction.ClearModifier;
                            }
                            else
                            {
                                strMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLWarnProbableWrongNegation");
                                strMore = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLManualCorrection");
                                eGuessAction = GuessAction.LeaveAsIs;
                            }

                            warnStmt = ((INWLLanguageModelBuilder)_builder).CreateWarningStatement(strMsg);
                            RepairContext rc = new RepairContext(ibta.Id, -1, -1, eGuessAction, strMore);
                            ReportFormatCheckWarning(NWLElementPosition.Combine(ibta.Id, NWLElementPosition.NoElement), strMsg, rc);
                            _seqPostProcessNetwork.AddStatement(warnStmt);

                            NWLImplementationObject.CriticalWarning = true;
                        }
                }
                else if (ibta.Flags.Ftrig || ibta.Flags.Rtrig)
                {
                    // Edge modifiers on the assign box are not applied to the value; they only
                    // trigger a warning. The warning statement is added regardless of Fixed, while
                    // the repair report and CriticalWarning depend on it.
                    expr = expression;
                    if (_bFlagWarnings)
                    {
                        SetPosition(ibta, NWLElementPosition.NoElement);
                        
                        // edge detection not supported on certain position, but assignment statement
                        IStatement warnStmt;
                        string strMsg;
                        GuessAction eGuessAction;
                        string strMore = string.Empty;

                        // differentiate two problems: top-level unintentional OR internal mistaken
                        if (bIsTopLevel)
                        {
                            strMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLWarnProbableUnintentionalEdgeDetection");
                            eGuessAction = GuessAction.ClearModifier;
                        }
                        else
                        {
                            strMsg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLWarnProbableWrongEdgeDetection");
                            strMore = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLManualCorrection");
                            eGuessAction = GuessAction.LeaveAsIs;
                        }

                        warnStmt = ((INWLLanguageModelBuilder)_builder).CreateWarningStatement(strMsg);
                        _seqPostProcessNetwork.AddStatement(warnStmt);
                            
                        if (!((Flags)ibta.Flags).Fixed)
                        {
                            RepairContext rc = new RepairContext(ibta.Id, -1, -1, eGuessAction, strMore);
                            ReportFormatCheckWarning(NWLElementPosition.Combine(ibta.Id, NWLElementPosition.NoElement), strMsg, rc);
                            NWLImplementationObject.CriticalWarning = true;
                        }
                    }
                }
                else
                {
                    expr = expression;
                }
            }
            else if (((IFlags2)ibta.RValue.Flags).Negation2)
                expr = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(expression);
            else
                expr = expression;

            if (bTmpVarRequired)
            {
                // for all assign boxtree which has no RS and multi-inputs: save result into a temporary variable
                strTmpVarName = ImplVarList.GetImplicitVariableName(_stActionName, ibta.Id, 0);
                SetPosition(ibta, NWLElementPosition.NoElement);
                IExpression exprImplVar = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strTmpVarName);
                // The temporary takes the assign box's flags. It joins the open EN guard when a
                // preceding box left _seqEn set.
                IStatement stmtAssnTmp = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(exprImplVar, expr, ((IFlags2)ibta.Flags), false);
                if (_seqEn != null)
                    _seqEn.AddStatement(stmtAssnTmp);
                else
                    AddStatement(stmtAssnTmp);

                // Result shall be passed outside
                expr = exprImplVar;
            }


            // handle multiple assignment results
            if (outputs != null)
            {
                for (int i = 0; i < outputs.Length; ++i)
                {
                    IExpression exprSub;

                    IOperand ipOutput = outputs[i];

                    // Per-output negation applies to the shared value, so one output can receive
                    // NOT tmp while the others get tmp.
                    bool bFlip = ((IFlags2)ipOutput.Flags).Negation2;

                    SetPosition(ipOutput, NWLElementPosition.NoElement);
                    if (bFlip)
                        exprSub = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(expr);
                    else
                        exprSub = expr;

                    string strVar = ipOutput.OperandExpr.Trim();

                    SetPosition(ipOutput, NWLElementPosition.NoElement);
                    IStatement stmtAssn;
                    // Return outputs become a return statement on the value. Jump outputs become a
                    // jump statement built from the value and the operand text.
                    if (ipOutput.Flags.Return)
                    {
                        stmtAssn = ((INWLLanguageModelBuilder)_builder).CreateReturnStatement(exprSub);
                    }
                    else if (ipOutput.Flags.Jump)
                    {
                        stmtAssn = ((INWLLanguageModelBuilder)_builder).CreateJumpStatement(exprSub, strVar);
                    }
                    else
                    {
                        // An invalid identifier is replaced by an implicit variable keyed on the
                        // output id and pin index, and an error statement is emitted ahead of the
                        // assignment. Legacy branch outputs write to their implicit branch
                        // variable.
                        bool errIdf = IsWrongIdentifier(strVar);
                        if (errIdf)
                        {
                            strVar = ImplVarList.GetImplicitVariableName(_stActionName, ipOutput.Id, i);
                        }
                        else if (IsLegacyBranch(ipOutput))
                        {
                            strVar = ImplVarList.GetImplicitLegacyBranchVariableName(_stActionName, strVar);
                        }
                        IExpression exprImplOrigin = ((INWLLanguageModelBuilder)_builder).CreateExpression(strVar);
                        stmtAssn = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(exprImplOrigin, exprSub, ((IFlags2)ipOutput.Flags), false);
                        if (errIdf)
                        {
                            SetPosition(ipOutput, NWLElementPosition.NoElement);
                            // non-identifier in intable place
                            IStatement errStmt2 = ((INWLLanguageModelBuilder)_builder).CreateErrorStatement(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLErrNoAssignmentExpression"));
                            AddStatement(errStmt2);
                        }
                    }

                    // Outputs go into the open EN guard when there is one, otherwise straight to
                    // the current output stream.
                    if (_seqEn != null)
                        _seqEn.AddStatement(stmtAssn);
                    else
                        AddStatement(stmtAssn);
                }
            }

            // The guard opened by a preceding EN-only box ends with this assign box, so later
            // statements fall outside it.
            _seqEn = null;

            // A nested assign box passes its temporary variable upward. A top-level one leaves
            // _exprLast unchanged.
            if (!bIsTopLevel)
            {
                // pass the temporary variable
                _exprLast = expr;
            }
        }

        /// <summary>Handles <see cref="IBoxTreeDemux"/>.</summary>
        /// <param name="ibtdm">The <see cref="IBoxTreeDemux"/> which input expression reside to.</param>
        /// <param name="expression">The expression is wired in input, or it is <c>null</c>, when not wired.</param>
        protected override void Process(IBoxTreeDemux ibtdm, IExpression expression)
        {
            SetPosition(ibtdm, NWLElementPosition.NoElement);
            // Every demux with the same VarId uses one implicit branch variable. The element with
            // an input writes it and elements without an input read it, so the value is computed
            // once and shared.
            string strOriginalReferable = ImplVarList.GetImplicitBranchVariableName(_stActionName, ibtdm.VarId);
            // from now we are entering the privated variables as original provider.
            IExpression exprImplOrigin = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strOriginalReferable);

            // parameter
            // entry
            if (ibtdm.Input != null)
            {
                // A wired input with no expression emits nothing and leaves _exprLast unchanged.
                if (expression != null)
                {
                    // Newer compilers take negation from the demux's own flags, older ones from
                    // its input's flags. The assignment always carries the demux's flags.
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
                    {
                        if (((IFlags2)ibtdm.Flags).Negation2)
                            expression = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(expression);
                    }
                    else if (((IFlags2)ibtdm.Input.Flags).Negation2)
                        expression = ((INWLLanguageModelBuilder)_builder).CreateNegatedExpression(expression);
                    IStatement stmtAssn = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(exprImplOrigin, expression, ((IFlags2)ibtdm.Flags), false);
                    AddStatement(stmtAssn);
                }
            }
            else
            {
                // The reading side hands the shared branch variable to its parent.
                _exprLast = exprImplOrigin;
            }
        }

        /// <summary>Handles <see cref="IBoxTreeTerminator"/>.</summary>
        /// <param name="ibtt">The <see cref="IBoxTreeTerminator"/> whoses input expression is not connected.</param>
        /// <param name="expression">The expression is wired in input of the terminator, or it is <c>null</c>, when not wired.</param>
        /// <param name="bIsTopLevel">Whether this is tob-level.</param>
        protected override void Process(IBoxTreeTerminator ibtt, IExpression expression, bool bIsTopLevel)
        {
            SetPosition(ibtt, NWLElementPosition.NoElement);

            // return output generated by box assignment
            if (bIsTopLevel)
            {
                // A top-level terminator ends the chain with no value.
                _exprLast = null;
                return;
            }

            // Nested, it yields the active parallel root variable. Outside a parallel branch, or
            // in a purely wired one, it yields the literal TRUE.
            if (_ibtpActive != null && !_bPureWiredBranch)
            {
                // in case this is the final branch of parallel wiring, is the Boolean variable name
                string strOriginalReferableRoot = ImplVarList.GetImplicitParallelBranchVariableName(_stActionName, _ibtpActive.Id, true);
                _exprLast = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strOriginalReferableRoot);
            }
            else
            {
                _exprLast = ((INWLLanguageModelBuilder)_builder).CreateExpression("TRUE");
            }
        }

        /// <summary>Handles <see cref="IBoxTreeParallel"/>.</summary>
        /// <param name="ibtp">The <see cref="IBoxTreeParallel"/>.</param>
        /// <param name="seqInput">Sequence statement of the input branch.</param>
        /// <param name="exprInput">Sequence statement of the input branch.</param>
        /// <param name="seqTrees">Results of lower level sequence statement of each box tree branche which wired from this parallel box.</param>
        /// <param name="exprTrees">Results of lower level expressions of each box tree branche which wired from this parallel box.</param>
        /// <param name="boxed">List of 0-based indices of <paramref name="seqTrees"/>(<paramref name="exprTrees"/>), which are optionally wired to branch input.</param>
        /// <param name="wired">List of 0-based indices of <paramref name="seqTrees"/>(<paramref name="exprTrees"/>), which are mandatory++ wired to branch input.</param>
        /// <param name="bIsTopLevel">Whether this is tob-level.</param>
        /// <remarks>Input wiring generated by this callback.</remarks>
        protected override void Process(IBoxTreeParallel ibtp, ISequenceStatement seqInput, IExpression exprInput, IList<ISequenceStatement> seqTrees, IList<IExpression> exprTrees, IList<int> boxed, IList<int> wired, bool bIsTopLevel)
        {
            SetPosition(ibtp, NWLElementPosition.NoElement);
            // seqTop collects the parallel element's statements. It becomes _switchStatements, so
            // later AddStatement calls land inside it.
            ISequenceStatement seqTop = ((INWLLanguageModelBuilder)_builder).CreateSequenceStatement();

            // parallel wiring to the default value, if the input is left open.
            if (exprInput == null)
            {
                // An open input acts as TRUE.
                exprInput = ((INWLLanguageModelBuilder)_builder).CreateExpression("TRUE");
            }

            // bundle all input sequences
            seqTop.AddStatement(seqInput);

            // there are outputs connected to this pipe but no outputs from
            // the parallel element are connected to anything.
            if (boxed.Count == 0)
            {
                // if there are no boxes we can eliminate the pipe element and use the expr
                // from the input directly.  If not, we must pile up the expressions. "OR" them together.
                List<IExpression> lstSubExpressions = new List<IExpression>();
                // With no boxed branches, the element folds into one expression: input AND (OR of
                // the wired branch values). Input a with wired branches b and c gives a AND (b OR
                // c).
                for (int i = 0; i <wired.Count; ++ i)
                {
                    int idx = wired[i];
                    IExpression subExpr = exprTrees[idx];
                    lstSubExpressions.Add(subExpr);
                }
                IExpression subOrExpr = ((INWLLanguageModelBuilder)_builder).CreateOperatorExpression(Operator.Or, lstSubExpressions);
                List<IExpression> lstExpressions = new List<IExpression>();
                lstExpressions.Add(exprInput);
                lstExpressions.Add(subOrExpr);
                _exprLast = ((INWLLanguageModelBuilder)_builder).CreateOperatorExpression(Operator.And, lstExpressions);

                // Even in the folded case, seqTop with the input sequence becomes the target of
                // later statements.
                _switchStatements = seqTop;
                return;
            }
            IExpression exprParallelRoot = null;
            // Only IfThenMany mode is translated into statements here.
            switch (ibtp.Mode)
            {
                case OperationMode.IfThenMany:

                    // The root variable receives the input, and a second variable carries the
                    // element's result that the parent reads.
                    string strOriginalReferableRoot = ImplVarList.GetImplicitParallelBranchVariableName(_stActionName, ibtp.Id, true);
                    IExpression exprOriginalRoot = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strOriginalReferableRoot);
                    // trigger execution of input
                    string strOriginalOr = ImplVarList.GetImplicitParallelBranchVariableName(_stActionName, ibtp.Id, false);
                    exprParallelRoot = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression(strOriginalOr);

                    IStatement exprInputAssign = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(exprOriginalRoot, exprInput, new Flags(), false);
                    // emit the statement
                    seqTop.AddStatement(exprInputAssign);


                    // construct the branch for all wired branches
                    ISequenceStatement seqSub1 = ((INWLLanguageModelBuilder)_builder).CreateSequenceStatement();
                    //trigger copy of input
                    IStatement exprSubBranch = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(exprParallelRoot, exprOriginalRoot, new Flags(), false);
                    // seqSub1 copies the root into the result variable. The same sequence object
                    // serves as the body for every wired condition.
                    seqSub1.AddStatement(exprSubBranch);

                    IList<IExpression> wiredExpr = new List<IExpression>();
                    IList<ISequenceStatement2> wiredSeq = new List<ISequenceStatement2>();

                    // fresh copy of original referable value for each wired branches
                    for (int i = 0; i < wired.Count; i++)
                    {
                        wiredExpr.Add(exprTrees[wired[i]]);
                        wiredSeq.Add(seqSub1 as ISequenceStatement2);
                    }
                    // emit the sequence statements
                    ISequenceStatement2 boxedDetList = ((INWLLanguageModelBuilder)_builder).CreateSequenceStatement() as ISequenceStatement2;
                    // Boxed branches form the sequence passed last to the IF. Their statements run
                    // first, then the result variable gets the OR of their values, or the single
                    // value when there is only one. For boxed b and c this gives 'stmts; orVar :=
                    // b OR c'.
                    if (boxed.Count > 1)
                    {
                        List<IExpression> lstExpr = new List<IExpression>();
                        // default value without optional pin
                        for (int i = 0; i < boxed.Count; ++i)
                        {
                            int idx = boxed[i];
                            boxedDetList.AddStatement((IStatement)seqTrees[idx]);
                            IExpression subExpr = exprTrees[idx];
                            lstExpr.Add(subExpr);
                        }
                        IExpression subOrExpr = ((INWLLanguageModelBuilder)_builder).CreateOperatorExpression(Operator.Or, lstExpr);
                        IStatement ifTrue = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(exprParallelRoot, subOrExpr, new Flags(), false);
                        boxedDetList.AddStatement(ifTrue);
                        
                    }
                    else // if (boxed.Count == 1)
                    {
                        // latest value in the case of single active data retrieval pin
                        int idx = boxed[0];
                        boxedDetList.AddStatement((IStatement)seqTrees[idx]);
                        IExpression subExpr = exprTrees[idx];
                        IStatement ifTrue = ((INWLLanguageModelBuilder)_builder).CreateAssignmentStatement(exprParallelRoot, subExpr, new Flags(), false);
                        boxedDetList.AddStatement(ifTrue);
                    }
                    // switch statement to be constructed
                    IIfStatement seqIfOperator = _builder.CreateIfStatement(wiredExpr, wiredSeq, boxedDetList);
                    // The IF is built from the wired values as conditions, one seqSub1 per
                    // condition, and boxedDetList.
                    seqTop.AddStatement(seqIfOperator);
                    break;
            }

            // For any mode other than IfThenMany, the switch adds nothing and _exprLast becomes
            // null.
            _exprLast = exprParallelRoot;
            // all expressions should be completely translated.
            _switchStatements = seqTop;
        }

        #endregion


        internal ISequenceStatement Result
        {
            // Returns the accumulated statements of all handled elements, including any appended
            // post-process warnings.
            get { return _result; }
        }


        protected override void Trigger(IBoxTree ibt)
        {
            string strVariable = null;

            if (ibt.Flags.Rtrig || ibt.Flags.Ftrig)
            {
                // Inside a function under newer compilers, an edge modifier yields an error
                // statement instead of a trigger call, and _exprLast is left unchanged.
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_30 && _bFunction)
                {
                    IStatement errStmt = ((INWLLanguageModelBuilder)_builder).CreateErrorStatement(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLErrorTriggerInFunction"));
                    AddStatement(errStmt);
                }
                else
                {
                    // One trigger instance exists per element and edge kind. It is called with CLK
                    // := current value, and its Q replaces _exprLast. For value x this gives
                    // 'trig(CLK := x);', and the parent then reads 'trig.Q'.
                    strVariable = ImplVarList.GetImplicitTriggerVariableName(_stActionName, ibt.Id, ibt.Flags.Rtrig);

                    SetPosition(ibt, NWLElementPosition.NoElement);
                    List<IAssignmentExpression> lstAssign = new List<IAssignmentExpression>();
                    IExpression exprInput = _exprLast;
                    IExpression exprClkParam = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression("CLK");

                    if (exprInput == null)
                        //input is unconnected, assign empty (hopefully CLK has a default value)
                        exprInput = ((INWLLanguageModelBuilder)_builder).CreateExpression("", "");

                    IAssignmentExpression exprAssn = ((INWLLanguageModelBuilder)_builder).CreateAssignmentExpression(exprClkParam, exprInput, false);
                    lstAssign.Add(exprAssn);
                    ICallExpression exprCall = ((INWLLanguageModelBuilder)_builder).CreateCallExpression(null, false, strVariable, lstAssign, null);
                    IStatement stmtCall = ((INWLLanguageModelBuilder)_builder).CreateCallStatement(exprCall);
                    AddStatement(stmtCall);

                    _exprLast = ((INWLLanguageModelBuilder)_builder).CreateCompoAccessExpression(strVariable, "Q");
                }
            }
        }

        /// <summary>
        /// The pin variant also includes the pin index in the instance name, so each edge-modified
        /// pin of a box has its own trigger instance. It receives the pin's expression directly
        /// instead of reading _exprLast.
        /// </summary>
        protected override void Trigger(IBoxTreeBox6 ibtb, int nInputPinIndex, IExpression expression)
        {
            if (ibtb == null)
                throw new ArgumentNullException("ibtb");
            string strVariable = null;

            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_30 && _bFunction)
            {
                IStatement errStmt = ((INWLLanguageModelBuilder)_builder).CreateErrorStatement(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NWLErrorTriggerInFunction"));
                AddStatement(errStmt);
            }
            else
            {
                if (expression == null)
                    expression = ((INWLLanguageModelBuilder)_builder).CreateExpression(string.Empty, string.Empty);
                // A pin index past the end of InputFlags emits nothing, and _exprLast keeps its
                // previous value, which the callers read right afterwards.
                if (nInputPinIndex < ibtb.InputFlags.Length)
                {
                    IFlags2 flag = ibtb.InputFlags[nInputPinIndex];

                    strVariable = ImplVarList.GetImplicitTriggerVariableName(_stActionName, ibtb.Id, nInputPinIndex, flag.Rtrig);

                    SetPosition(ibtb, NWLElementPosition.NoElement);
                    List<IAssignmentExpression> lstAssign = new List<IAssignmentExpression>();
                    IExpression exprClkParam = ((INWLLanguageModelBuilder)_builder).CreateVariableExpression("CLK");

                    IAssignmentExpression exprAssn = ((INWLLanguageModelBuilder)_builder).CreateAssignmentExpression(exprClkParam, expression, false);
                    lstAssign.Add(exprAssn);
                    ICallExpression exprCall = ((INWLLanguageModelBuilder)_builder).CreateCallExpression(null, false, strVariable, lstAssign, null);
                    IStatement stmtCall = ((INWLLanguageModelBuilder)_builder).CreateCallStatement(exprCall);
                    AddStatement(stmtCall);

                    _exprLast = ((INWLLanguageModelBuilder)_builder).CreateCompoAccessExpression(strVariable, "Q");
                }
            }
        }


        public override IExpression CurrentExpression
        {
            // Returns the value the last handled element produced, for wiring into its parent.
            get { return _exprLast; }
        }


        /// <summary>Emits the given statement to the appropriate output stream, regarding the frame in a network with multiple execution paths.</summary>
        /// <param name="statement">the statement to emit.</param>
        private void AddStatement(IStatement statement)
        {
            // While a parallel element's sequence is open, statements go there; otherwise they go
            // to _result. Pending node assignments are added right after the statement and then
            // cleared, so each pending group is emitted once.
            if (_switchStatements != null)
            {
                _switchStatements.AddStatement(statement);
                if (_pendingStatement != null)
                {
                    _switchStatements.AddStatement(_pendingStatement);
                    _pendingStatement = null;
                }
            }
            else
            {
                _result.AddStatement(statement);
                if (_pendingStatement != null)
                {
                    _result.AddStatement(_pendingStatement);
                    _pendingStatement = null;
                }
            }
        }
    }
}
