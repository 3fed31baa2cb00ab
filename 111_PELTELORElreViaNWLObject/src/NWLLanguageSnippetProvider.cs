#region Usings

using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

#endregion

namespace PELTELOR.ElreVia.NWLObject
{
    #region Class NWLLanguageSnippetProvider

    /// <summary>
    /// Analyses the box tree of an implementation object and provides ST code for it in a string builder
    /// as well as the current positions.
    /// </summary>
    public class NWLLanguageSnippetProvider : IBoxTreeVisitor4
    {
        #region Constructor (public)

        /// <summary>
        /// Initializes a new instance of the NWLLanguageSnippetProvider class.
        /// </summary>
        /// <param name="stringbuilder">The reference to the target string builder of type LStringBuilder</param>
        /// <param name="ibt">The source box tree visitable</param>
        /// <param name="ids">The reference to a list of current Ids, optional</param>
        /// <param name="iOffset">The offset for describing the ids list, optional</param>
        /// <param name="implObj">The implementation object. Required for actions</param>
        /// <param name="bAllowEmptyElements">If true empty boxes and assignment statements without right 
        /// value are repeated in the output of visitor class, else no repetition.
        /// Parameter is optional and initially set to false.</param>
        /// <param name="bErrors">If true errors messages would be placed right aligned, else not. Parameter initially
        /// set to false. This parameter makes sense if the bAllowEmptyElmenets parameter is set to true.</param>
        /// <param name="bPositonPragmas">If true position information is written into output, else not.</param>
        /// <param name="bImplicitVars">If true implicit variables are used in the output for elements which cannot be described
        /// by a Structured Text expression, else the output algorithm is based on the version compatibility setting.</param>
        /// <param name="bIgnoreEnEno">If true En/Eno values are not used at all in the output.</param>
        /// <param name="bStopOnInstance">If true the current Id list won't be appended by requested instances.</param>
        public NWLLanguageSnippetProvider(LStringBuilder stringbuilder, IBoxTree ibt, LList<long> ids, int iOffset, INWLImplementationObject implObj, bool bAllowEmptyElements, bool bErrors, bool bPositonPragmas, bool bImplicitVars, bool bIgnoreEnEno, bool bStopOnInstance)
        {
            _stringbuilder = stringbuilder;
            // A null list turns Id tracking off everywhere. Otherwise the list is cleared for
            // every written statement that does not cover _iOffset, and it stops changing once
            // _bOffsetFound is set.
            _ids = ids;
            _bHasSideEffect = false;
            _bOffsetFound = false;
            _iOffset = iOffset;
            _implObj = implObj;
            // The root element of the tree starts as top level. The first Visit method reached
            // reads this flag into its local bTop and clears it, so every element beneath counts
            // as nested.
            _bTopLevelElement = true;
            _bCriticalError = false;
            _bBrokenElementDetected = false;
            _bAllowEmptyElements = bAllowEmptyElements;
            _bErrors = bErrors;
            _bPositionPragmas = bPositonPragmas;
            _bImplicitVars = bImplicitVars;
            _bIgnoreEnEno = bIgnoreEnEno;
            _bStopOnInstance = bStopOnInstance;
            _bBeforeV3420Transition = false;
            _bInconsistent = false;
            // The action name is kept only when the owner object is an action. It is later woven
            // into generated helper names (EN, ENO, trigger, fan-out, demux and "_B" variables),
            // so helpers from different actions get distinct names. Without an owner, or with a
            // non-action owner, the name stays null and the unqualified spellings are used.
            if (_implObj != null && _implObj.OwnerObject != null)
            {
                if (typeof(PELTELOR.ElreVia.ActionObject.IActionObject).IsAssignableFrom(_implObj.OwnerObject.GetType()))
                {
                    _stActionName = _implObj.OwnerObject.MetaObject.Name;
                }
            }
            else
            {
                _stActionName = null;
            }

            // Messages are buffered rather than written at once so that they land in the builder
            // after all generated code.
            _messages = new LList<string>();

            _ibtaTopLevel = null;
            if (Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_4_2_0 && _implObj != null && _implObj.OwnerObject != null)
            {
                // Before V3.4.2.0 transitions required special handling
                if (typeof(PELTELOR.ElreVia.TransitionObject.ITransitionObject).IsAssignableFrom(_implObj.OwnerObject.GetType()))
                {
                    _bTopLevelElement = false;
                    _bBeforeV3420Transition = true;
                }
            }

            // Range B is decided once from the compiler version. Throughout the walk it selects
            // the newer treatment of pin negation (Negation2 on pin flags) and of edge flags, over
            // the older per-input Negation flag.
            _bInVersionsRangeB = Common.InVersionsRangeB(Common.CompilerVersionManager.CompilerVersionToUse());

            // Collect warning and compatibility hints
            if (_implObj != null && _implObj.OwnerObject != null)
            {
                // The project handle and object Guid identify the owner in the format-check
                // messages that ReportFormatCheckWarning stores. Without an owner they keep their
                // defaults of -1 and Guid.Empty.
                _nProjectHandle = _implObj.OwnerObject.MetaObject.ProjectHandle;
                _objGuid = _implObj.OwnerObject.MetaObject.ObjectGuid;

                Version oVersion = null;
                // The stored project version decides whether edge-detection and negation warnings
                // are raised. A project in range A gets them only when the compiler is in range B,
                // and then the shared CompilerVersionChangeover flag is set too. A project outside
                // range A always gets them. A missing or null entry leaves them off.
                if (NWLImplementationObject.ProjectVersions.TryGetValue(_nProjectHandle, out oVersion))
                {
                    if (oVersion != null)
                    {
                        if (Common.InVersionsRangeA(oVersion))
                        {
                            if (_bInVersionsRangeB)
                            {
                                // Only inform about this compatibility change if it is really applicable.
                                NWLImplementationObject.CompilerVersionChangeover = _bFlagWarnings = true;
                            }
                        }
                        else _bFlagWarnings = true;
                    }
                }
            }

            // The implicit variable generator is built from the same tree before the walk starts,
            // so its Vars table can already answer Contains and GetName for the Ids the Visit
            // methods ask about.
            if (_bImplicitVars)
            {
                _implVarGen = new NWLImplicitVariablesGenerator(ibt, (INWLImplementationObject)_implObj);
            }

            // This starts the recursive walk. Each Visit method calls Visit on its children and
            // reads their result back from _sExpression.
            ibt.Visit(this);

            if (_sExpression != null)
            {
                // The bracket nesting of the final expression is measured against
                // Network.MaximalNestingLevel. For example, if the helper reported 12 and the
                // limit were 10, the NWLErrTooComplexExpression text would be formatted with 12
                // and 10 and marked critical.
                int iNestingLevel = NetworkHelper.GetMaxNestedLevel(_sExpression);
                if (iNestingLevel > Network.MaximalNestingLevel)
                {
                    // error critical
                    AddMessage(MessageType.CriticalError, null, String.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrTooComplexExpression"), iNestingLevel, Network.MaximalNestingLevel));
                    // Returning here skips writing both the final expression and the queued
                    // messages. The condition stays visible to callers through CriticalError.
                    return;
                }
            }

            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0)
            {
                _bHasSideEffect = true;
            }

            // Under older versions, only a root expression with side effects, or any root
            // expression of a transition owner, becomes a statement. A pure expression in another
            // owner is dropped, since on its own it would change no state.
            if (_bHasSideEffect || (_implObj != null && _implObj.OwnerObject != null && 
                typeof(PELTELOR.ElreVia.TransitionObject.ITransitionObject).IsAssignableFrom(_implObj.OwnerObject.GetType())))
            {
                if (_sExpression != null)
                {
                    // The root expression becomes one statement ended by ";" and CRLF. Routing it
                    // through OutputExpression lets it take part in the offset search that decides
                    // which Ids stay in _ids.
                    OutputExpression(_sExpression + ";\r\n");
                }
            }

            // Messages are appended straight to the builder and bypass OutputExpression. They
            // therefore go neither into a switch builder nor into the Id offset search.
            foreach (string stMessage in _messages)
            {
                _stringbuilder.Append(stMessage);
            }
        }

        #endregion Constructor (public)

        #region Methods: implemented interface members (public)

        #region Method VisitOperand (public) | IBoxTreeVisitor4

        /// <summary>
        /// Visits an operand and provides an ST expression for it.
        /// </summary>
        /// <param name="ibto">Visitable operand</param>
        public void VisitOperand(IBoxTreeOperand ibto)
        {
            // The operand text is trimmed. Any text that is blank or starts with "?" stands for an
            // unassigned operand and is normalised to a single "?".
            string stExpression = ibto.Operand.OperandExpr.Trim();
            bool bEmpty = stExpression.StartsWith("?") || string.IsNullOrEmpty(stExpression);
            if (bEmpty)
            {
                stExpression = "?";
            }

            if (_bTopLevelElement && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_0_10)
            {
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_2_0)
                {
                    if (_implObj != null && _implObj.OwnerObject != null)
                    {
                        if (!typeof(PELTELOR.ElreVia.TransitionObject.ITransitionObject).IsAssignableFrom(_implObj.OwnerObject.GetType()))
                        {
                            //It is definitively not a transition object
                            _bTopLevelElement = false;
                            AddMessage(MessageType.Warning, GetPositionPragma(ibto.Operand), String.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnStatementNoEffect"), ibto.Operand.OperandExpr));
                            if (!_bAllowEmptyElements)
                            {
                                return;
                            }
                        }
                    }
                }
                else
                {
                    _bTopLevelElement = false;
                    AddMessage(MessageType.Warning, GetPositionPragma(ibto.Operand), String.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnStatementNoEffect"), ibto.Operand.OperandExpr));
                    if (!_bAllowEmptyElements) return;
                }
            }

            // The bracket test runs on the trimmed text before any renaming, so it sees the
            // operand as the user wrote it.
            bool bBracketsRequired = Common.BracketsRequired(stExpression);

            // Safety boolean literals are emitted as the plain literals TRUE and FALSE.
            if (stExpression == "SAFEBOOL#TRUE")
            {
                _sExpression = GetPositionPragma(ibto.Operand) + "TRUE";
            }
            else if (stExpression == "SAFEBOOL#FALSE")
            {
                _sExpression = GetPositionPragma(ibto.Operand) + "FALSE";
            }
            else if (_stActionName != null && ibto.Operand.OperandExpr.Length > 2 && ibto.Operand.OperandExpr.Substring(0, 2) == "_B")
            {
                if (bBracketsRequired)
                {
                    _sExpression = GetPositionPragma(ibto.Operand) + "(" + stExpression + "_" + _stActionName + ")";
                }
                else
                {
                    _sExpression = GetPositionPragma(ibto.Operand) + stExpression + "_" + _stActionName;
                }
            }
            else if (bBracketsRequired)
            {
                _sExpression = GetPositionPragma(ibto.Operand) + "(" + stExpression + ")";
            }
            else
            {
                _sExpression = GetPositionPragma(ibto.Operand) + stExpression;
            }

            // In range B, the operand's own Negation2 flag is applied here as NOT(...). Outside
            // range B, negation is written by the parent box or assignment, which wraps this
            // result.
            IFlags2 tflags = ibto.Flags as IFlags2;
            if (_bInVersionsRangeB)
            {
                if (tflags.Negation2)
                {
                    _sExpression = "NOT(" + _sExpression + ")";
                }
            }

            // Until the offset is found, both the Id of the box-tree node and the Id of the
            // operand it wraps are recorded for the statement being built.
            if (!_bOffsetFound && _ids != null)
            {
                _ids.Add(ibto.Id);
                _ids.Add(ibto.Operand.Id);
            }

            // The operand's own rising or falling edge flag may write a trigger call statement and
            // replace the expression with the trigger's Q output.
            UseTrigger(ibto);

            // Inside a fan-out branch, the first operand of the branch is ANDed with the branch
            // input variable. Outside an action and for fan-out Id 12, operand x becomes
            // "(__P_IN12 AND x)".
            if (_ibtpActive != null && _bMayBeConnectedToParallelBranch)
            {
                _sExpression = "(" + ParallelBranchVariableName(_ibtpActive, true) + " AND " + _sExpression + ")";
            }
        }

        #endregion Method VisitOperand (public) | IBoxTreeVisitor4

        #region Method VisitBox (public) | IBoxTreeVisitor4

        /// <summary>
        /// Visits a call to a function block and provides an ST expression and assignments.
        /// </summary>
        /// <param name="ibtb">Visitable call</param>
        public void VisitBox(IBoxTreeBox ibtb)
        {
            // Remember whether this box tree has been called in top level and disable this level.
            bool bTop = _bTopLevelElement;

            // Parameter names
            string[] stInputParamNames = ibtb.InputParams.Names;

            // Parameter names
            string[] stOutputParamNames = ibtb.OutputParams.Names;

            // The assignment that VisitAssign registered as top level is taken over here and then
            // cleared. Only the box that is the direct right value of a root assignment sees it;
            // boxes nested deeper find null.
            IBoxTreeAssign ibtaTmp = _ibtaTopLevel;

            // Actually we have a relationship inputs as number of parameters array but not necessarily
            // as number of input boxes and instance. Inputs should always be defined in case of a correct
            // box but the instance could be missing and therefore need to be set to null to keep the 
            // indices relative to the input parameters only.
            IBoxTree[] boxtrees = ibtb.InputItemList;

            // Output operands line up by index with stOutputParamNames. Entries may be null for
            // unconnected pins, and the code below checks for that before use.
            IOperand[] outputs = ibtb.Outputs.List;

            _ibtaTopLevel = null;

            // Operator-like calls with operator info, and unknown operators, take the expression
            // branch further down. All other calls are written as call statements with separate
            // output assignments.
            bool bIsOperatorLikeCall = Common.OperatorLikeCall(ibtb);

            // Incorrect operator call -> no side effects
            bool bUnknownOperator = ibtb.CallType == Operator.Unknown && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0;
            if (bUnknownOperator)
            {
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_4_0)
                {
                    // Allow call go proceed. Output some obfuscated code with isn't compilable.
                    _bInconsistent = true;
                }
                else
                {
                    AddMessage(MessageType.Error, GetPositionPragma(ibtb, 105553116266496L), String.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrUnknownOperator"), ibtb.BoxType, SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "UpdateFBParamsCommand_Name")));
                }
            }

            // For jump operations we have no side effect
            if (!bIsOperatorLikeCall)
            {
                _bHasSideEffect = true;
            }

            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_1_0)
            {
                _bHasSideEffect = true;
            }

            // Valid EN/ENO use only if enabled and associated
            // If no ENO output is connected to box the En/Eno method would not result in correct code.
            // If the ENO output is wired we check the prototype further down and use En/Eno if
            // the ENO flag has been set for a Anymore a plain boolean output parameter should not be processed this way.
            bool bEnByParamOrProperty = Common.GetEnByPropertyOrParam(ibtb);
            // Whether EN and ENO count as used comes from the box parameters or properties, as
            // decided by the Common helpers.
            bool bEnoByParamOrProperty = Common.GetEnoByPropertyOrParam(ibtb);
            // This is true only when both are used. EN with ENO gives true; EN without ENO, or no
            // EN at all, gives false. It selects the ENO-variable IF block used further down.
            bool bSingleEnEno_Or_None = !bEnByParamOrProperty ? false : bEnoByParamOrProperty;
            
            // When operator info exists, its Infix flag and Name replace the box type, so the
            // operator may print under a different spelling from the box type.
            bool bInfix = false;
            string stBoxType = ibtb.BoxType;
            string stBoxTypeUpper = ibtb.BoxType.ToUpperInvariant().Trim();

            if (((BoxTreeBox)ibtb).OperatorInfo != null)
            {
                bInfix = ((BoxTreeBox)ibtb).OperatorInfo.Infix;
                stBoxType = ((BoxTreeBox)ibtb).OperatorInfo.Name;
            }

            // Comparison operators are exempt from the EN-without-ENO IF constructs. With EN they
            // are instead ANDed with the EN expression.
            bool bIsBoolOperator = Common.IsComparisonOperator(ibtb);
            bool bEnAfterAssignment = false;
            bool bEnAtTopLevel = false;

            // Any comparison operator doesn't need the En/Eno construct.
            if (_bInVersionsRangeB)
            {
                // No En/Eno without ENO connection -peculiarity
                if (bEnByParamOrProperty && !bEnoByParamOrProperty && !bIsBoolOperator)
                {
                    // In range B, EN without ENO needs somewhere to close its IF block. As the
                    // direct right value of a root assignment, VisitAssign closes it after the
                    // assignment (bEnAfterAssignment). As the root element, it is closed right
                    // after the box (bEnAtTopLevel). Anywhere deeper it is an error.
                    if (ibtaTmp != null)
                    {
                        bEnAfterAssignment = true;
                    }
                    else if (bTop)
                    {
                        bEnAtTopLevel = true;
                    }
                    else
                    {
                        AddMessage(MessageType.Error, GetPositionPragma(ibtb, 105553116266496L), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrAfterBoxEnOnlyAssign"));
                    }
                }
            }

            // Remove conditional elements -> Result of a box tree visitation
            LList<long> idlstsave = new LList<long>();

            // sbExpression gathers this box's text, and sbEnEnoOperatorPrefix holds the evaluated
            // EN input. iStartIndex becomes 1 when input 0 is the EN pin, so that the parameter
            // loops skip it.
            LStringBuilder sbExpression = new LStringBuilder();
            LStringBuilder sbEnEnoOperatorPrefix = new LStringBuilder();
            int iStartIndex = 0;

            // stPrefix later carries an implicit-variable name when a member or function call's
            // main output is unconnected; that name then becomes the call's value.
            string stPrefix = string.Empty;

            // For Mux/Demux elements we don't know its type to investigate the outputs
            int? iMainOutputIndex = Common.GetBoxMainOutputIndex(ibtb);
            // The caller's parallel-branch state is saved so it can be restored for each input.
            // Only input 0 keeps the connection, so only the first pin receives the branch input.
            bool bMayBeConnectedToParallelBranch_save = _bMayBeConnectedToParallelBranch;

            // With _bStopOnInstance, an FB call that has an instance and a known main output, and
            // does not use both EN and ENO, is reduced to "instance.output". For example, it
            // becomes "Timer1.Q" when the main output parameter is Q. Inputs are not visited and
            // no call is written.
            if (_bStopOnInstance && ibtb.Instance.OperandExpr != null && !bSingleEnEno_Or_None && ibtb.CallType == Operator.FBCall && iMainOutputIndex != null)
            {
                // The bounds check guards the name lookup. When the index lies beyond the
                // parameter names, the full processing below runs instead.
                if (stOutputParamNames.Length > iMainOutputIndex)
                {
                    _sExpression = ibtb.Instance.OperandExpr + "." + stOutputParamNames[iMainOutputIndex.Value];
                    return;
                }
            }

            if (bEnByParamOrProperty)
            {
                // The EN input is evaluated unless ENO is also used and EN/ENO is ignored. In that
                // case iStartIndex is still set to 1, so the EN pin is skipped altogether.
                if (!_bIgnoreEnEno || !bEnoByParamOrProperty)
                {
                    iStartIndex = 1;
                    _bMayBeConnectedToParallelBranch = bMayBeConnectedToParallelBranch_save;
                    if (!_bInVersionsRangeB)
                    {
                        // Outside range B, the EN input's Negation2 flag becomes a NOT written
                        // directly before the EN expression text.
                        if ((boxtrees[0].Flags as IFlags2).Negation2)
                        {
                            sbEnEnoOperatorPrefix.Append("NOT");
                        }
                    }

                    // process only the operand, assume stuff is left and output by caller
                    _bTopLevelElement = false;
                    // The EN input is visited as a nested element. Its result in _sExpression is
                    // copied into the prefix below rather than into the call text.
                    boxtrees[0].Visit(this);
                    // Ids from a child visit are moved into idlstsave and _ids is emptied. A
                    // statement written while visiting the next child then only tests that child's
                    // Ids. All saved Ids come back, together with this box's Id, once the box text
                    // is complete.
                    if (!_bOffsetFound && _ids != null)
                    {
                        for (int i = 0; i < _ids.Count; i++)
                        {
                            idlstsave.Add(_ids[i]);
                        }

                        _ids.Clear();
                    }

                    if (_bInVersionsRangeB)
                    {
                        IBoxTreeBox6 box6 = ibtb as IBoxTreeBox6;
                        IFlags2 inPinFlags0 = box6.InputFlags[0];
                        // An edge flag on a box that feeds the EN pin is reported when warnings
                        // are on. If the flag is not marked fixed, a repair context proposing
                        // TransferRight for pin 0 is also stored as a format-check message.
                        if (boxtrees[0] is IBoxTreeBox)
                        {
                            if (boxtrees[0].Flags.Ftrig || boxtrees[0].Flags.Rtrig)
                            {
                                if (_bFlagWarnings)
                                {
                                    string stContent = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnEdgeDetectionInvalid");
                                    AddMessage(MessageType.Warning, GetPositionPragma(boxtrees[0]), stContent);
                                    
                                    if (!(boxtrees[0].Flags as Flags).Fixed)
                                    {
                                        RepairContext repairContext = new RepairContext(ibtb.Id, boxtrees[0].Id, 0, GuessAction.TransferRight);
                                        ReportFormatCheckWarning(NWLElementPosition.Combine(ibtb.InputItemList[0].Id, 105553116266496L), stContent, repairContext);
                                    }
                                }
                            }
                        }

                        // In range B, the pin flags of this box decide the treatment, not the
                        // flags of the input itself. Negation wraps the EN expression in NOT(...).
                        // An edge flag routes it through a per-pin trigger, whose Q output becomes
                        // the prefix.
                        if (inPinFlags0.Negation2)
                        {
                            sbEnEnoOperatorPrefix.Append("NOT(");
                            sbEnEnoOperatorPrefix.Append(_sExpression);
                            sbEnEnoOperatorPrefix.Append(")");
                        }
                        else if (inPinFlags0.Rtrig || inPinFlags0.Ftrig)
                        {
                            UseTrigger(ibtb as IBoxTreeBox6, 0);
                            sbEnEnoOperatorPrefix.Append(_sExpression);
                        }
                        else
                        {
                            sbEnEnoOperatorPrefix.Append(_sExpression);
                        }
                    }
                    else
                    {
                        sbEnEnoOperatorPrefix.Append(_sExpression);
                    }
                }
                else
                {
                    iStartIndex = 1;
                }
            }

            // Only for compatibility reasons with handling of ENO not set anywhere
            if (bSingleEnEno_Or_None)
            {
                for (int i = 1; i < outputs.Length; i++)
                {
                    if (outputs[i] == null)
                    {
                        AddMessage(MessageType.Error, GetPositionPragma(ibtb, 105553116266496L), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrEnoIsNotOutput"));
                        _bBrokenElementDetected = true;

                        // Relict: Do not console the whole network -only box itself.
                        _bTopLevelElement = false;

                        if (Common.CompilerVersionManager.CompilerVersionToUse() <= Common.V3_3_1_0)
                        {
                            return;
                        }
                    }
                }
            }

            // the box connects neither the EN nor the ENO pin
            string stBrokenElement = string.Empty;
            // ENO used without EN also counts as a broken element, but it is not reported as an
            // error here.
            if (!bEnByParamOrProperty)
            {
                if (bEnoByParamOrProperty)
                {
                    _bBrokenElementDetected = true;
                }
            }

            // Incorrect operator usage
            if (bIsOperatorLikeCall && ((BoxTreeBox)ibtb).OperatorInfo != null)
            {
                // Only real operands are counted. With EN in use and MinInputPinCount =
                // MaxInputPinCount = 2, three input items give 3 - 1 = 2 and pass, while four give
                // 3 and set the improper-inputs hint.
                if (boxtrees.Length - iStartIndex > ((BoxTreeBox)ibtb).OperatorInfo.MaxInputPinCount || boxtrees.Length - iStartIndex < ((BoxTreeBox)ibtb).OperatorInfo.MinInputPinCount)
                {
                    stBrokenElement = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "HintImproperInputsCount");
                    _bBrokenElementDetected = true;
                }
            }

            // A broken element is detected
            if (_bBrokenElementDetected && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_0_20)
            {
                AddMessage(MessageType.Warning, GetPositionPragma(ibtb, 105553116266496L), String.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnBrokenElementDetected"), stBrokenElement));
            }

            // Analyze EN/ENO inconsistency
            if (ibtb is IBoxTreeBox5)
            {
                IBoxTreeBox5 extsbox = (IBoxTreeBox5)ibtb;

                // A box with EN or ENO unconnected is checked against its declared signature,
                // looked up through the precompile context of the owner. A fresh scope with an
                // empty Guid is opened before the box type's identifier info is requested.
                if (extsbox.En == null || extsbox.Eno == null)
                {
                    if (_implObj != null && _implObj.OwnerObject != null)
                    {
                        Guid ownerguid = _implObj.OwnerObject.MetaObject.ObjectGuid;
                        PELTELOR.ElreVia.Core.LanguageModel.IPreCompileContext precompilecontext;
                        SystemInstances.LanguageModelMgr.FindSignature(ownerguid, out precompilecontext);

                        if (precompilecontext != null)
                        {
                            precompilecontext.CreatePrecompileScope(Guid.Empty);

                            IIdentifierInfo[] idinfo = precompilecontext.GetIdentifierInfo(ownerguid, ibtb.BoxType);
                            if (idinfo != null && idinfo.Length > 0)
                            {
                                ISignature itfSig = idinfo[0].Signature;
                                if (itfSig != null)
                                {
                                    IVariable[] ins = itfSig.AllInputs;
                                    IVariable[] outs = itfSig.Outputs;

                                    if (ins.Length > 0 && ins[0].OrgName.ToUpperInvariant().Trim() == "EN" || outs.Length > 0 && outs[0].OrgName.ToUpperInvariant().Trim() == "ENO")
                                    {
                                        // Positive use of En/Eno detected, but not connected completely.
                                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_20)
                                        {
                                            AddMessage(MessageType.Error, GetPositionPragma(ibtb, 105553116266496L), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrEnEnoInconsistency"));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Expression branch. The box becomes an operator expression such as "ADD(a,b)" or "(a
            // AND b)". It is returned to the caller unless an EN or ENO construct forces it into
            // statements.
            if (bIsOperatorLikeCall && ((BoxTreeBox)ibtb).OperatorInfo != null || bUnknownOperator)
            {
                bool bNeedsLeftHandSide = false;
                // EN without ENO at the root with a single output, from V3.3.0.10. An unassigned
                // output ("?" or blank) is an error that stops processing before V3.3.1.0. From
                // then on, the result is assigned to the output's implicit variable when one
                // exists.
                if (bEnByParamOrProperty && !bEnoByParamOrProperty)
                {
                    if (bTop && ibtb.Outputs != null && ibtb.Outputs.List != null && ibtb.Outputs.List.Length == 1 && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_0_10)
                    {
                        _bTopLevelElement = false;
               
                        IOperand op = outputs[0];
                        if (op != null && op.OperandExpr != null)
                        {
                            if (op.OperandExpr.Trim().StartsWith("?") || op.OperandExpr.Trim() == "")
                            {
                                if (Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_3_1_0)
                                {
                                    AddMessage(MessageType.Error, GetPositionPragma(op), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrNoAssignmentExpression"));
                                    return;
                                }

                                if (!bNeedsLeftHandSide)
                                {
									if (outputs.Length == 1 && _bImplicitVars && _implVarGen.Vars.Contains(_stActionName, outputs[0].Id, 0))
                                    {
                                        sbExpression.Append(_implVarGen.Vars.GetName(_stActionName, outputs[0].Id, 0) + " := ");
                                        bNeedsLeftHandSide = true;
                                    }
                                }
                            }
                        }
                    }
                }
                
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_4_0 && Common.IsShortCircuitingOperator(ibtb))
                {
                    AddMessage(MessageType.Error, GetPositionPragma(ibtb, 105553116266496L), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLShortCircuitingOperatorNotSupported"));
                }

                // Brackets around the operands are kept, except for a root transition box without
                // outputs and with more than one input, when the operator is infix or the version
                // is outside range B.
                bool bNeedsOperatorBrackets = true;

                // Handle top leveling in general
                if (bTop)
                {
                    if (outputs.Length == 0 || (outputs.Length == 1 && outputs[0] == null))
                    {
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_0_10)
                        {
                            _bTopLevelElement = false;
                            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_2_0 && _implObj != null && _implObj.OwnerObject != null)
                            {
                                // Only required for transitions. Doesn't make sense for functions
                                if (typeof(PELTELOR.ElreVia.TransitionObject.ITransitionObject).IsAssignableFrom(_implObj.OwnerObject.GetType()) && boxtrees.Length > 1)
                                {
                                    // Associated right-hand side in case of prefix functions/methods.
                                    if (_bInVersionsRangeB && ((BoxTreeBox)ibtb).OperatorInfo.Infix == false)
                                    {
                                        bNeedsOperatorBrackets = true;
                                    }
                                    else
                                    {
                                        bNeedsOperatorBrackets = false;
                                    }
                                }
                            }
                            if (Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_3_1_0)
                            {
                                AddMessage(MessageType.Warning, GetPositionPragma(ibtb, 105553116266496L), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnStatementEmptyNoEffect"));
                                return;
                            }
                            // Otherwise the value is stored in an implicit variable. The output's
                            // own variable is tried first. If there is none, the box's own
                            // variable is used, provided there is at most one output and the box
                            // is not a transition call from V3.4.1.0. EN-at-top-level boxes that
                            // are not comparisons skip this, because their IF block writes the
                            // assignment.
                            if (!bNeedsLeftHandSide)
                            {
                                if (!bEnAtTopLevel || bIsBoolOperator)
                                {
									if (outputs.Length == 1 && _bImplicitVars && outputs[0] != null && _implVarGen.Vars.Contains(_stActionName, outputs[0].Id, 0))
                                    {
                                        sbExpression.Append(_implVarGen.Vars.GetName(_stActionName, outputs[0].Id, 0) + " := ");
                                        bNeedsLeftHandSide = true;
                                    }
                                    else if (!(Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0 && ibtb.CallType == Operator.Transition))
                                    {
										if (outputs.Length == 0 || outputs.Length == 1)
                                        {
                                            if (_bImplicitVars && _implVarGen.Vars.Contains(_stActionName, ibtb.Id, 0))
                                            {
                                                sbExpression.Append(_implVarGen.Vars.GetName(_stActionName, ibtb.Id, 0) + " := ");
                                                bNeedsLeftHandSide = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
                // Expression itself stored into a local variable
                if (bEnByParamOrProperty && !bEnoByParamOrProperty)
                {
                    // A comparison with EN only becomes "EN AND (comparison)", with the bracket
                    // closed after the operands. Other EN-only boxes first store EN in a helper
                    // and open an IF. For box 17 outside an action with EN input x, this gives
                    // "__EN17 := x;", then "IF (__EN17) THEN" and a tab; in action "A" the helper
                    // is "__A__EN17". A nested EN-only box gets a no-effect warning and no result.
                    if (bIsBoolOperator)
                    {
                        sbExpression.Append(sbEnEnoOperatorPrefix);
						sbExpression.Append(" AND (");
                    }
                    else if (bEnAfterAssignment || bEnAtTopLevel)
                    {
                        if (_stActionName != null)
                        {
                            sbExpression.Append("__" + _stActionName);
                        }

                        sbExpression.Append("__EN");
                        sbExpression.Append(ibtb.Id.ToString());
                        sbExpression.Append(" := ");
                        sbExpression.Append(sbEnEnoOperatorPrefix);
                        sbExpression.Append(";\r\nIF (");
                        if (_stActionName != null)
                        {
                            sbExpression.Append("__" + _stActionName);
                        }
                        sbExpression.Append("__EN");
                        sbExpression.Append(ibtb.Id.ToString());
                        sbExpression.Append(") THEN\r\n\t");

                        if (_bImplicitVars && _implVarGen.Vars.Contains(_stActionName, ibtb.Id, 0))
                        {
                            sbExpression.Append(_implVarGen.Vars.GetName(_stActionName, ibtb.Id, 0) + " := ");
                        }
                    }
                    else
                    {
                        AddMessage(MessageType.Warning, GetPositionPragma(ibtb, 105553116266496L), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnStatementEmptyNoEffect"));
                        return;
                    }
                }

                // This is set when a negated ENO-block target opens NOT( around the call, so that
                // the bracket is closed after the operands.
                bool bInvertedNoCheckOutput = false;

                // EN/ENO A function block call can have multiple outputs which are concurrently assigned to variables in the outputs vector.
                if (bSingleEnEno_Or_None && ibtb.Outputs.List.Length > 1 && !_bIgnoreEnEno)
                {
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
                    {
                        if (_stActionName != null)
                        {
                            sbExpression.Append("__" + _stActionName);
                        }
                        sbExpression.Append(Common.EnEno);
                        sbExpression.Append(ibtb.Id.ToString());
                    }
                    else
                    {
                        sbExpression.Append(Common.EnEno);
                        sbExpression.Append(ibtb.Id.ToString());
                        if (_stActionName != null)
                        {
                            sbExpression.Append("_" + _stActionName);
                        }
                    }

                    sbExpression.Append(" := ");
                    sbExpression.Append(sbEnEnoOperatorPrefix);
                    sbExpression.Append(";\r\nIF " + EnEnoVariableName(ibtb));
                    sbExpression.Append(" THEN\r\n\t");

                    IOperand op = ibtb.Outputs.List[1];

                    if (op == null && _bImplicitVars && _implVarGen.Vars.Contains(_stActionName, ibtb.Id, 0) && Common.CompilerVersionManager.CompilerVersionToUse() > Common.V3_3_1_0)
                    {
                        // Implicit variable needs to be initialized
                        sbExpression.Append(_implVarGen.Vars.GetName(_stActionName, (ibtb.Id), 0));
                        sbExpression.Append(" := ");
                        _bHasSideEffect = true;
                    }
                    else if (op.OperandExpr.Trim().StartsWith("?") || op.OperandExpr.Trim() == "")
                    {
                        AddMessage(MessageType.Error, GetPositionPragma(op), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrNoAssignmentExpression"));
                        if (Common.CompilerVersionManager.CompilerVersionToUse() > Common.V3_3_1_0 && _bImplicitVars && _implVarGen.Vars.Contains(_stActionName, op.Id, 0))
                        {
                            // Implicit variable needs to be initialized
                            sbExpression.Append(_implVarGen.Vars.GetName(_stActionName, op.Id, 0));
                            sbExpression.Append(" := ");
                            _bHasSideEffect = true;
                        }
                        else
                        {
                            sbExpression.Append(";\r\nEND_IF\r\n");
                            OutputExpression(sbExpression.ToString());
                            _bHasSideEffect = false;

                            if (_stActionName != null)
                            {
                                _sExpression = EnEnoVariableName(ibtb);
                            }
                            else
                            {
                                _sExpression = (Common.EnEno) + ibtb.Id.ToString();
                            }
                            
                            return;
                        }
                    }
                    else
                    {
                        //As the above box output isn't connected normally the position pragma must be output
                        sbExpression.Append(GetPositionPragma(op));
                        sbExpression.Append(op.OperandExpr);
                        sbExpression.Append(" := ");
                        _bHasSideEffect = true;
                    }

                    // In range B, a negated target opens NOT( around the operator call, and
                    // bInvertedNoCheckOutput makes sure it is closed.
                    if (_bInVersionsRangeB)
                    {
                        if (op != null && ((op.Flags as IFlags2).Negation2))
                        {
                            sbExpression.Append("NOT(");
                            bInvertedNoCheckOutput = true;
                        }
                    }
                }
                else if (bSingleEnEno_Or_None && ibtb.Outputs.List.Length == 1)
                {
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_0_10 && Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_3_1_0)
                    {
                        AddMessage(MessageType.Error, GetPositionPragma(ibtb, 105553116266496L), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrNoAssignmentExpression"));
                        return;
                    }

                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_1_0 && _bImplicitVars && ibtb.Outputs.List[0] != null && _implVarGen.Vars.Contains(_stActionName, ibtb.Outputs.List[0].Id, 0))
                    {
                        // Implicit variable needs to be initialized
                        sbExpression.Append(_implVarGen.Vars.GetName(_stActionName, (ibtb.Outputs.List[0].Id), 0));
                        sbExpression.Append(" := ");
                    }
                }

                // 1.) Not move because an error message must be addressed at the output assignment and not the expression
                // 2.) Not infix because the position ptragma is not located in front of a binary operator!
                if (!bInfix && stBoxType != "MOVE")
                {
                    sbExpression.Append(GetPositionPragma(ibtb) + stBoxType);
                }

                if (bNeedsOperatorBrackets)
                {
                    sbExpression.Append("(");
                }

                // Operands are visited in pin order and joined by the infix operator or by commas.
                // For an infix AND with inputs a and b and no EN, the result is "(a AND b)". For a
                // prefix ADD it is "ADD(a,b)".
                for (int i = iStartIndex; i < boxtrees.Length; i++)
                {
                    // Only pin 0 may carry the fan-out's branch input. Every other pin is visited
                    // with the parallel-branch flag off.
                    _bMayBeConnectedToParallelBranch = bMayBeConnectedToParallelBranch_save && i == 0;

                    // Outside range B, an input's Negation2 flag opens NOT( before the visit, and
                    // its Negation flag closes the bracket after it.
                    if (!_bInVersionsRangeB)
                    {
                        if ((boxtrees[i].Flags as IFlags2).Negation2)
                        {
                            sbExpression.Append("NOT(");                          
                        }
                    }

                    boxtrees[i].Visit(this);

                    if (!_bOffsetFound && _ids != null)
                    {
                        for (int j = 0; j < _ids.Count; j++)
                        {
                            idlstsave.Add(_ids[j]);
                        }

                        _ids.Clear();
                    }

                    // In range B, pin flags decide negation and edge handling, just as for the EN
                    // pin above. Edge flags on a feeding box are reported with a repair context
                    // for pin i.
                    if (_bInVersionsRangeB)
                    {
                        IBoxTreeBox6 box6 = ibtb as IBoxTreeBox6;
                        IFlags2 inPinFlags = box6.InputFlags[i];

                        if (boxtrees[i] is IBoxTreeBox)
                        {
                            if (boxtrees[i].Flags.Ftrig || boxtrees[i].Flags.Rtrig)
                            {
                                if (_bFlagWarnings)
                                {
                                    string stContent = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnEdgeDetectionInvalid");
                                    AddMessage(MessageType.Warning, GetPositionPragma(boxtrees[i]), stContent);
                                    if (!(boxtrees[i].Flags as Flags).Fixed)
                                    {
                                        RepairContext repairContext = new RepairContext(ibtb.Id, boxtrees[i].Id, i, GuessAction.TransferRight);
                                        ReportFormatCheckWarning(NWLElementPosition.Combine(ibtb.InputItemList[i].Id, 105553116266496L), stContent, repairContext);
                                    }
                                }
                            }
                        }

                        if (inPinFlags.Negation2)
                        {
                            sbExpression.Append("NOT(");
                            sbExpression.Append(_sExpression);
                            sbExpression.Append(")");
                        }
                        else if (inPinFlags.Rtrig || inPinFlags.Ftrig)
                        {
                            UseTrigger(ibtb as IBoxTreeBox6, i);
                            sbExpression.Append(_sExpression);
                        }
                        else
                        {
                            sbExpression.Append(_sExpression);
                        }
                    }
                    else
                    {
                        sbExpression.Append(_sExpression);
                        if (boxtrees[i].Flags.Negation)
                        {
                            sbExpression.Append(")");
                        }
                    }

                    // Between operands the separator is " OP " for infix operators and ","
                    // otherwise. After the last operand, the bracket opened above is closed.
                    if (i < boxtrees.Length - 1)
                    {
                        if (bInfix)
                        {
                            sbExpression.Append(" ");
                            sbExpression.Append(stBoxType);
                            sbExpression.Append(" ");
                        }
                        else
                        {
                            sbExpression.Append(",");
                        }
                    }
                    else
                    {
                        if (bNeedsOperatorBrackets)
                        {
                            sbExpression.Append(")");
                        }
                    }
                }

                if (!bInfix)
                {
                    // A prefix call without operands never enters the loop, so the bracket the
                    // loop would close is added here. "F(" becomes "F()" when there are no inputs,
                    // or only the EN input.
                    if ((boxtrees.Length == 0 && !bEnByParamOrProperty) || (boxtrees.Length == 1 && bEnByParamOrProperty != false))
                    {
                        sbExpression.Append(")");
                    }
                }

                if (bInvertedNoCheckOutput)
                {
                    sbExpression.Append(")");
                }

                // This closes the "AND (" opened for a comparison with EN only. Every other
                // EN-only case either returned earlier or uses an IF block instead.
                if (bEnByParamOrProperty && !bSingleEnEno_Or_None && !bEnAfterAssignment && !bEnAtTopLevel)
                {
                    sbExpression.Append(")");
                }

                // The children's saved Ids come back first, then this box's Id. A statement
                // written later therefore carries the whole box.
                if (!_bOffsetFound && _ids != null)
                {
                    for (int i = 0; i < idlstsave.Count; i++)
                    {
                        _ids.Add(idlstsave[i]);
                    }

                    _ids.Add(ibtb.Id);
                }

                // In range B, the box's own negation wraps the whole text, except with EN and ENO,
                // where it is applied to the ENO variable instead.
                if (_bInVersionsRangeB && ((ibtb.Flags as IFlags2).Negation2) && !bSingleEnEno_Or_None)
                {
                    sbExpression.Insert(0, "NOT(");
                    sbExpression.Append(")");
                }

                // Closes the EnEno IF and writes it out. The box value is then the EnEno variable,
                // named as it is declared.
                if (bSingleEnEno_Or_None && !_bIgnoreEnEno)
                {
                    sbExpression.Append(";\r\nEND_IF\r\n");
                    OutputExpression(sbExpression.ToString());

                    string stExpressionResult;

                    if (_stActionName != null)
                    {
                        stExpressionResult = EnEnoVariableName(ibtb);
                    }
                    else
                    {
                        stExpressionResult = Common.EnEno + ibtb.Id.ToString();
                    }

                    if (_bInVersionsRangeB)
                    {
                        if ((ibtb.Flags as IFlags2).Negation2)
                        {
                            stExpressionResult = "NOT(" + stExpressionResult + ")";
                        }
                    }

                    if (bEnoByParamOrProperty && bTop && (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0))
                    {
                        if (_bImplicitVars && _implVarGen.Vars.Contains(_stActionName, ibtb.Id, 0) && bTop)
                        {
                            _sExpression = _implVarGen.Vars.GetName(_stActionName, ibtb.Id, 0) + " := " + stExpressionResult;
                        }
                        else
                        {
                            _sExpression = null;
                        }
                    }
                    else
                    {
                        _sExpression = stExpressionResult;
                    }
                    _bHasSideEffect = false;
                }
                else if (bEnAfterAssignment)
                {
                    // EN after a root assignment: the guarded statement is written but the IF
                    // stays open, and VisitAssign closes it with END_IF after the assignment. If
                    // there is an implicit variable, it becomes the value that the assignment
                    // reads.
                    OutputExpression(sbExpression.ToString() + ";\r\n");
                    if (_bImplicitVars && _implVarGen.Vars.Contains(_stActionName, ibtb.Id, 0))
                    {
                        _sExpression = _implVarGen.Vars.GetName(_stActionName, ibtb.Id, 0);
                    }
                }
                else if (bEnAtTopLevel)
                {
                    // EN at the root: the statement and END_IF are written together, and no value
                    // remains for the constructor to write.
                    OutputExpression(sbExpression.ToString() + ";\r\n");
                    OutputExpression("END_IF\r\n");
                    _sExpression = null;
                }
                else
                {
                    // A plain operator call returns its text for the caller to embed.
                    _sExpression = GetPositionPragma(ibtb) + sbExpression.ToString();
                }
            }
            else
            {
                #region Calls not to operator or functions, assignments to outputspins  (else part adapted)

                // Call statements are written directly and cannot serve as the root expression, so
                // the top-level flag is consumed here.
                _bTopLevelElement = false;

                // Member calls on an instance must address THIS^ or SUPER^
                bool bMemberCallOnInstance = false;

                // It might happen that an instance might not be defined
                bool bInstanceUnset = false;
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_4_0)
                {
                    bInstanceUnset = string.IsNullOrEmpty(ibtb.Instance.OperandExpr);
                }
                else
                {
                    bInstanceUnset = (ibtb.Instance.OperandExpr == null);
                }
                if (ibtb.CallType == Operator.Call || ibtb.CallType == Operator.MemberCall)
                {
                    // For Call and MemberCall, a dot after the first character marks
                    // "Owner.Method", and stBoxTypeUpper is cut to the owner: "MYFB.RUN" becomes
                    // "MYFB". Without such a dot, a member call with an instance is flagged, and
                    // its instance is later required to be THIS^ or SUPER^.
                    int iCheck = stBoxTypeUpper.LastIndexOf('.');

                    if (iCheck > 0)
                    {
                        // This is the static method owner, it really doesn't belong to the instance
                        stBoxTypeUpper = stBoxTypeUpper.Substring(0, iCheck);
                    }
                    else if (ibtb.Instance != null && ibtb.CallType == Operator.MemberCall)
                    {
                        // Instance call => Check for THIS^  / SUPER^
                        bMemberCallOnInstance = true;
                    }
                }

                string stInstance;
                string stStaticMethodPrefix;

                if (!bInstanceUnset)
                {
                    stInstance = ibtb.Instance.OperandExpr;
                    stStaticMethodPrefix = ibtb.Instance.OperandExpr;

                    if (ibtb.CallType == Operator.MemberCall || ibtb.CallType == Operator.Call)
                    {
                        // For method calls, the method name is the last identifier token the
                        // scanner returns for the box type, appended to the instance. If the
                        // scanner yields identifiers Fb and Run for "Fb.Run" and the instance is
                        // "THIS^", the call head becomes "THIS^.Run".
                        IScanner precompilecontextBoxtype = SystemInstances.LanguageModelMgr.CreateScanner(ibtb.BoxType, false, false, false, false);

                        string stMethod = null;

                        IToken tokenBoxtype;
                        TokenType tokentypeBoxtype;
                        while ((tokentypeBoxtype = precompilecontextBoxtype.GetNext(out tokenBoxtype)) != TokenType.EOF)
                        {
                            if (tokenBoxtype.Type == TokenType.Id)
                            {
                                stMethod = precompilecontextBoxtype.GetIdentifier(tokenBoxtype);
                            }
                        }

                        if (stInstance == string.Empty && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_0_0)
                        {
                            stInstance = stMethod;
                        }
                        else if (stMethod != null)
                        {
                            stInstance += "." + stMethod;
                        }
                    }
                }
                else
                {
                    // Without an instance, the call is made on the box type itself, and outputs
                    // are also read through that name.
                    stInstance = ibtb.BoxType;
                    stStaticMethodPrefix = ibtb.BoxType;
                }

                // EN and ENO: the ENO variable is assigned from EN and guards an IF, with the same
                // spelling rules as in the expression branch.
                if (bSingleEnEno_Or_None)
                {
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
                    {
                        if (_stActionName != null)
                        {
                            sbExpression.Append("__" + _stActionName);
                        }
                        sbExpression.Append(Common.EnEno);
                        sbExpression.Append(ibtb.Id.ToString());
                    }
                    else
                    {
                        sbExpression.Append(Common.EnEno);
                        sbExpression.Append(ibtb.Id.ToString());
                        if (_stActionName != null)
                        {
                            sbExpression.Append("_" + _stActionName);
                        }
                    }

                    sbExpression.Append(" := ");
                    sbExpression.Append(sbEnEnoOperatorPrefix);
                    sbExpression.Append(";\r\nIF " + EnEnoVariableName(ibtb));
                    sbExpression.Append(" THEN\r\n\t");

                    if ((ibtb.CallType == Operator.MemberCall || ibtb.CallType == Operator.FunctionCall) && ibtb.Outputs.List.Length > 1)
                    {
                        IOperand op = ibtb.Outputs.List[1];

                        if (op.OperandExpr.Trim().StartsWith("?"))
                        {
                            AddMessage(MessageType.Error, GetPositionPragma(op), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrNoAssignmentExpression"));
                            if (Common.CompilerVersionManager.CompilerVersionToUse() > Common.V3_3_1_0 && _bImplicitVars && _implVarGen.Vars.Contains(_stActionName, op.Id, 0))
                            {
                                // Implicit variable needs to be initialized
                                sbExpression.Append(_implVarGen.Vars.GetName(_stActionName, op.Id, 0));
                                sbExpression.Append(" := ");
                                _bHasSideEffect = true;
                                sbExpression.Append(";\r\nEND_IF\r\n");
                                OutputExpression(sbExpression.ToString());

                                if (_stActionName != null)
                                {
                                    _sExpression = GetPositionPragma(ibtb) + EnEnoVariableName(ibtb);
                                }
                                else
                                {
                                    _sExpression = GetPositionPragma(ibtb) + Common.EnEno + ibtb.Id.ToString();
                                }
                            }
                            else
                            {
                                sbExpression.Append(";\r\nEND_IF\r\n");
                                OutputExpression(sbExpression.ToString());

                                if (_stActionName != null)
                                {
                                    _sExpression = GetPositionPragma(ibtb) + EnEnoVariableName(ibtb);
                                }
                                else
                                {
                                    _sExpression = GetPositionPragma(ibtb) + Common.EnEno + ibtb.Id.ToString();
                                }

                                _bHasSideEffect = false;
                                return;
                            }
                        }
                        else if (op.OperandExpr.Trim() == "")
                        {
                            _bHasSideEffect = true;
                        }
                        else
                        {
                            sbExpression.Append(op.OperandExpr);
                            sbExpression.Append(" := ");
                            _bHasSideEffect = true;
                        }
                    }
                }
                else if (bEnAfterAssignment || bEnAtTopLevel)
                {
                    // EN without ENO, under a root assignment or as the root: the "__EN<Id>"
                    // helper and its IF are opened exactly as in the expression branch.
                    if (_stActionName != null)
                    {
                        sbExpression.Append("__" + _stActionName);
                    }

                    sbExpression.Append("__EN");
                    sbExpression.Append(ibtb.Id.ToString());
                    sbExpression.Append(" := ");
                    sbExpression.Append(sbEnEnoOperatorPrefix);
                    sbExpression.Append(";\r\nIF (");
                    if (_stActionName != null)
                    {
                        sbExpression.Append("__" + _stActionName);
                    }
                    sbExpression.Append("__EN");
                    sbExpression.Append(ibtb.Id.ToString());
                    sbExpression.Append(") THEN\r\n\t");
                }

                // Because && binds tighter than ||, static dispatch means every FB call, plus any
                // Call whose box type had an owner part cut off above.
                bool bStaticDispatch = ibtb.CallType == Operator.FBCall || ibtb.CallType == Operator.Call && stBoxTypeUpper.ToUpperInvariant().Trim() != ibtb.BoxType.ToUpperInvariant().Trim();

                if (bStaticDispatch)
                {
                    if (Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_4_0_0)
                    {
                        // Prefix and an open bracket required for static dispatching
                        sbExpression.Append(GetPositionPragma(ibtb, 105553116266496L));
                        sbExpression.Append("CALC(TRUE, ");
                    }
                    else
                    {
                        if (bInstanceUnset)
                        {
                            sbExpression.Append(GetPositionPragma(ibtb));
                        }
                        else
                        {
                            sbExpression.Append(GetPositionPragma(ibtb.Instance));
                        }
                    }
                }
                else if (bMemberCallOnInstance)
                {
                    sbExpression.Append(GetPositionPragma(ibtb.Instance));
                }
                else
                {
                    sbExpression.Append(GetPositionPragma(ibtb));
                }

                // The call head is the instance or type name followed by the argument bracket.
                sbExpression.Append(stInstance);
                sbExpression.Append("(");

                bool bFirst = true;

                // Inputs appear as "Name := value", separated by commas. Null entries and operands
                // with blank text are skipped, and a name is written only while the index lies
                // within the parameter names. Inputs IN and PT wired to a and b give "T1(IN := a,
                // PT := b".
                for (int i = iStartIndex; i < boxtrees.Length; i++)
                {
					IBoxTreeOperand operand = boxtrees[i] as IBoxTreeOperand;

					if ((boxtrees[i] != null && operand == null) || (operand != null && operand.Operand.OperandExpr.Trim().Length != 0))
                    {
                        if (bFirst)
                            bFirst = false;
                        else
                        {
                            sbExpression.Append(", ");
                        }

                        if (i < stInputParamNames.Length)
                        {
                            sbExpression.Append(stInputParamNames[i]);
                            sbExpression.Append(" := ");
                        }

                        // Only the first pin receives the fan-out's branch input, as in the
                        // expression branch.
                        _bMayBeConnectedToParallelBranch = bMayBeConnectedToParallelBranch_save && i == 0;

                        boxtrees[i].Visit(this);
                        if (!_bOffsetFound && _ids != null)
                        {
                            for (int j = 0; j < _ids.Count; j++)
                            {
                                idlstsave.Add(_ids[j]);
                            }

                            _ids.Clear();
                        }

                        // In range B, pin flags decide negation and edge triggers, and edge flags
                        // on a feeding box are reported with a repair context for that pin.
                        if (_bInVersionsRangeB)
                        {
                            IBoxTreeBox6 box6 = ibtb as IBoxTreeBox6;
                            IFlags2 inPinFlags = box6.InputFlags[i];

                            if (boxtrees[i] is IBoxTreeBox)
                            {
                                if (boxtrees[i].Flags.Ftrig || boxtrees[i].Flags.Rtrig)
                                {
                                    if (_bFlagWarnings)
                                    {
                                        string stContent = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnEdgeDetectionInvalid");
                                        AddMessage(MessageType.Warning, GetPositionPragma(boxtrees[i]), stContent);
                                        if (!(boxtrees[i].Flags as Flags).Fixed)
                                        {
                                            RepairContext repairContext = new RepairContext(ibtb.Id, boxtrees[i].Id, i, GuessAction.TransferRight);
                                            ReportFormatCheckWarning(NWLElementPosition.Combine(ibtb.InputItemList[i].Id, 105553116266496L), stContent, repairContext);
                                        }
                                    }
                                }
                            }

                            if (inPinFlags.Negation2)
                            {
                                sbExpression.Append("NOT(");
                                sbExpression.Append(_sExpression);
                                sbExpression.Append(")");
                            }
                            else if (inPinFlags.Rtrig || inPinFlags.Ftrig)
                            {
                                UseTrigger(ibtb as IBoxTreeBox6, i);
                                sbExpression.Append(_sExpression);
                            }
                            else
                            {
                                sbExpression.Append(_sExpression);
                            }
                        }
                        else
                        {
                            // Outside range B, the input's own Negation flag wraps the value in
                            // NOT(...).
                            if (boxtrees[i].Flags.Negation)
                            {
                                sbExpression.Append("NOT(");
                            }

                            sbExpression.Append(_sExpression);
                            if (boxtrees[i].Flags.Negation)
                            {
                                sbExpression.Append(")");
                            }
                        }
                    }
                }

                // Ids are kept in the order children, box, instance, so any following output
                // statement covers the whole call.
                if (!_bOffsetFound && _ids != null)
                {
                    for (int i = 0; i < idlstsave.Count; i++)
                    {
                        _ids.Add(idlstsave[i]);
                    }

                    _ids.Add(ibtb.Id);
                    if (ibtb.Instance != null)
                    {
                        _ids.Add(ibtb.Instance.Id);
                    }
                }

                // Method and function calls take their outputs inline as "Name => target" inside
                // the call bracket, rather than as separate assignments.
                if (ibtb.CallType == Operator.MemberCall || ibtb.CallType == Operator.FunctionCall)
                {

                    if (iMainOutputIndex != null && (iMainOutputIndex > 0 && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0))
                    {
                        int iOutputIndex = 1;
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_3_0)
                        {
                            iOutputIndex = 0;
                        }
                        else
                        {
                            if (outputs[0] != null)
                            {
                                sbExpression.Insert(0, GetPositionPragma(outputs[0]) + outputs[0].OperandExpr + " := ");
                            }
                        }

                        // We've a single output assigned but need to use the return method. This is very rarely and only supported in certain modes
                        for (int i = iOutputIndex; i < outputs.Length; i++)
                        {
                            if (bFirst)
                            {
                                bFirst = false;
                            }
                            else
                            {
                                sbExpression.Append(", ");
                            }

                            sbExpression.Append(GetPositionPragma(outputs[i]));
                            sbExpression.Append(stOutputParamNames[i]);
                            sbExpression.Append(" => ");

                            // Eval is used in this case for ENO/EN circuitry. We don't know identifier names.
                            if (outputs[i] != null)
                            {
                                sbExpression.Append(outputs[i].OperandExpr);
                            }
                            else if (i == iMainOutputIndex && _bImplicitVars)
                            {
                                stPrefix = _implVarGen.Vars.GetName(_stActionName, ibtb.Id, i);
                                sbExpression.Append(stPrefix);
                            }

                            if (!_bOffsetFound && _ids != null && outputs[i] != null)
                            {
                                _ids.Add(outputs[i].Id);
                            }
                        }
                    }
                    else
                    {
                        // Otherwise only connected outputs with non-blank parameter names are
                        // passed, starting after the EN pin when there is one. Inside actions,
                        // "_B" targets get the action suffix.
                        for (int i = iStartIndex; i < outputs.Length; i++)
                        {
                            if (i < stOutputParamNames.Length )
                            {
								if (outputs[i] != null && outputs[i].OperandExpr.Trim().Length > 0 && stOutputParamNames[i].Trim().Length > 0)
                                {
                                    if (bFirst)
                                    {
                                        bFirst = false;
                                    }
                                    else
                                    {
                                        sbExpression.Append(", ");
                                    }

                                    sbExpression.Append(stOutputParamNames[i]);
                                    sbExpression.Append(" => ");
                                    sbExpression.Append(GetPositionPragma(outputs[i]));

                                    if (_stActionName != null && outputs[i].OperandExpr.Length > 2 && outputs[i].OperandExpr.Substring(0, 2) == "_B")
                                    {
                                        sbExpression.Append(outputs[i].OperandExpr + "_" + _stActionName);
                                    }
                                    else
                                    {
                                        sbExpression.Append(outputs[i].OperandExpr);
                                    }

                                    if (!_bOffsetFound && _ids != null)
                                    {
                                        _ids.Add(outputs[i].Id);
                                    }
                                }
                            }
                        }
                    }
                    sbExpression.Append(")");
                }
                else
                {
                    if (bStaticDispatch)
                    {
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_0_20)
                        {
                            if (ibtb.CallType == Operator.Call)
                            {
                                if (!Common.IsCorrectIdentifier(ibtb.BoxType))
                                {
                                    AddMessage(MessageType.Error, GetPositionPragma(ibtb, 105553116266496L), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrInvalidIdentifier"));
                                    return;
                                }
                            }
                            else if (!Common.IsCorrectIdentifier(ibtb.Instance.OperandExpr))
                            {
                                AddMessage(MessageType.Error, GetPositionPragma(ibtb.Instance), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrInvalidIdentifier"));
                                return;
                            }
                        }

                        if (Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_4_0_0)
                        {
                            sbExpression.Append("), " + stBoxTypeUpper);
                        }
                    }

                    sbExpression.Append(");\r\n");
                }

                // Initialize assertion counter
                bool bAssertStaticMethod = true;

                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_0_10)
                {
                    if (ibtb.CallType == Operator.FBCall)
                    {
                        bAssertStaticMethod = false;
                    }
                    else if (ibtb.CallType == Operator.Call || ibtb.CallType == Operator.MemberCall)
                    {
                        bAssertStaticMethod = true;
                    }
                }

                if (bMemberCallOnInstance && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0)
                {
                    if (!string.IsNullOrEmpty(ibtb.Instance.OperandExpr) && ibtb.Instance.OperandExpr.Trim().Length > 0)
                    {
                        // Relevant to any function/method calls not only JMPC
                        if (ibtb.Instance.OperandExpr.ToUpperInvariant() != "SUPER^" && ibtb.Instance.OperandExpr.ToUpperInvariant() != "THIS^")
                        {
                            AddMessage(MessageType.Error, GetPositionPragma(ibtb.Instance), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrSuperOrThisExpected"));
                        }
                    }
                }
                else if (ibtb.Instance != null && !string.IsNullOrEmpty(ibtb.Instance.OperandExpr) && Common.CompilerVersionManager.CompilerVersionToUse() >=
                    Common.V3_4_0_0)
                {
                    // Assert_Same_Type cannot be used anymore because it wasn't "prefix aware".
                    AddMessage(MessageType.Assertion, GetPositionPragma(ibtb.Instance), AssertNameInstanceMatch(ibtb.Instance.OperandExpr, ibtb.BoxType, bAssertStaticMethod));
                }

                // Calls other than methods and functions are written as a statement first. Each
                // connected output then becomes its own statement reading "instance.Param": "y :=
                // T1.Q;" or, for reset, set and negated outputs, "y R= T1.Q;", "y S= T1.Q;" and "y
                // := NOT(T1.Q);".
                if (ibtb.CallType != Operator.MemberCall && ibtb.CallType != Operator.FunctionCall)
                {
                    OutputExpression(sbExpression.ToString());

                    for (int i = iStartIndex; i < outputs.Length; i++)
                    {
                        if ( i < stOutputParamNames.Length )
                        {
							if (outputs[i] != null && outputs[i].OperandExpr.Trim().Length > 0)
                            {
                                sbExpression = new LStringBuilder();
                                IFlags2 tflags = outputs[i].Flags as IFlags2;

                                if (outputs[i].OperandExpr.Trim().StartsWith("?") && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_0_10)
                                {
                                    // If an expression is not specified, it is an error
                                    AddMessage(MessageType.Error, GetPositionPragma(outputs[i]), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrNoAssignmentExpression"));

                                    if (!_bOffsetFound && _ids != null)
                                    {
                                        _ids.Add(outputs[i].Id);
                                    }

                                    OutputExpression(sbExpression.ToString());
                                }
                                else
                                {
                                    // Inside actions, "_B" targets get the action name as a
                                    // suffix, as for operands.
                                    if ((_stActionName != null && outputs[i].OperandExpr.Length > 2 && outputs[i].OperandExpr.Substring(0, 2) == "_B"))
                                    {
                                        // Positional resolution for simple outputs
                                        sbExpression.Append(GetPositionPragma(outputs[i]) + outputs[i].OperandExpr.Trim() + "_" + _stActionName);
                                    }
                                    else
                                    {
                                        // Positional resolution for simple outputs
                                        sbExpression.Append(GetPositionPragma(outputs[i]) + outputs[i].OperandExpr.Trim());
                                    }

                                    if (tflags.Reset)
                                    {
                                        sbExpression.Append(" R= ");
                                    }
                                    else if (tflags.Set2)
                                    {
                                        sbExpression.Append(" S= ");
                                    }
                                    else
                                    {
                                        sbExpression.Append(" := ");
                                        if (tflags.Negation2)
                                        {
                                            sbExpression.Append("NOT(");
                                        }
                                    }

                                    // A blank parameter name assigns TRUE instead of reading a
                                    // parameter.
                                    if (stOutputParamNames[i].Trim().Length == 0)
                                    {
                                        // In case of missing output section
                                        sbExpression.Append("TRUE");
                                    }
                                    else
                                    {
                                        sbExpression.Append(stStaticMethodPrefix);
                                        sbExpression.Append(".");
                                        sbExpression.Append(stOutputParamNames[i]);
                                    }

                                    if (tflags.Negation2)
                                    {
                                        sbExpression.Append(")");
                                    }
                                    sbExpression.Append(";\r\n");

                                    if (!_bOffsetFound && _ids != null)
                                    {
                                        _ids.Add(outputs[i].Id);
                                    }

                                    OutputExpression(sbExpression.ToString());
                                }
                            }
                        }
                    }

                    // A fresh builder replaces the call text, which has already been written. An
                    // END_IF appended below is then written on its own.
                    sbExpression = new LStringBuilder();
                }

                // This closes the ENO block. The ENO variable, negated if the box is, becomes the
                // value.
                if (bSingleEnEno_Or_None)
                {
                    sbExpression.Append(";\r\nEND_IF\r\n");
                    OutputExpression(sbExpression.ToString());

                    string stExpressionResult;

                    if (_stActionName != null)
                    {
                        stExpressionResult = EnEnoVariableName(ibtb);
                    }
                    else
                    {
                        stExpressionResult = Common.EnEno + ibtb.Id.ToString();
                    }

                    if (_bInVersionsRangeB)
                    {
                        if ((ibtb.Flags as IFlags2).Negation2)
                        {
                            stExpressionResult = "NOT(" + stExpressionResult + ")";
                        }
                    }

                    if (Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_4_1_0 || bTop == false)
                    {
                        _sExpression = stExpressionResult;
                        _bHasSideEffect = false;
                    }
                    else
                    {
                        if (_bImplicitVars && _implVarGen.Vars.Contains(_stActionName, ibtb.Id, 0) && bTop)
                        {
                            _sExpression = _implVarGen.Vars.GetName(_stActionName, ibtb.Id, 0) + " := " + stExpressionResult;
                        }
                        else
                        {
                            _sExpression = null;
                        }
                    }
                }
                else if (ibtb.CallType == Operator.MemberCall || ibtb.CallType == Operator.FunctionCall)
                {
                    // With an implicit variable for the main output, the call becomes a statement
                    // and the variable is the value. Otherwise the call text itself is the value,
                    // embedded by the caller.
                    if (!string.IsNullOrEmpty(stPrefix))
                    {
                        sbExpression.Append(";\r\n");
                        OutputExpression(sbExpression.ToString());
                        _sExpression = stPrefix;
                    }
                    else
                    {
                        _sExpression = sbExpression.ToString();
                    }

                    if (_bInVersionsRangeB)
                    {
                        if ((ibtb.Flags as IFlags2).Negation2)
                        {
                            if (_sExpression != null)
                            {
                                _sExpression = "NOT(" + _sExpression + ")";
                            }
                        }
                    }
                }
                else
                {
                    _bHasSideEffect = false;
                    LStringBuilder sbAssignment = new LStringBuilder();

                    if (Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_4_1_0 || bTop == false)
                    {
                        for (int i = 0; i < outputs.Length; i++)
                        {
                            if ( i < stOutputParamNames.Length )
                            {
                                if (outputs[i] == null)
                                {
                                    sbAssignment.Append(stStaticMethodPrefix);
                                    sbAssignment.Append(".");
                                    sbAssignment.Append(stOutputParamNames[i]);
                                    break;
                                }
                            }
                        }
                    }

                    if (sbAssignment.Length > 0)
                    {
                        if (ibtb.Instance != null)
                        {
                            _sExpression = GetPositionPragma(ibtb.Instance) + sbAssignment.ToString();
                        }
                        else
                        {
                            _sExpression = GetPositionPragma(ibtb) + sbAssignment.ToString();
                        }
                    }
                    else
                    {
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0)
                        {
                            _sExpression = null;
                        }
                        else
                        {
                            _sExpression = GetPositionPragma(ibtb) + "TRUE";
                        }
                    }

                    IFlags2 tflags = ibtb.Flags as IFlags2;
                    if (_bInVersionsRangeB)
                    {
                        if (tflags.Negation2)
                        {
                            if (_sExpression != null)
                            {
                                _sExpression = "NOT(" + _sExpression + ")";
                            }
                        }
                    }

                    // EN after a root assignment stores the value in the box's implicit variable
                    // and hands that variable on. EN at the root only closes the open IF here.
                    if (bEnAfterAssignment)
                    {
                        if (_bImplicitVars && _implVarGen.Vars.Contains(_stActionName, ibtb.Id, 0))
                        {
                            OutputExpression(_implVarGen.Vars.GetName(_stActionName, ibtb.Id, 0) + " := " + _sExpression + ";\r\n");
                            _sExpression = _implVarGen.Vars.GetName(_stActionName, ibtb.Id, 0);
                        }
                    }
                    else if (bEnAtTopLevel)
                    {
                        OutputExpression("END_IF\r\n");
                    }
                }

                #endregion
            }

            // The box's own edge flag is applied last, to the finished value, through a trigger on
            // the box Id.
            UseTrigger(ibtb);
        }

        #endregion

        #region Method VisitAssign (public) | IBoxTreeVisitor4

        /// <summary>
        /// Visits an assignment and provides an ST expression and the assignment of the RValue.
        /// </summary>
        /// <param name="ibta">Visitable assignment box tree</param>
        public void VisitAssign(IBoxTreeAssign ibta)
        {
            // Remember whether this box tree has been called in top level and disable this level.
            // Signs an ASSIGN_CONNECTION
            bool bTop = _bTopLevelElement;
            // The right value below is a nested element, so it must not see the top-level flag.
            _bTopLevelElement = false;

            // Outputs
            IOperand[] outputs = ibta.Outputs.List;

            LStringBuilder expression = new LStringBuilder();

            // In the fixed version range, the assignment's edge trigger is applied right after the
            // right value is visited. Otherwise it is applied at the end of this method, once the
            // output statements exist.
            bool bIsFixed = Common.InFixedVersionRange;

            if (outputs != null)
            {
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_2_0)
                {
                    string stPrefix;

                    // Single top level execution element exchanges 
                    bool bLeftHandSide = outputs.Length > 1 || !bTop;

                    // Registering a root assignment lets VisitBox on the right value detect EN
                    // without ENO and leave its IF open. It must happen before RValue.Visit,
                    // because VisitBox takes over and clears the field.
                    if (bTop)
                    {
                        _ibtaTopLevel = ibta;
                    }
                    else
                    {
                        _ibtaTopLevel = null;
                    }

                    bool bEnv3_2Compatibility = false;

                    // This repeats VisitBox's EN-without-ENO test, so this method knows to close
                    // that IF with END_IF after the outputs.
                    if (_bInVersionsRangeB)
                    {
                        if (ibta.RValue is IBoxTreeBox)
                        {
                            IBoxTreeBox boxTree = ibta.RValue as IBoxTreeBox;
                            bool bEn = Common.GetEnByPropertyOrParam(boxTree);
                            bool bEno = Common.GetEnoByPropertyOrParam(boxTree);

                            bool bIsBoolOperator = Common.IsComparisonOperator(boxTree);

                            if (bEn && !bEno && _ibtaTopLevel != null && !bIsBoolOperator)
                            {
                                // Only required if EN box is set but no Eno output connected.
                                // A boolean comparison operator cannot be used together with
                                // EN / ENO as V3_2_Compatibility mode.
                                bEnv3_2Compatibility = true;
                            }
                        }
                    }

                    ibta.RValue.Visit(this);
                   
                    if (bIsFixed)
                    {
                        UseTrigger(ibta);
                    }

                    LStringBuilder prefix = new LStringBuilder();
                    string stImplVar = string.Empty;

                    // When nested or with several outputs, the text begins "{p N}var := ". The
                    // Debug.Assert expects the generator to have created a variable for this
                    // assignment's Id.
                    if (bLeftHandSide)
                    {
                        // Has an associated expression if not top level		
                        System.Diagnostics.Debug.Assert(_implVarGen.Vars.Contains(_stActionName, ibta.Id, 0));

                        stImplVar = _implVarGen.Vars.GetName(_stActionName, ibta.Id, 0);
                        prefix.Append(GetPositionPragma(ibta));
                        prefix.Append(stImplVar);
                        prefix.Append(" := ");
                    }

                    // In range B, a fresh switch builder catches every statement written from here
                    // on. ReleaseSwitch(true) flushes it to the output after the output
                    // statements.
                    if (_bInVersionsRangeB)
                    {
                        // Only defined for V3.4.2.0 and higher. For V3.2 and lower compatibility views also use JMP/RTC+ constructs requiring above clean up.
                        _sbSwitch = new LStringBuilder();

                        // A negated assignment wraps its value in NOT(...). When warnings are on
                        // and the flag is not fixed, a root assignment gets a ClearModifier
                        // repair, while a nested one gets LeaveAsIs with a manual-correction text.
                        // In both cases the shared CriticalWarning flag is raised.
                        if ((ibta.Flags as IFlags2).Negation2)
                        {
                            // implicit ones don't have the negation flag anyway. Possibly
                            _sExpression = "NOT(" + _sExpression + ")";

                            // Not allowed in type enforced single assignment operators hence we rather assert it.
                            // But wait: What if the output is negated as well => This would practically result into 
                            // a forced left value type conversion to standard behavior which is definitively slower
                            // as likely an invert instruction instead of a move
                            prefix.Append(_sExpression);

                            if (_bFlagWarnings && !(ibta.Flags as Flags).Fixed)
                            {
                                string stContent;
                                GuessAction action;
                                string stRepairMessage = string.Empty;

                                if (bTop)
                                {
                                    stContent = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnProbableUnintentionalNegation");
                                    action = GuessAction.ClearModifier;
                                }
                                else
                                {
                                    stContent = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnProbableWrongNegation");
                                    action = GuessAction.LeaveAsIs;
                                    stRepairMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLManualCorrection");
                                }
                                AddMessage(MessageType.Warning, GetPositionPragma(ibta), stContent);
                                RepairContext repairContext = new RepairContext(ibta.Id, -1, -1, action, stRepairMessage);
                                ReportFormatCheckWarning(NWLElementPosition.Combine(ibta.Id, 0L), stContent, repairContext);
                                NWLImplementationObject.CriticalWarning = true;
                            }
                        }
                        else if (ibta.Flags.Ftrig || ibta.Flags.Rtrig)
                        {
                            // Edge flags on the assignment are reported the same way, only when
                            // warnings are on. The trigger code itself comes from UseTrigger.
                            if (_bFlagWarnings)
                            {
                                // The RValue already generates the instruction (rising and falling time) in the statement above at
                                // position 1. Cleaner version wouldn't be to have a different position pragma.
                                prefix.Append(_sExpression);
                                string stContent;
                                GuessAction action;
                                string stRepairMessage = string.Empty;

                                if (bTop)
                                {
                                    stContent = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnProbableUnintentionalEdgeDetection");
                                    action = GuessAction.ClearModifier;
                                }
                                else
                                {
                                    stContent = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLWarnProbableWrongEdgeDetection");
                                    action = GuessAction.LeaveAsIs;
                                    stRepairMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLManualCorrection");
                                }

                                AddMessage(MessageType.Warning, GetPositionPragma(ibta), stContent);
                                if (!(ibta.Flags as Flags).Fixed)
                                {
                                    RepairContext repairContext = new RepairContext(ibta.Id, -1, -1, action, stRepairMessage);
                                    ReportFormatCheckWarning(NWLElementPosition.Combine(ibta.Id, 0L), stContent, repairContext);
                                    NWLImplementationObject.CriticalWarning = true;
                                }
                            }
                        }
                        else
                        {
                            prefix.Append(_sExpression);
                        }
                    }
                    else if (ibta.RValue.Flags.Negation)
                    {
                        // implicit ones don't have the negation flag anyway. Possibly
                        _sExpression = "NOT(" + _sExpression + ")";

                        // Not allowed in type enforced single assignment operators hence we rather assert it.
                        // But wait: What if the output is negated as well => This would practically result into 
                        // a forced left value type conversion to standard behavior which is definitively slower
                        // as likely an invert instruction instead of a move
                        prefix.Append(_sExpression);
                    }
                    else
                    {
                        prefix.Append(_sExpression);
                    }

                    // Print operation step 1 
                    if (bLeftHandSide)
                    {
                        // Step 1 writes "var := value;". Every output then reads the variable. At
                        // the root with a single output, the value is used directly.
                        OutputExpression(prefix.ToString() + ";\r\n");
                        stPrefix = stImplVar;
                    }
                    else
                    {
                        stPrefix = _sExpression;
                    }

                    // Each output builds one of "target := v", "target R= v", "target S= v",
                    // "RETURN(v)" or "JMP(v) label". A negated output reads NOT(v), so target y
                    // fed by variable v gives "y := NOT(v)".
                    for (int i = 0; i < outputs.Length; i++)
                    {
                        expression = new LStringBuilder();
                        IOperand output = outputs[i];
                        IFlags2 outflags = output.Flags as IFlags2;
                        bool bNegatedOutput = outflags.Negation2;
                        string stOutputName = output.OperandExpr;
                        bool bEmpty = string.IsNullOrEmpty(stOutputName) || string.IsNullOrEmpty(stOutputName.Trim()) || stOutputName.Trim().StartsWith("?");

                        if (outflags.Return)
                        {
                            expression.Append(GetPositionPragma(output));
                            expression.Append("RETURN(");
                        }
                        else if (outflags.Jump)
                        {
                            expression.Append(GetPositionPragma(output));
                            expression.Append("JMP(");
                        }
                        else
                        {
                            // An empty target with implicit variables enabled assigns to the
                            // output's implicit variable and reports the missing target.
                            if (!bEmpty || _bImplicitVars == false)
                            {
                                // In or between valid ranges jump target into a separate expressions ("stLocal" is set)
                                expression.Append(GetPositionPragma(output) + stOutputName);
                            }
                            else
                            {
                                // Full V3.2 compatibility because an explicit error with its position pragma has been be registered
                                System.Diagnostics.Debug.Assert(_implVarGen.Vars.Contains(_stActionName, output.Id, i));
                                expression.Append(_implVarGen.Vars.GetName(_stActionName, output.Id, i));
                                AddMessage(MessageType.Error, GetPositionPragma(output), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrNoAssignmentExpression"));
                            }

                            if (outflags.Reset)
                            {
                                expression.Append(" R= ");
                            }
                            else if (outflags.Set2)
                            {
                                expression.Append(" S= ");
                            }
                            else
                            {
                                expression.Append(" := ");
                            }
                        }

                        if (bNegatedOutput)
                        {
                            expression.Append("NOT(");
                            expression.Append(stPrefix);
                            expression.Append(")");
                        }
                        else
                        {
                            expression.Append(stPrefix);
                        }

                        // A jump without a label discards the statement and reports the missing
                        // target. Otherwise the label follows the closing bracket.
                        if (outflags.Jump)
                        {
                            if (bEmpty)
                            {
                                // Reset statement
                                expression = new LStringBuilder();
                                AddMessage(MessageType.Error, GetPositionPragma(output), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrJumpTargetNotSpecified"));
                            }
                            else
                            {
                                expression.Append(") ");
                                expression.Append(stOutputName);
                            }
                        }
                        else if (outflags.Return)
                        {
                            expression.Append(")");
                        }

                        // Statements are written per output only in the variable form. In the
                        // single-statement form, the builder is kept for the constructor.
                        if (bLeftHandSide)
                        {
                            if (expression.Length > 0)
                            {
                                OutputExpression(expression.ToString() + ";\r\n");
                            }
                        }
                    }

                    // For a root with a single output, the statement becomes the expression that
                    // the constructor writes. For a multi-output root, the value is null because
                    // everything is already written. When nested, the value is the implicit
                    // variable, so the enclosing expression reads the stored value.
                    if (bTop)
                    {
                        if (!bLeftHandSide)
                        {
                            _sExpression = expression.ToString();
                        }
                        else
                        {
                            _sExpression = null;
                        }
                    }
                    else if (!bLeftHandSide)
                    {
                        _sExpression = expression.ToString();
                    }
                    else
                    {
                        _sExpression = stPrefix;
                    }

                    // The switch contents are flushed first. In EN/ENO compatibility mode, the
                    // root statement and END_IF are then written here, and the expression is
                    // cleared so the constructor does not repeat it.
                    if (_bInVersionsRangeB)
                    {
                        // A variable assignment required switch variable perhaps with an En/Eno condition.
                        ReleaseSwitch(true);
                        if (bEnv3_2Compatibility)
                        {
                            if (_sExpression != null)
                            {
                                OutputExpression(_sExpression + ";\r\n");
                            }
                            _sExpression = null;
                            OutputExpression("END_IF;\r\n");
                        }
                    }
                }
                else
                {
                    IOperand firstJumpElement = null;

                    foreach (IOperand op in outputs)
                    {
                        if (op.Flags.Return)
                        {
                            expression.Append("RETURN(");
                            firstJumpElement = op;
                            break;
                        }
                        if (op.Flags.Jump)
                        {
                            expression.Append("JMP(");
                            firstJumpElement = op;
                            break;
                        }
                    }

                    // Only if any of this reserved words was found
                    bool bPrefixNegation = false;

                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_0_0 && firstJumpElement != null)
                    {
                        if (((firstJumpElement.Flags as IFlags2).Negation2))
                        {
                            bPrefixNegation = true;
                            expression.Append("NOT(");
                        }
                    }

                    int iBrackCount = 0;
                    bool bFirst = true;

                    // Other outputs are chained in order. Outputs a and b, with b negated, and
                    // value x give "a =: NOT(b =: NOT(x))".
                    foreach (IOperand output in outputs)
                    {
                        IFlags2 tflags = output.Flags as IFlags2;

                        // Return and jump have been processed...
                        if (!tflags.Return && !tflags.Jump)
                        {
                            bool bEmpty = output.OperandExpr.Trim().StartsWith("?") || output.OperandExpr.Trim() == "";

                            if (!bEmpty)
                            {
                                if (tflags.Negation2 && !bFirst)
                                {
                                    expression.Append("NOT(");
                                }

                                if (_stActionName != null && output.OperandExpr.Length > 2 && output.OperandExpr.Substring(0, 2) == "_B")
                                {
                                    expression.Append(output.OperandExpr + "_" + _stActionName);
                                }
                                else
                                {
                                    expression.Append(GetPositionPragma(output) + output.OperandExpr);
                                }

                                if (tflags.Reset)
                                {
                                    expression.Append(" R= ");
                                }
                                else if (tflags.Set2)
                                {
                                    expression.Append(" S= ");
                                }
                                else
                                {
                                    expression.Append(" =: ");
                                }

                                // A negated output opens one bracket after its operator. An output
                                // that is not first also gets a NOT( before its name, so two
                                // brackets are counted. The first output only opens the one after
                                // its operator.
                                if (tflags.Negation2)
                                {
                                    expression.Append("NOT(");
                                    iBrackCount++;

                                    if (!bFirst)
                                    {
                                        iBrackCount++;
                                    }
                                }
                            }
                            else
                            {
                                _bHasSideEffect = true;
                                AddMessage(MessageType.Error, GetPositionPragma(output), SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrNoAssignmentExpression"));
                                if (Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_3_1_0)
                                {
                                    return;
                                }
                                if (_bImplicitVars && _implVarGen.Vars.Contains(_stActionName, ibta.Id, 0))
                                {
                                    expression.Append(_implVarGen.Vars.GetName(_stActionName, ibta.Id, 0) + " =: ");
                                }
                            }
                        }

                        bFirst = false;
                    }

                    // The value is visited after the outputs are assembled. Statements written
                    // during that visit therefore appear before this expression when it is
                    // written.
                    ibta.RValue.Visit(this);

                    if (ibta.RValue.Flags.Negation)
                    {
                        expression.Append("NOT(");
                        expression.Append(_sExpression);
                        expression.Append(")");
                    }
                    else
                    {
                        expression.Append(_sExpression);
                    }

                    // The counted brackets are closed, then the jump or return bracket, its NOT
                    // bracket, and finally the jump label.
                    for (int i = 0; i < iBrackCount; i++)
                    {
                        expression.Append(")");
                    }

                    if (firstJumpElement != null)
                    {
                        expression.Append(")");
                        if (bPrefixNegation)
                        {
                            expression.Append(")");
                        }
                        if (firstJumpElement.Flags.Jump)
                        {
                            expression.Append(" ");
                            expression.Append(firstJumpElement.OperandExpr);
                        }
                    }

                    _sExpression = expression.ToString();
                    _bHasSideEffect = true;
                    // A nested chain is bracketed so that it can stand inside an expression,
                    // except for transitions before V3.4.2.0.
                    if (!bTop && !_bBeforeV3420Transition)
                    {
                        _sExpression = "(" + _sExpression + ")";
                    }
                }
            }

            // This implicitly clears the top level expression
            if (!bIsFixed)
            {
                UseTrigger(ibta);
            }

            // The assignment's Id and its output Ids are recorded. A null output list is treated
            // as empty.
            if (!_bOffsetFound && _ids != null)
            {
                _ids.Add(ibta.Id);
                foreach (IOperand op in outputs ?? new IOperand[0])
                {
                    _ids.Add(op.Id);
                }
            }
        }

        /// <summary>
        /// Get position pragma if position ist set
        /// </summary>
        private string GetPositionPragma(INWLItem item, long lElementPosition = 0L)
        {
            if (item != null && _bPositionPragmas == true)
            {

                long lPosition = NWLElementPosition.Combine(item.Id, lElementPosition);
                return "{p " + lPosition + "}";
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds assertion text of the form "hastype(variable:inst, Type), 'message')", which
        /// AddMessage then places after "{ assert(". When bQualifiedActionName is set, the type is
        /// cut before its last dot, so "Fb.Run" becomes "Fb"; a name without a dot is used whole.
        /// The message text is NWLErrNotAnInstanceOf formatted with the instance and type names.
        /// </summary>
        private string AssertNameInstanceMatch(string stInstanceName, string stQualifiedType, bool bQualifiedActionName)
        {

            string stType;
            if (bQualifiedActionName)
            {
                int iDot = stQualifiedType.LastIndexOf('.');
                if (iDot >= 0)
                {
                    stType = stQualifiedType.Substring(0, iDot);
                }
                else
                {
                    stType = stQualifiedType;
                }
            }
            else
            {
                stType = stQualifiedType;
            }

            string stAssert = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.NWLObject.Strings), "NWLErrNotAnInstanceOf");
            string stContent = string.Format(stAssert, (object)stInstanceName, (object)stType);
            return string.Format("hastype(variable:{0}, {1}), '{2}')", stInstanceName, stType, stContent);
        }

        #endregion

        #region Method VisitDemux (public) | IBoxTreeVisitor4

        /// <summary>
        /// Visits a demultiplexer and provides an ST expression and the variable name.
        /// </summary>
        /// <param name="ibtdm">Visitable demultiplexer box tree</param>
        public void VisitDemux(IBoxTreeDemux ibtdm)
        {
            // Remember whether this box tree has been called in top level and disable this level.
            bool bTop = _bTopLevelElement;
            // A demux is never the root statement, and no registered root assignment applies to
            // it.
            _bTopLevelElement = false;

            _ibtaTopLevel = null;

            LStringBuilder expression = new LStringBuilder();

            if (string.IsNullOrEmpty(_stActionName))
            {
                expression.Append(GetPositionPragma(ibtdm) + "__B" + ibtdm.VarId.ToString());
            }
            else if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
            {
                expression.Append(GetPositionPragma(ibtdm) + "__" + _stActionName + "__B" + ibtdm.VarId.ToString());
            }
            else
            {
                expression.Append(GetPositionPragma(ibtdm) + "__B" + ibtdm.VarId.ToString() + "_" + _stActionName);
            }
            
            // Without an input at the root, the builder is dropped and _sExpression keeps whatever
            // it held. Nested, the value is just the variable name. With an input, the result is
            // "name := input".
            if (ibtdm.Input == null)
            {
                if (bTop)
                {
                    expression = null;
                }
            }
            else
            {
                ibtdm.Input.Visit(this);
                expression.Append(" := ");
                if (_bInVersionsRangeB)
                {
                    expression.Append(_sExpression);
                }
                else
                {
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_20)
                    {
                        if ((ibtdm.Input.Flags as IFlags2).Negation2)
                        {
                            expression.Append("NOT(");
                            expression.Append(_sExpression);
                            expression.Append(")");
                        }
                        else
                        {
                            expression.Append(_sExpression);
                        }
                    }
                    else
                    {
                        expression.Append(_sExpression);
                    }
                }
            }

            if (expression != null)
            {
                _sExpression = expression.ToString();
            }
        }

        #endregion

        #region Method VisitMux (public) | IBoxTreeVisitor4

        /// <summary>
        /// Resolves multiplexer elements.
        /// </summary>
        /// <param name="ibtm">Visitable multiplexer box tree</param>
        public void VisitMux(IBoxTreeMux ibtm)
        {
        }

        #endregion IBoxTreeVisitor4 members (public)

        #region Method Visit(IBoxTreeTerminator) (public) | IBoxTreeVisitor (non interface)

        /// <summary>
        /// Resolves fanout elements.
        /// </summary>
        /// <param name="ibtt">Visitable terminator box tree</param>
        public void Visit(IBoxTreeTerminator ibtt)
        {
            // A terminator without an input yields the active fan-out's branch input variable, or
            // TRUE outside a fan-out. With an input, _sExpression is left as it was.
            if (ibtt.Input == null)
            {
                if (_ibtpActive != null)
                {
                    _sExpression = ParallelBranchVariableName(_ibtpActive, true);
                }
                else
                {
                    _sExpression = "TRUE";
                }
                return;
            }
        }
        #endregion Method Visit(IBoxTreeTerminator) (public) | IBoxTreeVisitor (non interface)

        #region Method Visit(IBoxTreeParallel) (public) | IBoxTreeVisitor (non interface)

        /// <summary>
        /// Resolves parallel branch elements.
        /// </summary>
        /// <param name="ibtp">Visitable fanout box tree</param>
        public void Visit(IBoxTreeParallel ibtp)
        {
            // Remember, whether we are in top level. Anyway err on the safe side
            bool bTop = _bTopLevelElement;

            // Don't create references for implicitly included boxes
            _ibtaTopLevel = null;

            // Create context for optional static function declarations and body
            LStringBuilder parallel = new LStringBuilder();
            
            // The fan-out input is visited as a nested element, and its result becomes the
            // fan-out's condition. A missing input counts as TRUE.
            _bTopLevelElement = false;
            if (ibtp.Input != null)
            {
                ibtp.Input.Visit(this);
            }
            else
            {
                _sExpression = "TRUE";
            }

            // One lStringBuilder per fanout visitation is required for nesting.
            _stack.Push(parallel);

            // Build the incident ST code elements and return the generated code
            // If actions or functions are addressed, do not depend on the return order

            LList<int> parallelBranchLevel1 = new LList<int>();
            // Branches are split by NWLItemBoxedAnalyzer. Branches without a callable box (pure
            // conditions) go to level 1, and branches with one go to level 2.
            LList<int> parallelBranchLevel2 = new LList<int>();
            IBoxTree[] boxes = ibtp.Trees;

            for (int i = 0; i < boxes.Length; i++)
            {
                IBoxTree subTree = boxes[i];

                // Analyze each of the branches
                NWLItemBoxedAnalyzer analyzer = new NWLItemBoxedAnalyzer();
                subTree.Visit(new NWLItemVisitor(analyzer));

                if (analyzer.HasCallableBox)
                {
                    parallelBranchLevel2.Add(i);
                }
                else
                {
                    parallelBranchLevel1.Add(i);
                }
            }

            // Do not create optimized expression for a single condition
            if (parallelBranchLevel2.Count == 0)
            {
                // With only pure conditions, no variables are used: input s with branches a and b
                // gives "s AND ((a) OR (b))". Since no branch went to level 2, level 1 holds every
                // index in order, so parallelBranchLevel1[i] is i.
                parallel.Append(_sExpression + " AND (");
                bool bFirstTrueCondition = true;

                for (int i = 0; i < boxes.Length; i++)
                {
                    boxes[parallelBranchLevel1[i]].Visit(this);

                    if (!bFirstTrueCondition)
                    {
                        parallel.Append(" OR ");
                    }

                    parallel.Append("(" + _sExpression + ")");
                    bFirstTrueCondition = false;
                }

                if (!bFirstTrueCondition)
                {
                    parallel.Append(")");
                }

                _sExpression = parallel.ToString();
                _stack.Pop();

                // At the root, the result is assigned to the fan-out's implicit variable.
                if (bTop)
                {
                    // still an V3.2 / 3.3 incompatibility
                    _sExpression = _implVarGen.Vars.GetName(_stActionName, ibtp.Id, 0) + " := " + _sExpression;
                }

                return;
            }

            // Sequence mode assigns P_IN from the input. Each pure condition becomes an IF/ELSIF
            // that sets P_OUT := P_IN. The callable branches go under ELSE, followed by "P_OUT :=
            // r1 OR r2;" and END_IF. For fan-out 9 with condition c, this gives "__P_IN9 := s;"
            // and then "IF ((__P_IN9 AND c)) THEN".
            if (ibtp.Mode == OperationMode.Sequence)
            {
                // Store the active element into a pseudo output variable of type bitfield. This type
                // is currently only allowed by the object - this data type is not pretty printed by 
                // ELREVIA itself
                _ibtpActive = ibtp;

                // ---------------------------------------------------------------
                // Optimized / sequential mode. Process only on active branch
                // Open a process bit field or array depending of the target implemenentation
                
                parallel.Append(ParallelBranchVariableName(ibtp, true) + " := ");

                parallel.Append(_sExpression + ";\r\n");

                bool bFirstTrueCondition = true;
                // Go through all the start conditions and validate them
                for (int i = 0; i < parallelBranchLevel1.Count; i++)
                {
                    if (bFirstTrueCondition == true)
                    {
                        parallel.Append("IF ");
                    }
                    else
                    {
                        parallel.Append("ELSIF ");
                    }

                    // This is set before each branch visit so the branch's first operand is ANDed
                    // with P_IN.
                    _bMayBeConnectedToParallelBranch = true;
                    boxes[parallelBranchLevel1[i]].Visit(this);

                    parallel.Append("(" + _sExpression + ") THEN\r\n");

                    // Set the active element
                    parallel.Append("\t" + ParallelBranchVariableName(ibtp, false) + " := " + ParallelBranchVariableName(ibtp, true) + ";\r\n");

                    bFirstTrueCondition = false;
                }

                if (parallelBranchLevel1.Count > 0)
                {
                    parallel.Append("ELSE\r\n");
                }

                // Because we might have allocated + reserved register before
                bFirstTrueCondition = true;
                LStringBuilder lastelement = null;

                for (int i = 0; i < parallelBranchLevel2.Count; i++)
                {
                    // Each callable branch gets its own switch builder, so its statements can be
                    // copied into the fan-out text. ReleaseSwitch(false) then discards them, so
                    // they are not written twice.
                    _sbSwitch = new LStringBuilder();
                    _bMayBeConnectedToParallelBranch = true;

                    // Recurse deeper and analyze each level 
                    boxes[parallelBranchLevel2[i]].Visit(this);
                    parallel.Append("\t");
                    parallel.Append(_sbSwitch.ToString());
                    ReleaseSwitch(false);
                    parallel.Append("\r\n");

                    // Only the result of he last block is relevan
                    if (bFirstTrueCondition)
                    {
                        lastelement = new LStringBuilder();
                        lastelement.Append(ParallelBranchVariableName(ibtp, false) + " := " + _sExpression);
                    }
                    else
                    {
                        lastelement.Append(" OR " + _sExpression);
                    }

                    bFirstTrueCondition = false;
                }

                // Branch state is reset so that elements after the fan-out are not ANDed with its
                // input.
                _bMayBeConnectedToParallelBranch = false;
                _ibtpActive = null;
                if (lastelement != null)
                {
                    parallel.Append(lastelement.ToString() + ";\r\n");
                }

                if (parallelBranchLevel1.Count > 0)
                {
                    parallel.Append("END_IF\r\n");
                }
                // ---------------------------------------------------------------
            }
            else if (ibtp.Mode == OperationMode.Parallel)
            {
                // ---------------------------------------------------------------
                // Analyze all of the boxes - independent from the source execution order
                // Track the whole tree

                LStringBuilder lastelement = null;
                // Parallel mode visits every branch, pure or not, through a switch builder. P_OUT
                // ORs all branch values, with no IF around them.
                bool bFirstElement = true;
                _ibtpActive = ibtp;

                parallel.Append(ParallelBranchVariableName(ibtp, true) + " := ");
                parallel.Append(_sExpression + ";\r\n");

                for (int i = 0; i < boxes.Length; i++)
                {
                    _sbSwitch = new LStringBuilder();
                    _bMayBeConnectedToParallelBranch = true;
                
                    boxes[i].Visit(this);
                    parallel.Append(_sbSwitch.ToString());
                    ReleaseSwitch(false);
                    // Only the result of he last block is relevan
                    if (bFirstElement == true)
                    {
                        lastelement = new LStringBuilder();
                        lastelement.Append(ParallelBranchVariableName(ibtp, false) + " := " + _sExpression);
                    }
                    else
                    {
                        lastelement.Append(" OR " + _sExpression);
                    }

                    bFirstElement = false;                    
                }

                _bMayBeConnectedToParallelBranch = false;
                if (lastelement != null)
                {
                    parallel.Append(lastelement.ToString() + ";\r\n");
                }

                _ibtpActive = null;
            }

            // Pop returns this fan-out's builder. The outermost fan-out writes it out. A nested
            // one hands it over as _sbSwitch, which the enclosing branch loop copies into its own
            // builder.
            parallel = _stack.Pop();
            if (_stack.Count == 0)
            {
                OutputExpression(parallel.ToString());
            }
            else
            {
                // Consecutive fanouts releasing the switch inbetween are not covered.
                _sbSwitch = parallel;
            }
            
            // The fan-out's value is its P_OUT variable, assigned to the implicit variable at the
            // root.
            _sExpression = ParallelBranchVariableName(ibtp, false);

            if (bTop)
            {
                _sExpression = _implVarGen.Vars.GetName(_stActionName, ibtp.Id, 0) + " := " + _sExpression;
            }
        }

        /// <summary>
        /// Names have the form "__P_IN7" or "__P_OUT7" outside actions, and "__A__P_IN7" inside
        /// action A.
        /// </summary>
        internal string ParallelBranchVariableName(IBoxTreeParallel ibtp, bool bInput)
        {
            string stResource = (bInput) ? "P_IN" : "P_OUT";

            if (string.IsNullOrEmpty(_stActionName))
            {
                return "__" + stResource + (ibtp.Id);
            }

            return "__" + _stActionName + "__" + stResource + (ibtp.Id);
        }

        #endregion Method Visit(IBoxTreeParallel) (public) | IBoxTreeVisitor (non interface)

        #endregion Methods: implemented interface members (public)

        #region Methods: NWLLanguageSnippetProvider (private)

        /// <summary>
        /// While a switch builder is active, text goes there, untouched by the offset search.
        /// Otherwise the written text is tested against _iOffset. With builder length 120 and
        /// offset 130, a 25-character statement covers 120 to 145, so the offset is found and _ids
        /// is frozen; a 5-character statement clears _ids instead.
        /// </summary>
        private void OutputExpression(string st)
        {
            if (_sbSwitch != null)
            {
                _sbSwitch.Append(st);
                return;
            }

            if (_ids != null && !_bOffsetFound)
            {
                // Compare whether current offset is within output range
                if (_stringbuilder.Length <= _iOffset && _stringbuilder.Length + st.Length> _iOffset)
                    _bOffsetFound = true;
                else
                    _ids.Clear();
            }
            _stringbuilder.Append(st);
        }

        private string EnEnoVariableName(IBoxTreeBox ibtb)
        {
            if (_stActionName == null)
            {
                return Common.EnEno + ibtb.Id.ToString();
            }
            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
            {
                return "__" + _stActionName + Common.EnEno + ibtb.Id.ToString();
            }
            return Common.EnEno + ibtb.Id.ToString() + "_" + _stActionName;
        }

        /// <summary>
        /// The field is cleared before flushing, so OutputExpression writes to the target builder
        /// rather than back into the switch being released. With bFlush false the contents are
        /// discarded.
        /// </summary>
        private void ReleaseSwitch(bool bFlush)
        {
            if (_sbSwitch != null)
            {
                string st = _sbSwitch.ToString();
                _sbSwitch = null;
                if (bFlush)
                {
                    OutputExpression(st);
                }
            }
        }

        // @optimization: Remember expression which has assigned this expression
        private bool _bTopLevelElement;

        // Return only path values if addressed
        private bool _bAllowEmptyElements;

        // Used for implicit variables generation
        NWLImplicitVariablesGenerator _implVarGen;

        private bool _bPositionPragmas;
        private bool _bImplicitVars;

        // Indicates whether we are versioned before 3.4.2.0
        private bool _bBeforeV3420Transition;

        /// <summary>
        /// Set by the constructor from the project version. It gates edge and negation warnings and
        /// their repair contexts.
        /// </summary>
        protected bool _bFlagWarnings;
        /// <summary>
        /// Compiler version range selecting the newer handling of pin negation and edge flags.
        /// </summary>
        protected bool _bInVersionsRangeB;

        // Indicates whether the resolution should not include:
        // Prefix stuff which is not valid anymore in lagacy compatibility modes.
        // En/Eno pseudo variables
        private bool _bErrors;
        /// <summary>
        /// Ignoring EN/ENO drops the ENO IF blocks. Stopping on an instance shortens FB calls to
        /// "instance.output" and suppresses trigger call statements, while triggers still yield
        /// ".Q".
        /// </summary>
        private bool _bIgnoreEnEno;
        private bool _bStopOnInstance;

        // Indicates an inconsistency of the least alarming degree. Something weird
        // but still easy to fix. This state doesn't necessarily print any erros at program
        // location. Its remedied after deleting and clearing metrial.
        private bool _bInconsistent;

        /// <summary>
        /// When non-null, OutputExpression appends here instead of to the target builder. It is set
        /// per fan-out branch and per range-B assignment, and emptied by ReleaseSwitch.
        /// </summary>
        private LStringBuilder _sbSwitch;

        /// <summary>
        /// The fan-out whose branches are being visited. Operands and terminators read its P_IN
        /// variable; it is null outside.
        /// </summary>
        private IBoxTreeParallel _ibtpActive;

        /// <summary>
        /// True once any CriticalError message has been added, for example for an expression nested
        /// too deeply.
        /// </summary>
        public bool CriticalError
        {
            get
            {
                return _bCriticalError;
            }
        }
        private bool _bCriticalError;

        /// <summary>
        /// BrokenElement reports a box with missing ENO outputs, ENO without EN, or a wrong input
        /// count. Inconsistent reports an unknown operator tolerated from V3.4.4.0.
        /// </summary>
        public bool BrokenElement
        {
            get { return _bBrokenElementDetected; }
        }
        public bool Inconsistent
        {
            get { return _bInconsistent; }
        }


        /// <summary>
        /// In order to support complex parallel branch networks several blocks might be
        /// executed concurrently. So we cannot assume for example to provide branch variables 
        /// for a certain box.
        /// </summary>
        bool _bMayBeConnectedToParallelBranch;

        /// <summary>
        /// One builder per fan-out under construction. A depth of one means the outermost fan-out,
        /// whose text is written directly.
        /// </summary>
        private LStack<LStringBuilder> _stack = new LStack<LStringBuilder>();

        /// <summary>
        /// The root assignment handed from VisitAssign to the VisitBox of its right value.
        /// </summary>
        private IBoxTreeAssign _ibtaTopLevel;

        private bool _bBrokenElementDetected;
        /// <summary>
        /// These keep -1 and Guid.Empty when there is no owner, and format-check messages then
        /// carry those values.
        /// </summary>
        private int _nProjectHandle = -1;
        private Guid _objGuid = Guid.Empty;

        #region Methods: message handling

        /// <summary>
        /// Provides an error message which will be listed in the string builder instance after all
        /// message resolution and expression creation has been finished.
        /// </summary>
        /// <param name="msgType">The type of the returned error message. </param>
        /// <param name="stPos">The current position in a LStringBuilder. Typically the position parameter is the length of a stringbuilder (sb.Length) in order to append the message all time on a correct position</param>
        /// <param name="stContent">The message which should be printed</param>
        private void AddMessage(MessageType msgType, string stPos, string stContent)
        {
            string prefix = string.Empty;
            
            if (stPos != null)
            {
                prefix += stPos;
            }

            if (msgType == MessageType.CriticalError)
            {
                _bCriticalError = true;
                prefix = "{ error '";
                
                _messages.Add(prefix + stContent + "'};\r\n");
            }
            else if (_bErrors)
            {
                switch (msgType)
                {
                    case MessageType.Error:
                        prefix += "{ error '";
                        break;
                    case MessageType.Warning:
                        prefix += "{ warning '";
                        break;
                    case MessageType.Assertion:
                        prefix += "{ assert(";
                        break;
                    default:
                        prefix += "{ error '";
                        break;
                }

                _messages.Add(prefix + stContent + "'};\r\n");
            }
        }

        /// <summary>
        /// Null outside actions. Inside an action, it qualifies helper names and "_B" operands.
        /// </summary>
        private string _stActionName;

        /// <summary>
        /// The message container
        /// </summary>
        private LList<string> _messages;

        /// <summary>
        /// The bool expression
        /// </summary>
        private string _sExpression;

        private LStringBuilder _stringbuilder; 
        /// <summary>
        /// The current implementation object. Required for any AnyActionLike stuff
        /// </summary>
        private INWLImplementationObject _implObj;

        /// <summary>
        /// Tells the constructor whether the root expression must be written as a statement.
        /// Branches that have already written their statement clear it.
        /// </summary>
        private bool _bHasSideEffect;

        /// <summary>
        /// A reference to a collection of current Ids. Used for handling the "(F)ollow" or choice command
        /// within the ST-Editor which has been introduced for Version 3.2.0.0.
        /// </summary>
        private LList<long> _ids;

        /// <summary>
        /// Indicates whether the offset has been reached within the output
        /// </summary>
        private bool _bOffsetFound;

        /// <summary>
        /// The offset in the stringbuilder for reporting the current Ids 
        /// </summary>
        private int _iOffset;

        #endregion Methods: Message handling

        private void UseTrigger(IBoxTree ibt)
        {
            string stTrigger = null;
            string stRaisingOrFalling = string.Empty;

            // Actions require static represenation becaused they are prototyped at global position
            // hence any area of use the same.
            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_4_0)
            {
                stRaisingOrFalling = "_";
            }

            if (ibt.Flags.Rtrig)
            {
                if (_stActionName != null)
                {
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
                    {
                        stTrigger = "__" + _stActionName + "__RT" + ibt.Id.ToString();
                    }
                    else
                    {
                        stTrigger = stRaisingOrFalling + "_RT" + ibt.Id.ToString() + "_" + _stActionName;
                    }
                }
                else
                {
                    stTrigger = stRaisingOrFalling + "_RT" + ibt.Id.ToString();
                }
            }
            else if (ibt.Flags.Ftrig)
            {
                if (_stActionName != null)
                {
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
                    {
                        stTrigger = "__" + _stActionName + "__FT" + ibt.Id.ToString();
                    }
                    else
                    {
                        stTrigger = stRaisingOrFalling + "_FT" + ibt.Id.ToString() + "_" + _stActionName;
                    }
                }
                else
                {
                    stTrigger = stRaisingOrFalling + "_FT" + ibt.Id.ToString();
                }
            }
            
            if (stTrigger != null)
            {
                if (!_bStopOnInstance)
                {
                    // The trigger call "name(CLK := (expr));" is written between "{nobp}" and
                    // "{bp}" unless _bStopOnInstance is set. The expression then becomes "{p
                    // N}name.Q", so callers read the trigger output.
                    OutputExpression("{nobp}" + stTrigger + "(CLK := (" + _sExpression + "));\r\n{bp}");
                }
                _sExpression = (GetPositionPragma(ibt)) + stTrigger + ".Q";
            }
        }

        private void UseTrigger(IBoxTreeBox6 ibtb, int nInputPinIndex)
        {
            // Construct this element is forseen for FB call inputs only.
            if (ibtb == null)
            {
                throw new System.ArgumentNullException("ibtb");
            }

            string stTrigger = null;

            if (nInputPinIndex < ibtb.InputFlags.Length)
            {
                IFlags2 inPinFlags = ibtb.InputFlags[nInputPinIndex];

                if (inPinFlags.Rtrig)
                {
                    if (_stActionName != null)
                    {
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
                        {
                            stTrigger = "__" + _stActionName + "__RT" + ibtb.Id.ToString() + "_" + nInputPinIndex.ToString();
                        }
                        else
                        {
                            stTrigger = "__RT" + ibtb.Id.ToString() + "_" + nInputPinIndex.ToString() + "_" + _stActionName;
                        }
                    }
                    else
                    {
                            stTrigger = "__RT" + ibtb.Id.ToString() + "_" + nInputPinIndex.ToString();
                    }
                }
                else if (inPinFlags.Ftrig)
                {
                    if (_stActionName != null)
                    {
                        if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
                        {
                            stTrigger = "__" + _stActionName + "__FT" + ibtb.Id.ToString() + "_" + nInputPinIndex.ToString();
                        }
                        else
                        {
                            stTrigger = "__FT" + ibtb.Id.ToString() + "_" + nInputPinIndex.ToString() + "_" + _stActionName;
                        }
                    }
                    else
                    {
                        stTrigger = "__FT" + ibtb.Id.ToString() + "_" + nInputPinIndex.ToString();
                    }
                }
            }

            if (stTrigger != null)
            {
                if (!_bStopOnInstance)
                {
                    OutputExpression(stTrigger + "(CLK := (" + _sExpression + "));\r\n");
                }
                _sExpression = (GetPositionPragma(ibtb)) + stTrigger + ".Q";
            }
        }



        /// <summary>
        /// Appends a new repair context message.
        /// </summary>
        /// <param name="lPosition">The message position</param>
        /// <param name="stMessage">The message itself</param>
        /// <param name="repairContext">The repair context</param>
        private void ReportFormatCheckWarning(long lPosition, string stMessage, RepairContext repairContext)
        {
            // Format-check messages go to the shared MessageStorage under the format-check
            // category, tagged with the project handle and object Guid. Unlike AddMessage, this
            // does not depend on _bErrors.
            NWLFormatCheckMessage msg = new NWLFormatCheckMessage(_nProjectHandle, _objGuid, lPosition, stMessage, Severity.Warning, repairContext);
			SystemInstances.MessageStorage.AddMessage(NWLImplementationObject.s_formatCheckMessageCategory, msg);
        }

        #endregion Methods: NWLLanguageSnippetProvider (private)
    }
    #endregion Class NWLlanguageSnippetProvider
}
