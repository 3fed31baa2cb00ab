/*
 * Translates an SFC chart into Structured Text implementation code by visiting its elements and
 * collecting code fragments into separate builders, one per section of the generated body. At the
 * same time it builds a tree of generator containers, steps and transitions: open steps in
 * _currentSteps become predecessors of the next transition, and open transitions in _currentTrans
 * become predecessors of the next step or jump target. Reading Implementations finishes pending
 * work once, then joins the sections in a fixed order between {implicit on} and {implicit off}.
 * Most emitted code depends on which flags the SFCProperty marks as used and on the compiler
 * version in use. The chart must be fully visited before Implementations is read.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using OperatorType = PELTELOR.ElreVia.Core.LanguageModel.Operator;

namespace PELTELOR.ElreVia.SFCObject
{
    #region SFCImplementationsCollector
    /// <summary>
    /// Visitor that the chart elements call back through Accept; VisitSegment, VisitBranch,
    /// VisitMacro and VisitStep recurse into children, so one Accept on the top segment walks the
    /// whole chart.
    /// </summary>
    internal class SFCImplementationsCollector : ISFCElementVisitor
    {
        #region SFCImplementationsCollector fields
        /// <summary>
        /// Compile-time checks emitted at the top of the body: flag variable checks from the
        /// constructor plus type checks for every visited step and action variable.
        /// </summary>
        private LStringBuilder      _sbErrors               = new LStringBuilder();
        /// <summary>
        /// Maps a jump label, compared without case, to a list of step name strings; VisitJump uses
        /// it to resolve a label to the steps it activates.
        /// </summary>
        private LDictionaryCI < System.Collections.IList> _branchLabels            = null;
        private String              _stNamespace            = null;
        private String              _stPOU                  = null;
        /// <summary>
        /// Source of flag usage (FlagUsed) and of the CalcActiveTransOnly setting.
        /// </summary>
        private SFCProperty         _property               = null;

        /// <summary>
        /// The following builders each hold one section of the generated body; Implementations
        /// appends them in its own order, not in this order.
        /// </summary>
        private LStringBuilder      _sbEntryActions         = new LStringBuilder();
        private LStringBuilder      _sbExitActions          = new LStringBuilder();
        private LStringBuilder      _sbMainActions          = new LStringBuilder();
        /// <summary>
        /// Holds one AC.RESET() call per distinct action variable, emitted near the top of the
        /// body.
        /// </summary>
        private LStringBuilder      _sbInitACB              = new LStringBuilder();
        private LStringBuilder      _sbInitStep             = new LStringBuilder();
        /// <summary>
        /// Gets the x := _x update of each step on newer compilers, so it runs after the main and
        /// IEC action sections.
        /// </summary>
        private LStringBuilder      _sbPostActions          = new LStringBuilder();
        private LStringBuilder      _sbIecActions           = new LStringBuilder();
        private LStringBuilder      _sbActionDeactivate     = new LStringBuilder();
        private LStringBuilder      _sbActionActivate       = new LStringBuilder();
        /// <summary>
        /// Transition assignments, either plain or guarded by the step condition when
        /// CalcActiveTransOnly is set.
        /// </summary>
        private LStringBuilder      _sbTransitionAssignment = new LStringBuilder();
        /// <summary>
        /// Replaced in GeneratePendingElements by the output of the generator tree.
        /// </summary>
        private LStringBuilder      _sbStepTransition       = new LStringBuilder();
        private LStringBuilder      _sbBranchReset          = new LStringBuilder();

        /// <summary>
        /// Code that sets every step and action back to its initial state; GeneratePendingElements
        /// wraps it into _sbInitResetFlag under SFCInit and/or SFCReset.
        /// </summary>
        private LStringBuilder      _sbInitFlagCode         = new LStringBuilder();
        /// <summary>
        /// Restamps the timer of each step; copied into both the SFCPause and the SFCQuitError
        /// blocks.
        /// </summary>
        private LStringBuilder      _sbPauseFlagCode        = new LStringBuilder();
        private LStringBuilder      _sbInitResetFlag        = new LStringBuilder();
        private LStringBuilder      _sbPauseFlag            = new LStringBuilder();
        private LStringBuilder      _sbTransFlag            = new LStringBuilder();

        /// <summary>
        /// Action associations keyed by action variable name, compared without case; only the first
        /// association seen for a variable is stored, so init code and activation code are produced
        /// once per variable.
        /// </summary>
        private LDictionaryCI < ISFCActionAssociation> _actions                = new LDictionaryCI < ISFCActionAssociation>();
        /// <summary>
        /// Transitions still waiting for a successor; the next step or jump visited in the same
        /// path becomes their successor, after which the list is cleared.
        /// </summary>
        private LList < SFCGeneratorTrans>         _currentTrans           = new LList < SFCGeneratorTrans>();
        /// <summary>
        /// Steps still waiting for a following transition; the next transition takes all of them as
        /// predecessors and then clears the list.
        /// </summary>
        private LList < SFCGeneratorStep> _currentSteps  = new LList < SFCGeneratorStep>();
        /// <summary>
        /// Root of the generator tree; its Generate output becomes the step transition section.
        /// </summary>
        private SFCGeneratorSegment _sfcGenerator   = null;
        /// <summary>
        /// Container that newly visited elements are added to; segment and branch visits swap it
        /// and restore the previous one on return.
        /// </summary>
        private SFCGeneratorContainer _currentContainer= null;
        /// <summary>
        /// Element that follows the one being visited in the same segment, or null for the last;
        /// VisitStep uses it to find the transition whose expression error analysis should inspect.
        /// </summary>
        private ISFCSegmentElement _nextElement = null;
        /// <summary>
        /// Variable name of the step being visited; VisitActionAssociation uses it as the condition
        /// source for qualifier code, and it is null outside VisitStep.
        /// </summary>
        private String _stCurrentStep = null;

        /// <summary>
        /// Set after the first read of Implementations so GeneratePendingElements runs only once.
        /// </summary>
        private bool _bClosed   = false;
        /// <summary>
        /// Object stub whose sub-objects IsTransitionObject searches by name.
        /// </summary>
        private IMetaObjectStub _most;
        #endregion

        #region SFCImplementationsCollector constructor
        public SFCImplementationsCollector(LDictionaryCI < System.Collections.IList> branchLabels, String stNamespace, String stPOU, SFCProperty property, IMetaObjectStub most)
        {
            _most = most;
            _branchLabels = branchLabels;
            _stNamespace  = stNamespace;
            _stPOU        = stPOU;
            _property     = property;

            // The root segment starts as the current container so top-level elements are added to
            // it.
            _sfcGenerator = new SFCGeneratorSegment();
            _currentContainer = _sfcGenerator;

            AddFlagMessages(_sbErrors, Flags.InitFlag);
            AddFlagMessages(_sbErrors, Flags.ResetFlag);
            AddFlagMessages(_sbErrors, Flags.Error);
            AddFlagMessages(_sbErrors, Flags.EnableLimit);
            AddFlagMessages(_sbErrors, Flags.PauseFlag);
            AddFlagMessages(_sbErrors, Flags.QuitErrorFlag);
            AddFlagMessages(_sbErrors, Flags.SingleTip);
            AddFlagMessages(_sbErrors, Flags.TipEdge);
            AddFlagMessages(_sbErrors, Flags.ErrorTip);
            AddFlagMessages(_sbErrors, Flags.ErrorStep);
            AddFlagMessages(_sbErrors, Flags.ErrorPOU);
            AddFlagMessages(_sbErrors, Flags.CurrentStep);
            if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.2.0"))
            {
                AddFlagMessages(_sbErrors, Flags.ErrorAnalyzation);
                AddFlagMessages(_sbErrors, Flags.ErrorAnalyzationTable);
            }
        }
        #endregion

        #region SFCImplementationsCollector properties
        /// <summary>
        /// Finishes pending generation on first read and concatenates all sections into the final
        /// body; the section order decides the execution order of the generated code within one
        /// cycle.
        /// </summary>
        public String Implementations
        {
            get
            {
                // GeneratePendingElements builds the init, reset, pause and transition flag
                // sections, so it must run before those builders are appended below.
                if(!_bClosed)
                {
                    GeneratePendingElements();
                }

                _bClosed = true;

                LStringBuilder sb = new LStringBuilder();

                // The body is wrapped in {implicit on} ... {implicit off}, which is closed by the
                // last append.
                sb.Append("{implicit on}\r\n");
                sb.Append(_sbErrors);
                sb.Append(_sbInitACB);
                // Rising edge of SFCTip: if SFCTip was FALSE last cycle and is TRUE now,
                // __SFCTipEdge is TRUE for this one cycle, and the save makes it FALSE again in
                // the next cycle.
                if (FlagUsed(Flags.TipEdge))
                {
                    sb.AppendFormat("\t__SFCTipEdge := SFCTip AND NOT __SFCTipSave;\r\n");
                    sb.AppendFormat("\t__SFCTipSave := SFCTip;\r\n");
                }
                // Init/reset and pause blocks come before all step code; when they end in RETURN,
                // the rest of the body is skipped for that cycle.
                sb.Append(_sbInitResetFlag);
                sb.Append(_sbPauseFlag);
                sb.Append(_sbTransFlag);
                // Exit actions run before entry actions and before x is updated, so they compare
                // _x with the x value from the previous cycle: _x FALSE with x TRUE means the step
                // was left by the last transition.
                sb.Append(_sbExitActions);
                sb.Append(_sbEntryActions);
                sb.Append(_sbInitStep);
                sb.Append(_sbMainActions);
                sb.Append(_sbPostActions);
                sb.Append(_sbIecActions);
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.2.1.20"))
                {
                    LList<ISFCActionAssociation> actionAssociations = new LList<ISFCActionAssociation>(_actions.Values);
                    actionAssociations.Sort(ActionComparer.Default);

                    foreach(ISFCActionAssociation sfcaa in actionAssociations)
                    {
                        GenerateActionActivation(sfcaa);
                        GenerateActionDeactivation(sfcaa);
                    }
                }

                // Deactivation runs before activation, and both follow the step and action
                // sections; transition assignments and the step transition code come last, so a
                // transition firing in this cycle takes effect in the next one.
                sb.Append(_sbActionDeactivate);
                sb.Append(_sbActionActivate);
                sb.Append(_sbTransitionAssignment);
                sb.Append(_sbStepTransition);
                sb.Append("{implicit off}\r\n");

                return sb.ToString();
            }
        }
        #endregion

        #region SFCImplementationsCollector methods

        #region Visit sfc elements
        /// <summary>
        /// Handles both branch kinds. Each segment of the branch is visited with the same incoming
        /// state, and whatever each segment leaves open is merged, so the element after the branch
        /// connects to all segment ends.
        /// </summary>
        public void VisitBranch(ISFCBranch sfcbranch)
        {
            SFCGeneratorContainer old = _currentContainer;
            // The generator branch receives the negation of Parallel; the branch becomes the
            // current container so that segment visits add into it.
            SFCGeneratorContainer neww = new SFCGeneratorBranch(! sfcbranch.Parallel);
            _currentContainer.Add(neww);
            _currentContainer = neww;

            // The outer lists are kept aside and fresh ones installed, so each segment starts from
            // a copy of the incoming state rather than from the state left by the previous
            // segment.
            LList < SFCGeneratorStep> inSteps = _currentSteps;
            _currentSteps = new LList < SFCGeneratorStep>();

            LList < SFCGeneratorTrans> inTrans  = _currentTrans;
            _currentTrans = new LList < SFCGeneratorTrans>();

            // Parallel branch: every segment starts from the transitions open before the branch,
            // so the first step of each segment becomes a successor of the same transition.
            if(sfcbranch.Parallel) //Simultaneous Divergence
            {
                for(Int32 i=0; i<sfcbranch.SegmentCount; i++)
                {
                    _currentTrans.Clear();
                    _currentTrans.AddRange(inTrans);

                    sfcbranch.GetSegment(i).Accept(this);

                    // Steps left open at the end of a segment are collected into inSteps, so a
                    // transition after the branch takes the open steps of all segments as
                    // predecessors.
                    if (_currentSteps.Count > 0)
                    {
                        inSteps.AddRange(_currentSteps);
                        _currentSteps.Clear();
                    }
                }

                // After the branch no transition is open, and the collected steps become the open
                // steps.
                _currentTrans.Clear();
                _currentSteps = inSteps;
            }
            else //Select(ive) Divergence
            {
                // Alternative branch: every segment starts from the steps open before the branch.
                // Example: after step S1, segments [T1, S2, T3] and [T2, S3, T4] give T1 and T2
                // the predecessor S1, while T3 and T4 stay open.
                for(Int32 i=0; i<sfcbranch.SegmentCount; i++)
                {
                    _currentSteps.Clear();
                    _currentSteps.AddRange(inSteps);

                     sfcbranch.GetSegment(i).Accept(this);

                    // Transitions left open by each segment are collected, so in the example above
                    // the step after the branch becomes the successor of both T3 and T4.
                    if (_currentTrans.Count > 0)
                    {
                        inTrans.AddRange(_currentTrans);
                    }

                    _currentTrans.Clear();
                }

                // After the branch the collected transitions are open, and no step is open.
                _currentTrans = inTrans;
                _currentSteps.Clear();

            }

            _currentContainer = old;
        }

        /// <summary>
        /// Adds a transition node whose predecessors are all currently open steps, and writes the
        /// assignment of the transition variable from its condition expression.
        /// </summary>
        public void VisitTransition(ISFCTransition sfctrans)
        {
            String stName      = sfctrans.VariableName;

            SFCGeneratorTrans trans = new SFCGeneratorTrans();
            _currentContainer.Add(trans);
            _currentTrans.Add(trans);
            foreach(SFCGeneratorStep step in _currentSteps)
            {
                trans.AddPredecessor(step);
            }
            // The condition adds tip-mode terms when the TipEdge flag is used; see
            // GenerateTransCondition.
            trans.TransitionCondition = GenerateTransCondition(stName);

            // With CalcActiveTransOnly, the transition expression is assigned only when the step
            // condition of the transition, read after its predecessors were added, is TRUE; that
            // condition is stored in a temporary variable named with the declaration collector's
            // suffix.
            if (CalcActiveTransOnly)
            {
                String stTmp = stName + SFCDeclarationsCollector.TRANSITION_TMPVAR_POSTFIX;

                _sbTransitionAssignment.AppendFormat("\t{0} := {1};\r\n", stTmp, trans.StepCondition);
                _sbTransitionAssignment.AppendFormat("IF {0} THEN\r\n", stTmp);
                _sbTransitionAssignment.AppendFormat("\t{0}\r\n\t{1} := {2};\r\n",
                    Common.GetPositionPragma(sfctrans.Name.Id),
                    stName,
                    sfctrans.Name.Value.Value);
                _sbTransitionAssignment.AppendFormat("END_IF\r\n",
                    Common.GetPositionPragma(sfctrans.Name.Id),
                    stName,
                    sfctrans.Name.Value.Value);

                // Handing the temporary variable to the generator node; the else branch clears it,
                // so the node knows no temporary exists.
                trans.TransVarTmp = stTmp;
            }
            else
            {
                // Without CalcActiveTransOnly, the transition variable is assigned its expression
                // unconditionally every cycle.
                _sbTransitionAssignment.AppendFormat("{0}\r\n{1} := {2};\r\n",
                    Common.GetPositionPragma(sfctrans.Name.Id),
                    stName,
                    sfctrans.Name.Value.Value);
                trans.TransVarTmp = null;
            }

            // The open steps are consumed by this transition, so a later transition in the same
            // path does not take them as predecessors.
            _currentSteps.Clear();
        }

        /// <summary>
        /// Visits the elements of a segment in order inside a new segment container, providing each
        /// one with a lookahead to its successor element through _nextElement.
        /// </summary>
        public void VisitSegment(ISFCSegment sfcsegment)
        {
            SFCGeneratorContainer old = _currentContainer;
            SFCGeneratorContainer neww= new SFCGeneratorSegment();
            _currentContainer.Add(neww);
            _currentContainer = neww;

            for(Int32 i=0; i<sfcsegment.ElementCount; i++)
            {
                // Only elements that have a successor get a lookahead; _nextElement is reset after
                // each visit, so the last element sees null.
                if (i < sfcsegment.ElementCount - 1)
                {
                    _nextElement = sfcsegment.GetElement(i + 1);
                }
                sfcsegment.GetElement(i).Accept(this);
                _nextElement = null;
            }
            _currentContainer = old;
        }

        /// <summary>
        /// Emits all code for one step: type check, timer and time limit supervision, x update,
        /// init and pause code, entry, exit and main action calls, and a generator step node with
        /// activation, deactivation and enable condition. Action associations of the step are
        /// visited while _stCurrentStep is set.
        /// </summary>
        public void VisitStep(ISFCStep sfcstep)
        {
            String stName      = sfcstep.VariableName;
            _stCurrentStep     = stName;
            String stVarType   = sfcstep.GetVariableType(_stNamespace);

            _sbErrors.AppendFormat("{{IF NOT hastype(variable:{0}, {1})}}\r\n\t", stName, stVarType);
            _sbErrors.Append(Common.GetCompileErrorPragma("Error.ImpVarHasWrongType", sfcstep.Id, stName, stVarType));
            _sbErrors.AppendFormat("\t;\r\n{{END_IF}}\r\n");

            _sbInitStep.Append(Common.GetPositionPragma(sfcstep.Id));
            _sbInitStep.AppendFormat("\r\nIF {0}._x THEN\r\n", stName);

            // Elapsed time of an active step is the current time minus the timestamp _t set on
            // activation.
            _sbInitStep.AppendFormat("\t{0}.t := TIME() - {0}._t;\r\n", stName);
            String stMaxTime;
            if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.3.60"))
            {
                stMaxTime = Common.GetExpressionText(sfcstep.MaxTime.Value.Value);
            }
            else
            {
                stMaxTime = Common.GetToken(sfcstep.MaxTime);
            }
            // Limit supervision is emitted only when the step has a maximum time and the Error
            // flag is used.
            if((stMaxTime.Length) > 0 && (FlagUsed(Flags.Error)))
            {
                // With EnableLimit, supervision is additionally gated by SFCEnableLimit at
                // runtime.
                if(FlagUsed(Flags.EnableLimit))
                {
                    _sbInitStep.AppendFormat("\tIF SFCEnableLimit AND {0}.t >= {1} THEN\r\n", stName, stMaxTime);
                    // With ErrorTip, exceeding the limit does not set an error while SFCTipMode is
                    // TRUE.
                    if (FlagUsed(Flags.ErrorTip))
                    {
                        _sbInitStep.AppendFormat("\t\tIF NOT SFCTipMode THEN\r\n");
                        _sbInitStep.AppendFormat("\t\t\tSFCError := TRUE;\r\n");

                        if(FlagUsed(Flags.ErrorStep))
                        {
                            _sbInitStep.AppendFormat("\t\t\tSFCErrorStep := '{0}';\r\n",Common.GetIdentifier(sfcstep.Name));
                        }

                        if(FlagUsed(Flags.ErrorPOU))
                        {
                            _sbInitStep.AppendFormat("\t\t\tSFCErrorPOU := '{0}';\r\n",Common.GetIdentifier(_stPOU));
                        }
                        // Error analysis is emitted only when the element after the step is a
                        // transition or an alternative branch; for a parallel branch or anything
                        // else nothing is added.
                        if (FlagUsed(Flags.ErrorAnalyzation))
                        {
                            if (_nextElement is ISFCTransition)
                            {
                                ISFCTransition trans = _nextElement as ISFCTransition;
                                GetElementExpression(trans);
                                _sbInitStep.AppendFormat("\t\t\t__AnalyzeExpression(InputExp := {0}, DoAnalyze := TRUE, OutString => SFCErrorAnalyzation);\r\n", trans.Name.Value.Value);
                            }
                            else if (_nextElement is ISFCBranch)
                            {
                                ISFCBranch branch = _nextElement as ISFCBranch;
                                // For an alternative branch the first transitions of all non-empty
                                // segments are combined with AND. Example: segments starting with
                                // T1, T2 and T3 give ((T1) AND (T2)) AND (T3).
                                if (!branch.Parallel)
                                {
                                    string expression = null;
                                    for (Int32 i = 0; i < branch.SegmentCount; i++)
                                    {
                                        ISFCSegment s = branch.GetSegment(i);
                                        if (s.ElementCount > 0)
                                        {
                                            ISFCElement t = s.GetElement(0);
                                            if(t is ISFCTransition)
                                            {
                                                ISFCTransition trans = t as ISFCTransition;
                                                if (expression == null)
                                                {
                                                    expression = trans.Name.Value.Value;
                                                }
                                                else
                                                {
                                                    expression = "(" + expression + ") AND (" + trans.Name.Value.Value + ")";
                                                }
                                            }
                                        }
                                    }
                                    _sbInitStep.AppendFormat("\t\t\t__AnalyzeExpression(InputExp := {0}, DoAnalyze := TRUE, OutString => SFCErrorAnalyzation);\r\n", expression);
                                }
                            }
                        }
                        // The table variant combines the next transitions in the same way as the
                        // string variant, but writes into SFCErrorAnalyzationTable.
                        if (FlagUsed(Flags.ErrorAnalyzationTable))
                        {
                            if (_nextElement is ISFCTransition)
                            {
                                ISFCTransition trans = _nextElement as ISFCTransition;
                                _sbInitStep.AppendFormat("\t\t\t__AnalyzeExpressionTable(InputExp := {0}, DoAnalyze := TRUE, OutTable => SFCErrorAnalyzationTable);\r\n", trans.Name.Value.Value);
                            }
                            else if (_nextElement is ISFCBranch)
                            {
                                ISFCBranch branch = _nextElement as ISFCBranch;
                                if (!branch.Parallel)
                                {
                                    string expression = null;
                                    for (Int32 i = 0; i < branch.SegmentCount; i++)
                                    {
                                        ISFCSegment s = branch.GetSegment(i);
                                        if (s.ElementCount > 0)
                                        {
                                            ISFCElement t = s.GetElement(0);
                                            if (t is ISFCTransition)
                                            {
                                                ISFCTransition trans = t as ISFCTransition;
                                                if (expression == null)
                                                {
                                                    expression = trans.Name.Value.Value;
                                                }
                                                else
                                                {
                                                    expression = "(" + expression + ") AND (" + trans.Name.Value.Value + ")";
                                                }
                                            }
                                        }
                                    }
                                    _sbInitStep.AppendFormat("\t\t\t__AnalyzeExpressionTable(InputExp := {0}, DoAnalyze := TRUE, OutTable => SFCErrorAnalyzationTable);\r\n", expression);
                                }
                            }
                        }
                        _sbInitStep.AppendFormat("\t\tEND_IF\r\n");
                    }
                    else
                    {
                        _sbInitStep.AppendFormat("\t\tSFCError := TRUE;\r\n");

                        if (FlagUsed(Flags.ErrorStep))
                        {
                            _sbInitStep.AppendFormat("\t\tSFCErrorStep := '{0}';\r\n", Common.GetIdentifier(sfcstep.Name));
                        }

                        if (FlagUsed(Flags.ErrorPOU))
                        {
                            _sbInitStep.AppendFormat("\t\tSFCErrorPOU := '{0}';\r\n", Common.GetIdentifier(_stPOU));
                        }
                        if (FlagUsed(Flags.ErrorAnalyzation))
                        {
                            if (_nextElement is ISFCTransition)
                            {
                                ISFCTransition trans = _nextElement as ISFCTransition;
                                _sbInitStep.AppendFormat("\t\t\t__AnalyzeExpression(InputExp := {0}, DoAnalyze := TRUE, OutString => SFCErrorAnalyzation);\r\n", trans.Name.Value.Value);
                            }
                            else if (_nextElement is ISFCBranch)
                            {
                                ISFCBranch branch = _nextElement as ISFCBranch;
                                if (!branch.Parallel)
                                {
                                    string expression = null;
                                    for (Int32 i = 0; i < branch.SegmentCount; i++)
                                    {
                                        ISFCSegment s = branch.GetSegment(i);
                                        if (s.ElementCount > 0)
                                        {
                                            ISFCElement t = s.GetElement(0);
                                            if (t is ISFCTransition)
                                            {
                                                ISFCTransition trans = t as ISFCTransition;
                                                if (expression == null)
                                                {
                                                    expression = trans.Name.Value.Value;
                                                }
                                                else
                                                {
                                                    expression = "(" + expression + ") AND (" + trans.Name.Value.Value + ")";
                                                }
                                            }
                                        }
                                    }
                                    _sbInitStep.AppendFormat("\t\t\t__AnalyzeExpression(InputExp := {0}, DoAnalyze := TRUE, OutString => SFCErrorAnalyzation);\r\n", expression);

                                }
                            }
                        }
                        if (FlagUsed(Flags.ErrorAnalyzationTable))
                        {
                            if (_nextElement is ISFCTransition)
                            {
                                ISFCTransition trans = _nextElement as ISFCTransition;
                                _sbInitStep.AppendFormat("\t\t\t__AnalyzeExpressionTable(InputExp := {0}, DoAnalyze := TRUE, OutTable => SFCErrorAnalyzationTable);\r\n", trans.Name.Value.Value);
                            }
                            else if (_nextElement is ISFCBranch)
                            {
                                ISFCBranch branch = _nextElement as ISFCBranch;
                                if (!branch.Parallel)
                                {
                                    string expression = null;
                                    for (Int32 i = 0; i < branch.SegmentCount; i++)
                                    {
                                        ISFCSegment s = branch.GetSegment(i);
                                        if (s.ElementCount > 0)
                                        {
                                            ISFCElement t = s.GetElement(0);
                                            if (t is ISFCTransition)
                                            {
                                                ISFCTransition trans = t as ISFCTransition;
                                                if (expression == null)
                                                {
                                                    expression = trans.Name.Value.Value;
                                                }
                                                else
                                                {
                                                    expression = "(" + expression + ") AND (" + trans.Name.Value.Value + ")";
                                                }
                                            }
                                        }
                                    }
                                    _sbInitStep.AppendFormat("\t\t\t__AnalyzeExpressionTable(InputExp := {0}, DoAnalyze := TRUE, OutTable => SFCErrorAnalyzationTable);\r\n", expression);

                                }
                            }
                        }
                    }
                    _sbInitStep.AppendFormat("\tEND_IF\r\n");
                }
                else
                {
                    _sbInitStep.AppendFormat("\tIF {0}.t >= {1} THEN\r\n", stName, stMaxTime);
                    _sbInitStep.AppendFormat("\t\tSFCError := TRUE;\r\n");

                    if(FlagUsed(Flags.ErrorStep))
                    {
                        _sbInitStep.AppendFormat("\t\tSFCErrorStep := '{0}';\r\n",Common.GetIdentifier(sfcstep.Name));
                    }

                    if(FlagUsed(Flags.ErrorPOU))
                    {
                        _sbInitStep.AppendFormat("\t\tSFCErrorPOU := '{0}';\r\n",Common.GetIdentifier(_stPOU));
                    }
                    _sbInitStep.AppendFormat("\tEND_IF\r\n");
                }
            }

            // Closes the IF <step>._x block that was opened before the timer update.
            _sbInitStep.AppendFormat("END_IF\r\n");

            if(Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.4.4.10"))
            {
                _sbInitStep.AppendFormat("{0}.x := {0}._x;\r\n",stName);
            }
            else
            {
                _sbPostActions.Append(Common.GetPositionPragma(sfcstep.Id));
                _sbPostActions.AppendFormat("{0}.x := {0}._x;\r\n",stName);
            }

            if(Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.2.0"))
            {
                if (sfcstep.InitStep && FlagUsed(Flags.CurrentStep))
                {
                    _sbInitFlagCode.AppendFormat("\tSFCCurrentStep := '{0}';\r\n", Common.GetIdentifier(sfcstep.Name));
                }
            }

            // Init code puts _x and x into the initial state, TRUE only for the initial step, and
            // restarts the timer.
            _sbInitFlagCode.AppendFormat("\t{0}._x := {0}.x := {1};\r\n", stName, sfcstep.InitStep?"TRUE":"FALSE");
            _sbInitFlagCode.AppendFormat("\t{0}._t := TIME();\r\n", stName);
            // Pause code restamps _t of every step on every paused cycle. Since t is
            // TIME() - _t, their time counts from zero again when the pause ends.
            _sbPauseFlagCode.AppendFormat("\t{0}._t := TIME();\r\n", stName);

            // The entry action runs in the cycle in which _x has become TRUE but x is still FALSE,
            // that is once per activation.
            if(Common.GetIdentifier(sfcstep.EntryAction).Length  > 0)
            {
                _sbEntryActions.Append(Common.GetPositionPragma(sfcstep.EntryAction.Id));
                _sbEntryActions.AppendFormat("\r\nIF {0}._x AND NOT {0}.x THEN\r\n", stName);
                _sbEntryActions.AppendFormat("\t{0}();\r\n", Common.GetIdentifier(sfcstep.EntryAction));
                _sbEntryActions.AppendFormat("END_IF\r\n");
            }

            // The exit action runs once in the cycle in which _x has become FALSE while x is still
            // TRUE.
            if(Common.GetIdentifier(sfcstep.ExitAction).Length > 0)
            {
                _sbExitActions.Append(Common.GetPositionPragma(sfcstep.ExitAction.Id));
                _sbExitActions.AppendFormat("\r\nIF NOT {0}._x AND {0}.x THEN\r\n", stName);
                _sbExitActions.AppendFormat("\t{0}();\r\n", Common.GetIdentifier(sfcstep.ExitAction));
                _sbExitActions.AppendFormat("END_IF\r\n");
            }

            // The main action runs every cycle while _x is TRUE.
            if(Common.GetIdentifier(sfcstep.MainAction).Length  > 0)
            {
                _sbMainActions.Append(Common.GetPositionPragma(sfcstep.MainAction.Id));
                _sbMainActions.AppendFormat("\r\nIF {0}._x THEN\r\n", stName);
                _sbMainActions.AppendFormat("\t{0}();\r\n", Common.GetIdentifier(sfcstep.MainAction));
                _sbMainActions.AppendFormat("END_IF\r\n");
            }

            // Generator node for this step; it stays open in _currentSteps until the next
            // transition takes it.
            SFCGeneratorStep gstep = new SFCGeneratorStep();
            _currentSteps.Add(gstep);

            // Code attached to each incoming transition: it sets SFCTrans and, if used,
            // SFCCurrentStep to this step's name.
            var level0datagenerator = new LStringBuilder();
            if (FlagUsed(Flags.SingleTip))
            {
                level0datagenerator.AppendFormat("\tSFCTrans := TRUE;\r\n");
            }
            if (FlagUsed(Flags.CurrentStep))
            {
                level0datagenerator.AppendFormat("\tSFCCurrentStep := '{0}';\r\n", Common.GetIdentifier(sfcstep.Name));
            }
            String stLevel0Code = level0datagenerator.ToString();

            // Activating the step sets _x and restarts both t and the timestamp _t.
            LStringBuilder sbActivation = new LStringBuilder();
            sbActivation.AppendFormat("\t{0}._x := TRUE;\r\n", stName);
            sbActivation.AppendFormat("\t{0}.t := t#0ms;\r\n", stName);
            sbActivation.AppendFormat("\t{0}._t := TIME();\r\n", stName);
            gstep.Activation = sbActivation.ToString();

            // Each transition that is still open gets this step as a successor; Flags is
            // overwritten per successor, so a transition with several successors keeps the code of
            // the last one assigned.
            foreach(SFCGeneratorTrans trans in _currentTrans)
            {
                trans.AddSuccessor(gstep);
                trans.Flags = stLevel0Code;
            }

            // Action associations are visited here, while _stCurrentStep names this step, so their
            // qualifier code refers to this step's x.
            for(Int32 i=0; i<sfcstep.ActionCount; i++)
            {
                sfcstep.GetActionAssociation(i).Accept(this);
            }

            //Calculate enable condition
            String stActualMaxTime;
            if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.3.60"))
            {
                stActualMaxTime = Common.GetExpressionText(sfcstep.MinTime.Value.Value);
            }
            else
            {
                stActualMaxTime = Common.GetToken(sfcstep.MinTime);
            }
            if (stActualMaxTime.Length > 0)
            {
                gstep.Condition = "(" + stName + ".x AND " + stName + ".t >= " + stActualMaxTime + ")";
            }
            else
            {
                gstep.Condition = stName + ".x";
            }

            //Code to reset step time
            LStringBuilder sbDeactivation = new LStringBuilder();
            sbDeactivation.AppendFormat("\t{0}._x := FALSE;\r\n", stName);
            sbDeactivation.AppendFormat("\t{0}.t := t#0ms;\r\n", stName);
            gstep.Deactivation = sbDeactivation.ToString();

            // The incoming transitions have been resolved by this step, so they must not also
            // receive later steps as successors.
            _stCurrentStep = null;
            _currentTrans.Clear();
        }

        /// <summary>
        /// Returns true when a sub-object of the given stub has exactly the given name, looking up
        /// each sub-object guid in the project's object manager; false if none matches or there are
        /// no sub-objects.
        /// </summary>
        private static bool IsTransitionObject(IMetaObjectStub mos, String stTransitionName)
        {
            foreach (Guid id in mos.SubObjectGuids)
            {
                IMetaObjectStub subMostInProj = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, id);

                if (subMostInProj.Name == stTransitionName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the text of an analysis call: for a transition only when no sub-object of _most
        /// has the transition's name, for an alternative branch by combining the non-null results
        /// for the first element of each non-empty segment with AND. Returns null for every other
        /// case, including parallel branches.
        /// </summary>
        private String GetElementExpression(ISFCElement sfcelem)
        {
            if (sfcelem is ISFCTransition)
            {
                ISFCTransition trans = _nextElement as ISFCTransition;
                string stTransName = trans.Name.Value.Value;
                if (!IsTransitionObject(_most, trans.Name.Value.Value))
                {
                    return String.Format("__AnalyzeExpression(InputExp := {0}, DoAnalyze := TRUE, OutString => SFCErrorAnalyzation);\r\n", trans.Name.Value.Value);
                }
            }
            else if (sfcelem is ISFCBranch)
            {
                ISFCBranch branch = _nextElement as ISFCBranch;
                if (!branch.Parallel)
                {
                    string expression = null;
                    for (Int32 i = 0; i < branch.SegmentCount; i++)
                    {
                        ISFCSegment s = branch.GetSegment(i);
                        if (s.ElementCount > 0)
                        {
                            string expr = GetElementExpression(s.GetElement(0));
                            if (expr != null)
                            {
                                if (expression == null)
                                {
                                    expression = expr;
                                }
                                else
                                {
                                    expression = "(" + expression + ") AND (" + expr + ")";
                                }
                            }
                        }
                    }
                    return String.Format("__AnalyzeExpression(InputExp := {0}, DoAnalyze := TRUE, OutString => SFCErrorAnalyzation);\r\n", expression);
                }
            }
            return null;
        }

        /// <summary>
        /// Deactivation part of an action: runs the action control, copies its Q output to _x, then
        /// either calls an action once more in the cycle it became inactive (x TRUE, _x FALSE), or,
        /// for a BOOL action variable, assigns the new state to that variable.
        /// </summary>
        private void GenerateActionDeactivation(ISFCActionAssociation sfcaa)
        {
            String stName    = Common.GetIdentifier(sfcaa.Name);
            String stVarName = sfcaa.VariableName;

            _sbActionDeactivate.AppendFormat("{0}.AC();\r\n", stVarName);
            _sbActionDeactivate.AppendFormat("{0}._x := {0}.AC.Q;\r\n", stVarName);
            _sbActionDeactivate.Append(Common.GetPositionPragma(sfcaa.Name.Id));
            _sbActionDeactivate.AppendFormat("\r\n{{IF NOT hastype(variable:{0}, BOOL)}}\r\n", stName);
            _sbActionDeactivate.AppendFormat("\tIF {0}.x AND NOT {0}._x THEN\r\n", stVarName);
            _sbActionDeactivate.AppendFormat("\t\t{0}();\r\n", stName);
            _sbActionDeactivate.AppendFormat("\tEND_IF\r\n");
            _sbActionDeactivate.AppendFormat("{{ELSE}}\r\n");
            _sbActionDeactivate.AppendFormat("\t{0} := {1}._x;\r\n", stName, stVarName);
            _sbActionDeactivate.AppendFormat("{{END_IF}}\r\n");
        }

        /// <summary>
        /// Activation part of an action: runs the action control again and keeps _x TRUE when Q is
        /// TRUE, or while _x was already TRUE and AC.P is TRUE. A non-BOOL action is called while
        /// _x is TRUE, with x updated before and after the call; a BOOL action variable just
        /// receives _x.
        /// </summary>
        private void GenerateActionActivation(ISFCActionAssociation sfcaa)
        {
            String stName    = Common.GetIdentifier(sfcaa.Name);
            String stVarName = sfcaa.VariableName;

            _sbActionActivate.AppendFormat("{0}.AC();\r\n", stVarName);
            _sbActionActivate.AppendFormat("{0}._x := {0}.AC.Q OR ({0}._x AND {0}.AC.P);\r\n", stVarName);
            _sbActionActivate.AppendFormat("{{IF NOT hastype(variable:{0}, BOOL)}}\r\n", stName);
            _sbActionActivate.AppendFormat("\tIF {0}._x THEN\r\n", stVarName);
            _sbActionActivate.AppendFormat("\t\t{0}.x := {0}._x;\r\n", stVarName);
            _sbActionActivate.Append(Common.GetPositionPragma(sfcaa.Name.Id));
            _sbActionActivate.AppendFormat("\r\n\t\t{0}();\r\n", stName);
            _sbActionActivate.AppendFormat("\tEND_IF\r\n");
            _sbActionActivate.AppendFormat("\t{0}.x := {0}._x;\r\n", stVarName);
            _sbActionActivate.AppendFormat("{{ELSE}}\r\n");
            _sbActionActivate.AppendFormat("\t{0}.x := {0}._x;\r\n", stVarName);
            _sbActionActivate.AppendFormat("\t{0} := {1}._x;\r\n", stName, stVarName);
            _sbActionActivate.AppendFormat("{{END_IF}}\r\n");
        }

        /// <summary>
        /// Handles one action association of the current step: type check, one-time init code per
        /// action variable, and the code that feeds the association's qualifier and optional
        /// parameter into the action control block of the variable.
        /// </summary>
        public void VisitActionAssociation(ISFCActionAssociation sfcaa)
        {
            String stName    = Common.GetIdentifier(sfcaa.Name);
            String stVarName = sfcaa.VariableName;
            String stVarType = sfcaa.GetVariableType(_stNamespace);

            // Compile-time check that the action variable has the type this namespace expects.
            _sbErrors.AppendFormat("{{IF NOT hastype(variable:{0}, {1})}}\r\n\t",stVarName,stVarType);

            _sbErrors.Append(Common.GetCompileErrorPragma("Error.ImpVarHasWrongType", sfcaa.Id, stVarName, stVarType));

            _sbErrors.AppendFormat("\t;\r\n{{END_IF}}\r\n");

            if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.5.3.50"))
            {
                _sbErrors.AppendFormat("{0}\r\n{{IF defined (TTTZZZTThjgasdg)}}\r\n",
                    Common.GetPositionPragma(sfcaa.Name.Id));
                _sbErrors.AppendFormat("\tIF FALSE THEN\r\n");
                _sbErrors.AppendFormat("\t\t{0} := FALSE;\r\n", sfcaa.Name.Value.Value);
                _sbErrors.AppendFormat("\tEND_IF\r\n");
                _sbErrors.AppendFormat("{{END_IF}}\r\n");
            }

            // Only the first association of an action variable adds init code; an action used in
            // several steps contributes qualifier code once per step but control code only once.
            if(!_actions.ContainsKey(stVarName))
            {
                _actions[stVarName] = sfcaa;

                _sbInitACB.AppendFormat("{0}.AC.RESET();\r\n",stVarName);
                // Older compilers produce activation and deactivation here in visit order; newer
                // ones do it in Implementations in sorted order.
                if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.2.1.20"))
                {
                    GenerateActionDeactivation(sfcaa);
                    GenerateActionActivation(sfcaa);
                }

                // Init code clears the action's state and pulses the control's R0 input TRUE, runs
                // the control or the action, and then releases R0 again.
                _sbInitFlagCode.AppendFormat("\t\t\t{0}._x := {0}.x := FALSE;\r\n", stVarName);
                _sbInitFlagCode.AppendFormat("\t\t\t{0}.AC.R0 := TRUE;\r\n", stVarName);

                if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.3.0.20"))
                {
                    _sbInitFlagCode.AppendFormat("\t\t\t{{IF NOT hastype(variable:{0}, BOOL)}}\r\n", stName);
                    _sbInitFlagCode.AppendFormat("\t\t\t\t{0}();\r\n", stName);
                    _sbInitFlagCode.AppendFormat("\t\t\t{{ELSE}}\r\n");
                    _sbInitFlagCode.AppendFormat("\t\t\t\t{0} := FALSE;\r\n", stName);
                    _sbInitFlagCode.AppendFormat("\t\t\t{{END_IF}}\r\n");
                }
                else
                {
                    _sbInitFlagCode.AppendFormat("\t\t\t{0}.AC();\r\n", stVarName);
                    _sbInitFlagCode.AppendFormat("\t\t\t{{IF hastype(variable:{0}, BOOL)}}\r\n", stName);
                    _sbInitFlagCode.AppendFormat("\t\t\t\t{0} := FALSE;\r\n", stName);
                    _sbInitFlagCode.AppendFormat("\t\t\t{{END_IF}}\r\n");
                }
                _sbInitFlagCode.AppendFormat("\t\t\t{0}.AC.R0 := FALSE;\r\n", stVarName);
            }

            LStringBuilder sbRes;
            if(Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.4.4.24"))
            {
                sbRes = _sbInitStep;
            }
            else
            {
                sbRes = _sbIecActions;
            }
            sbRes.Append(Common.GetPositionPragma(sfcaa.Qualifier.Id));

            IToken          token       = null;
            // The qualifier text is scanned; its first token chooses the qualifier.
            IScanner        scanner     = SystemInstances.LanguageModelMgr.CreateScanner(sfcaa.Qualifier.Value.Value, false, false, false, false);
            scanner.GetNext(out token);
            String stRest = String.Empty;
            if(Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.4.4.20"))
            {
                stRest = sfcaa.Qualifier.Value.Value.Substring(scanner.SourceOffset);
            }

            // Accepted forms are an identifier, or a minus or plus sign, which map to S and R;
            // anything else ends in an error below.
            if(
                (token.Type == TokenType.Identifier) ||
                ((token.Type == TokenType.Operator) && ((scanner.GetOperator(token) == OperatorType.Minus) || (scanner.GetOperator(token) == OperatorType.Plus)))
            )
            {
                String stQualifier = String.Empty;
                if(token.Type == TokenType.Identifier)
                {
                    stQualifier = scanner.GetIdentifier(token);
                }
                else if(scanner.GetOperator(token) == OperatorType.Minus)
                {
                    stQualifier = "S";
                }
                else if(scanner.GetOperator(token) == OperatorType.Plus)
                {
                    stQualifier = "R";
                }

                // Qualifier T is rejected with a compile error and no further code.
                if(String.Compare(stQualifier, "T", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sbRes.Append(Common.GetCompileErrorPragma("Error.QualifierNotDefined", sfcaa.Qualifier.Id, stQualifier));
                    return;
                }

                // S and R use the control members S0 and R0; other qualifiers use their own name.
                // Example: qualifier s becomes s0, and L stays L.
                String stActualQualifier = stQualifier;
                if(
                    (String.Compare(stQualifier, "S", StringComparison.OrdinalIgnoreCase) == 0) ||
                    (String.Compare(stQualifier, "R", StringComparison.OrdinalIgnoreCase) == 0)
                )
                {
                    stActualQualifier = stQualifier + "0";
                }

                // Compile-time check that the action control has a member for the qualifier; if
                // so, that member is set by a set-assignment from the current step's x.
                sbRes.AppendFormat("{{IF NOT defined(variable:{0}.AC.{1})}}\r\n\t", stVarName, stActualQualifier);
                sbRes.Append(Common.GetCompileErrorPragma("Error.QualifierNotDefined", sfcaa.Qualifier.Id, stQualifier));
                sbRes.AppendFormat("{{ELSE}}\r\n");
                sbRes.AppendFormat("\t{0}.AC.{1} S= {2}.x;\r\n", stVarName, stActualQualifier, _stCurrentStep );
                // The next token decides whether a parameter follows; on older compilers its text
                // becomes the parameter.
                scanner.GetNext(out token);
                if(String.IsNullOrEmpty(stRest))
                {
                    stRest = scanner.GetTokenText(token);
                }

                if(token.Type != TokenType.EOF)
                {
                    // A comma form requires a time-controlled member and assigns the parameter to
                    // AC.T; newer compilers assign it only while the current step is active.
                    if(token.Type == TokenType.Comma)
                    {
                        sbRes.AppendFormat("{{IF NOT hasattribute(variable:{0}.AC.{1}, 'TimeControlled')}}\r\n\t", stVarName, stActualQualifier);

                        sbRes.Append(Common.GetCompileErrorPragma("Error.QualifierNotTimeControlled", sfcaa.Qualifier.Id, stQualifier));

                        sbRes.AppendFormat("{{ELSE}}\r\n");
                        if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.2.1.20"))
                        {
                            sbRes.AppendFormat("\t{0}.AC.T := {1};\r\n", stVarName, stRest);
                        }
                        else
                        {
                            sbRes.AppendFormat("\tIF {0}.x THEN\r\n", _stCurrentStep);
                            sbRes.AppendFormat("\t\t{0}.AC.T := {1};\r\n", stVarName, stRest);
                            sbRes.AppendFormat("\tEND_IF\r\n");
                        }
                        sbRes.AppendFormat("{{END_IF}}\r\n");
                    }
                    else
                    {
                        // Without a comma, a time-controlled member needs a TIME variable as
                        // parameter for AC.T, while other members receive it in their _P member;
                        // newer compilers again assign only while the step is active.
                        sbRes.AppendFormat("{{IF hasattribute(variable:{0}.AC.{1}, 'TimeControlled')}}\r\n", stVarName, stActualQualifier);
                        sbRes.AppendFormat("\t{{IF NOT hastype(variable:{0}, TIME)}}\r\n\t\t", stRest);

                        sbRes.Append(Common.GetCompileErrorPragma("Error.QualifierNeedsTime", sfcaa.Qualifier.Id, stQualifier));

                        sbRes.AppendFormat("\t{{ELSE}}\r\n");
                        if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.2.1.20"))
                        {
                            sbRes.AppendFormat("\t\t{0}.AC.T := {1};\r\n", stVarName, stRest);
                        }
                        else
                        {
                            sbRes.AppendFormat("\t\tIF {0}.x THEN\r\n", _stCurrentStep);
                            sbRes.AppendFormat("\t\t\t{0}.AC.T := {1};\r\n", stVarName, stRest);
                            sbRes.AppendFormat("\t\tEND_IF\r\n");
                        }
                        sbRes.AppendFormat("\t{{END_IF}}\r\n");
                        sbRes.AppendFormat("{{ELSE}}\r\n");
                        if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.2.1.20"))
                        {
                            sbRes.AppendFormat("\t{0}.AC.{1}_P := {2};\r\n", stVarName, stActualQualifier, stRest);
                        }
                        else
                        {
                            sbRes.AppendFormat("\tIF {0}.x THEN\r\n", _stCurrentStep);
                            sbRes.AppendFormat("\t\t{0}.AC.{1}_P := {2};\r\n", stVarName, stActualQualifier, stRest);
                            sbRes.AppendFormat("\tEND_IF\r\n");
                        }
                        sbRes.AppendFormat("{{END_IF}}\r\n");
                    }
                    // Newer compilers parse the parameter as one expression: tokens left after it
                    // produce an error for more than one parameter, and a failed parse produces an
                    // error for a wrong parameter.
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.4.4.20"))
                    {
                        IExpression expression = null;
                        IScanner scanner2 = SystemInstances.LanguageModelMgr.CreateScanner(stRest, false, false, false, false);
                        IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner2) as IParser2;
                        Debug.Assert(parser != null);

                        expression = parser.ParseExpression();
                        scanner2.GetNext(out token);
                        if (token.Type != TokenType.EOF)
                        {
                            sbRes.Append(Common.GetErrorPragma("Error.OnlyOneParameterPerQualifierAllowed", sfcaa.Qualifier.Id));
                        }

                        if (expression == null)
                        {
                            sbRes.Append(Common.GetErrorPragma("Error.WrongQualifierParameter", sfcaa.Qualifier.Id, stRest));
                        }
                    }
                    else
                    {
                        scanner.GetNext(out token);
                    }
                }
                else
                {                    
                    sbRes.AppendFormat("{{IF hasattribute(variable:{0}.AC.{1}, 'TimeControlled')}}\r\n\t", stVarName, stActualQualifier);

                    sbRes.Append(Common.GetCompileErrorPragma("Error.QualifierNeedsTime", sfcaa.Qualifier.Id, stQualifier));

                    sbRes.AppendFormat("{{ELSE}}\r\n");
                    sbRes.AppendFormat("\t{{IF defined(variable:{0}.AC.{1}_P)}}\r\n\t\t", stVarName, stActualQualifier);

                    sbRes.Append(Common.GetCompileErrorPragma("Error.QualifierNeedsParameter", sfcaa.Qualifier.Id, stQualifier));

                    sbRes.AppendFormat("\t{{END_IF}}\r\n");
                    sbRes.AppendFormat("{{END_IF}}\r\n");
                }

                // Older compilers only report extra tokens after the parameter.
                if (Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.4.4.20"))
                {
                    if (token.Type != TokenType.EOF)
                    {
                        sbRes.Append(Common.GetErrorPragma("Error.OnlyOneParameterPerQualifierAllowed", sfcaa.Qualifier.Id));
                    }
                }

                // Closes the conditional-compile block opened by the member definition check.
                sbRes.AppendFormat("{{END_IF}}\r\n");
            }
            else
            {
                // First token was not a qualifier: an error names the remaining text, or, if the
                // qualifier is empty, reports that no qualifier was given.
                if (token.Type != TokenType.EOF)
                {
                    sbRes.Append(Common.GetErrorPragma("Error.QualifierNotDefined", sfcaa.Qualifier.Id, stRest));
                }
                else
                {
                    sbRes.Append(Common.GetErrorPragma("Error.NoQualifier", sfcaa.Qualifier.Id, stVarName));
                }
            }
        }

        /// <summary>
        /// Makes the target of a jump the successor of all open transitions. A name found in
        /// _branchLabels activates every step in its list; any other name is taken as a step
        /// variable name. The nodes created here are not added to _currentSteps.
        /// </summary>
        public void VisitJump(ISFCJump sfcjump)
        {
            String stJump = Common.GetIdentifier(sfcjump.Name);

            if(_branchLabels.ContainsKey(stJump))
            {
                System.Collections.IList steps = _branchLabels[stJump];
                // Each labelled step gets its own activation node, the same as a step reached
                // directly, with its name as the current step.
                foreach(String stNextName in steps)
                {
                    SFCGeneratorStep gstep = new SFCGeneratorStep();

                    var level0datagenerator = new LStringBuilder();
                    if (FlagUsed(Flags.SingleTip))
                    {
                        level0datagenerator.AppendFormat("\tSFCTrans := TRUE;\r\n");
                    }
                    if (FlagUsed(Flags.CurrentStep))
                    {
                        level0datagenerator.AppendFormat("\tSFCCurrentStep := '{0}';\r\n", stNextName);
                    }
                    String stLevel0Code = level0datagenerator.ToString();

                    LStringBuilder sbActivation = new LStringBuilder();
                    sbActivation.AppendFormat("\t{0}._x := TRUE;\r\n",   stNextName);
                    sbActivation.AppendFormat("\t{0}.t := t#0ms;\r\n",  stNextName);
                    sbActivation.AppendFormat("\t{0}._t := TIME();\r\n", stNextName);
                    gstep.Activation = sbActivation.ToString();

                    foreach(SFCGeneratorTrans trans in _currentTrans)
                    {
                        trans.AddSuccessor(gstep);
                        trans.Flags = stLevel0Code;
                    }
                }
            }
            else //the jump points to a step
            {
                SFCGeneratorStep gstep = new SFCGeneratorStep();

                var level0datagenerator = new LStringBuilder();
                if (FlagUsed(Flags.SingleTip))
                {
                    level0datagenerator.AppendFormat("\tSFCTrans := TRUE;\r\n");
                }
                if (FlagUsed(Flags.CurrentStep))
                {
                    level0datagenerator.AppendFormat("\tSFCCurrentStep := '{0}';\r\n", stJump);
                }
                String stLevel0Code = level0datagenerator.ToString();

                LStringBuilder sbActivation = new LStringBuilder();
                sbActivation.AppendFormat("\t{0}._x := TRUE;\r\n",   stJump);
                sbActivation.AppendFormat("\t{0}.t := t#0ms;\r\n",  stJump);
                sbActivation.AppendFormat("\t{0}._t := TIME();\r\n", stJump);
                gstep.Activation = sbActivation.ToString();

                foreach(SFCGeneratorTrans trans in _currentTrans)
                {
                    trans.AddSuccessor(gstep);
                    trans.Flags = stLevel0Code;
                }
            }
            // The open transitions are resolved by the jump, so nothing visited afterwards
            // connects to them.
            _currentTrans.Clear();
        }

        /// <summary>
        /// A macro is inlined: its segment is visited as if it stood in place of the macro.
        /// </summary>
        public void VisitMacro(ISFCMacro sfcmacro)
        {
            sfcmacro.GetSegment().Accept(this);
        }
        #endregion

        /// <summary>
        /// Wraps a transition variable into its runtime condition. With TipEdge and ErrorTip, T1
        /// gives ((T1) AND NOT SFCTipMode OR __SFCTipEdge); since AND binds tighter than OR, the
        /// transition fires by its own value only outside tip mode, or on a tip edge. With only
        /// TipEdge it gives ((T1) OR __SFCTipEdge), and without TipEdge just (T1).
        /// </summary>
        private String GenerateTransCondition(String stTrans)
        {
            if(FlagUsed(Flags.TipEdge))
            {
                if (FlagUsed(Flags.ErrorTip))
                {
                    return String.Format("(({0}) AND NOT SFCTipMode OR __SFCTipEdge)", stTrans);
                }
                else
                {
                    return string.Format("(({0}) OR __SFCTipEdge)", stTrans);
                }
            }
            else
            {
                return string.Format("({0})", stTrans);
            }
        }

        /// <summary>
        /// Runs once before the sections are joined: generates the step transition code from the
        /// tree, then wraps the init, pause and quit error code into their flag-controlled blocks.
        /// </summary>
        private void GeneratePendingElements()
        {
            _sbStepTransition = new LStringBuilder();
            _sfcGenerator.Generate(_sbStepTransition, false);

            // With the Error flag, init code also clears SFCError and the error text variables
            // that are used.
            if(FlagUsed(Flags.Error))
            {
                _sbInitFlagCode.AppendFormat("SFCError := FALSE;\r\n");
                if(FlagUsed(Flags.ErrorStep))
                {
                    _sbInitFlagCode.AppendFormat("SFCErrorStep := '';\r\n");
                }
                if(FlagUsed(Flags.ErrorPOU))
                {
                    _sbInitFlagCode.AppendFormat("SFCErrorPOU := '';\r\n");
                }
                if (FlagUsed(Flags.ErrorAnalyzation))
                {
                    _sbInitFlagCode.AppendFormat("SFCErrorAnalyzation := '';\r\n");
                }
                if (FlagUsed(Flags.ErrorAnalyzationTable))
                {
                    // The analysis table is cleared entry by entry, using the table function's
                    // index as the loop counter up to TABLE_UPPER_BOUND.
                    _sbInitFlagCode.Append("FOR __AnalyzeExpressionTable.Index := 0 TO TABLE_UPPER_BOUND DO\r\n");
                    _sbInitFlagCode.Append("\tSFCErrorAnalyzationTable[__AnalyzeExpressionTable.Index].name := ''; \r\n");
                    _sbInitFlagCode.Append("\tSFCErrorAnalyzationTable[__AnalyzeExpressionTable.Index].address := ''; \r\n");
                    _sbInitFlagCode.Append("\tSFCErrorAnalyzationTable[__AnalyzeExpressionTable.Index].comment := ''; \r\n");
                    _sbInitFlagCode.Append("\tSFCErrorAnalyzationTable[__AnalyzeExpressionTable.Index].value := FALSE; \r\n");
                    _sbInitFlagCode.Append("\tSFCErrorAnalyzationTable[__AnalyzeExpressionTable.Index].failed := FALSE; \r\n");
                    _sbInitFlagCode.Append("END_FOR\r\n");
                }
				if(Common.CompilerVersionManager.CompilerVersionToUse() < new Version("3.2.0.0"))
				{
					if(FlagUsed(Flags.InitFlag))
					{
						if(FlagUsed(Flags.ResetFlag))
						{
							// Both flags run the init code, but only SFCInit returns, so the chart
							// stays in its initial state for the whole cycle; with SFCReset the
							// chart continues in the same cycle from the initial state.
							_sbInitResetFlag.AppendFormat("IF SFCInit OR SFCReset THEN\r\n");
							_sbInitResetFlag.Append(_sbInitFlagCode);
							_sbInitResetFlag.AppendFormat("\tIF SFCInit THEN\r\n");
							_sbInitResetFlag.AppendFormat("\t\tRETURN;\r\n");
							_sbInitResetFlag.AppendFormat("\tEND_IF\r\n");
							_sbInitResetFlag.AppendFormat("END_IF\r\n");
						}
						else
						{
							_sbInitResetFlag.AppendFormat("IF SFCInit THEN\r\n");
							_sbInitResetFlag.Append(_sbInitFlagCode);
							_sbInitResetFlag.AppendFormat("\tRETURN;\r\n");
							_sbInitResetFlag.AppendFormat("END_IF\r\n");
						}
					}
					else if(FlagUsed(Flags.ResetFlag))
					{
						_sbInitResetFlag.AppendFormat("IF SFCReset THEN\r\n");
						_sbInitResetFlag.Append(_sbInitFlagCode);
						_sbInitResetFlag.AppendFormat("END_IF\r\n");
					}
				}
            }
			if(Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.2.0.0"))
			{
				if(FlagUsed(Flags.InitFlag))
				{
					if(FlagUsed(Flags.ResetFlag))
					{
						_sbInitResetFlag.AppendFormat("IF SFCInit OR SFCReset THEN\r\n");
						_sbInitResetFlag.Append(_sbInitFlagCode);
						_sbInitResetFlag.AppendFormat("\tIF SFCInit THEN\r\n");
						_sbInitResetFlag.AppendFormat("\t\tRETURN;\r\n");
						_sbInitResetFlag.AppendFormat("\tEND_IF\r\n");
						_sbInitResetFlag.AppendFormat("END_IF\r\n");
					}
					else
					{
						_sbInitResetFlag.AppendFormat("IF SFCInit THEN\r\n");
						_sbInitResetFlag.Append(_sbInitFlagCode);
						_sbInitResetFlag.AppendFormat("\tRETURN;\r\n");
						_sbInitResetFlag.AppendFormat("END_IF\r\n");
					}
				}
				else if(FlagUsed(Flags.ResetFlag))
				{
					_sbInitResetFlag.AppendFormat("IF SFCReset THEN\r\n");
					_sbInitResetFlag.Append(_sbInitFlagCode);
					_sbInitResetFlag.AppendFormat("END_IF\r\n");
				}
			}

            // SFCPause clears the error outputs, restamps every step timer and returns, so no
            // step, action or transition runs while paused.
            if(FlagUsed(Flags.PauseFlag))
            {
                _sbPauseFlag.AppendFormat("IF SFCPause THEN\r\n");
                if(FlagUsed(Flags.Error))
                {
                    _sbPauseFlag.AppendFormat("\tSFCError := FALSE;\r\n");
                }
                if(FlagUsed(Flags.ErrorStep))
                {
                    _sbPauseFlag.AppendFormat("\tSFCErrorStep := '';\r\n");
                }
                if(FlagUsed(Flags.ErrorPOU))
                {
                    _sbPauseFlag.AppendFormat("\tSFCErrorPOU := '';\r\n");
                }
                _sbPauseFlag.Append(_sbPauseFlagCode);
                _sbPauseFlag.AppendFormat("\tRETURN;\r\n");
                _sbPauseFlag.AppendFormat("END_IF\r\n");
            }

            // SFCQuitError acknowledges an error in the same way, but only when the Error flag is
            // used as well.
            if (FlagUsed(Flags.QuitErrorFlag) && FlagUsed(Flags.Error))
            {
                _sbPauseFlag.AppendFormat("IF SFCQuitError THEN\r\n");
                _sbPauseFlag.AppendFormat("\tSFCError := FALSE;\r\n");
                if(FlagUsed(Flags.ErrorStep))
                {
                    _sbPauseFlag.AppendFormat("\tSFCErrorStep := '';\r\n");
                }
                if(FlagUsed(Flags.ErrorPOU))
                {
                    _sbPauseFlag.AppendFormat("\tSFCErrorPOU := '';\r\n");
                }
                _sbPauseFlag.Append(_sbPauseFlagCode);
                _sbPauseFlag.AppendFormat("\tRETURN;\r\n");
                _sbPauseFlag.AppendFormat("END_IF\r\n");
            }

            // SFCTrans is cleared at the start of each cycle; the code attached to transitions
            // sets it TRUE again.
            if(FlagUsed(Flags.SingleTip))
            {
                _sbTransFlag.AppendFormat("SFCTrans := FALSE;\r\n");
            }
        }

        /// <summary>
        /// Reads whether the property marks the flag as used; every flag-dependent part of the
        /// generated code goes through here.
        /// </summary>
        private Boolean FlagUsed(Flags flag)
        {
            return _property.GetFlagData(flag).Use;
        }

        private Boolean CalcActiveTransOnly
        {
            get { return _property.CalcActiveTransOnly; }
        }

        /// <summary>
        /// A used flag must be a defined variable of its expected type, otherwise a compile error
        /// is raised; an unused flag that is defined anyway produces a warning unless it carries
        /// the 'ignore-duplicate' attribute. The variable name and type come from tables indexed by
        /// the flag's numeric value.
        /// </summary>
        private void AddFlagMessages(LStringBuilder sb, Flags flag)
        {
            if(FlagUsed(flag))
            {
                String stVarName = FlagDefinition.FLAGS_VARIABLE[(Int32)flag];
                String stVarType = FlagDefinition.FLAGS_VARIABLE_TYPE[(Int32)flag];

                sb.AppendFormat("{{IF defined(variable:{0})}}\r\n", stVarName);
                sb.AppendFormat("\t{{IF NOT hastype(variable:{0}, {1}, FALSE)}}\r\n\t\t", stVarName, stVarType);
                sb.Append(Common.GetCompileErrorPragma("Error.ImpVarHasWrongType", stVarName, stVarType));
                sb.AppendFormat("\t\t;\r\n\t{{END_IF}}\r\n");
                sb.AppendFormat("{{ELSE}}\r\n\t");
                sb.Append(Common.GetCompileErrorPragma("Error.ImpVarNotDefined", stVarName));
                sb.AppendFormat("\t;\r\n{{END_IF}}\r\n");
            }
            else
            {
                String stVarName = FlagDefinition.FLAGS_VARIABLE[(Int32)flag];
                sb.AppendFormat("{{IF defined(variable:{0})}}\r\n",stVarName);
                sb.AppendFormat("\t{{IF NOT hasattribute(variable:{0}, 'ignore-duplicate')}}\r\n",stVarName);
                sb.Append(Common.GetCompileWarningPragma("Warning.ImpVarDisabled",stVarName));
                sb.AppendFormat("\t\t;\r\n\t{{END_IF}}\r\n");
                sb.AppendFormat("{{END_IF}}\r\n");
            }
        }
        #endregion
    }
    #endregion
}
