using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.SFCObject
{
#pragma warning disable 0618
    #region [Class: SFCErrorCollector]

    class SFCErrorCollector : ISFCElementVisitor
	{
		#region [Fields]
		
	    private ISFCImplementationObject _impl;
        private LStringBuilder _sb = new LStringBuilder();        
        private LStringBuilder _sbWarnings = new LStringBuilder();
        /// <summary>
        /// Label identifiers defined by steps, macros and parallel branches, later used to resolve
        /// jump targets.
        /// </summary>
        private LDictionaryCI<ISFCAttribute> _labels = new LDictionaryCI<ISFCAttribute>();
        private LList<ISFCJump> _jumps = new LList<ISFCJump>();
        private LList<ISFCStep> _initSteps = new LList<ISFCStep>();
        /// <summary>
        /// Step names mapped to the first step registered under each name; action names and action
        /// variables are checked against it.
        /// </summary>
        private LDictionaryCI<ISFCStep> _steps = new LDictionaryCI<ISFCStep>();
        /// <summary>
        /// Action association names mapped to the first association that used them without
        /// conflict.
        /// </summary>
        private LDictionaryCI<ISFCActionAssociation> _actions = new LDictionaryCI<ISFCActionAssociation>();
        /// <summary>
        /// Main, entry and exit action names of steps mapped to the first attribute that named
        /// them.
        /// </summary>
        private LDictionaryCI<ISFCAttribute> _stepActions = new LDictionaryCI<ISFCAttribute>();
        private LDictionaryCI<ISFCActionAssociation> _actionVars = new LDictionaryCI<ISFCActionAssociation>();
        /// <summary>
        /// Stays true until the first step, transition, branch or jump is visited; macros and
        /// segments leave it set.
        /// </summary>
        private bool _bFirst = true;
        /// <summary>
        /// Set at the start of every branch segment so that the first element gets branch-specific
        /// message keys.
        /// </summary>
        private bool _bFirstInBranch;
        /// <summary>
        /// Both start true so that whichever element kind opens the chart passes the alternation
        /// check in ProcessStepTransitionElement.
        /// </summary>
        private bool _bTransitionElement = true;
        private bool _bStepElement = true;
        /// <summary>
        /// True while inside a parallel branch at any nesting depth.
        /// </summary>
        private bool _bParallel;
        private string _stPou;
        private IMetaObject _owner;
        /// <summary>
        /// Index of the current element within its segment; it is saved and restored around nested
        /// visits.
        /// </summary>
        private int _iElement;
        /// <summary>
        /// Segment currently being walked; null only before the outermost segment is entered.
        /// </summary>
        private ISFCSegment _currentSegment;
		private LList<ISFCTransition> _reparableTransitions = new LList<ISFCTransition>();
		private LList<ISFCStep> _reparableSteps = new LList<ISFCStep>();

		#endregion


		#region [Constructor]

	    /// <summary>
	    /// The POU name is normalized through Common.GetIdentifier; a null owner turns off the
	    /// cross-action step-name check in CheckForGlobalErrors.
	    /// </summary>
	    public SFCErrorCollector(ISFCImplementationObject impl, string stPOU, IMetaObject owner)
	    {
            _impl = impl;
            _stPou = Common.GetIdentifier(stPOU);
            _owner = owner;
	    }

		#endregion


		#region [Methods.Public.CheckForGlobalErrors]

	    /// <summary>
	    /// Runs the checks that need the whole chart: step-name clashes between this chart and its
	    /// SFC sub-objects, empty-chart and initial-step rules, and jumps to undefined labels. Call
	    /// it after the visit, because it reads _bFirst, _initSteps, _jumps and _labels.
	    /// </summary>
	    public void CheckForGlobalErrors()
	    {
            if (_owner != null)
            {
                // Step labels of the main chart are collected first; for each action, a label that
                // is already known produces a conflict error, and a new label is added so that
                // later actions are checked against it too.
                LDictionaryCI<string> dictAllStepNames = new LDictionaryCI<string>();
                SFCStepLabelCollector collector = new SFCStepLabelCollector(_owner.Name, dictAllStepNames);
                _impl.Root.Accept(collector);
                
                foreach (Guid guid in _owner.SubObjectGuids)
                {
                    IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(_owner.ProjectHandle, guid);
                    Type[] types = stub.EmbeddedObjectTypes;
                    // Only the first embedded object of an SFC implementation type is examined per
                    // sub-object, because of the break at the end.
                    for (int i = 0; i < types.Length; i++)
                    {
                        Type type = types[i];
                        if (typeof(ISFCImplementationObject).IsAssignableFrom(type))
                        {
                            // Indexes EmbeddedObjects by the position found in the stub's
                            // EmbeddedObjectTypes, so both must share the same order.
                            IObject o = SystemInstances.ObjectMgr.GetObjectToRead(_owner.ProjectHandle, guid).Object;
                            ISFCImplementationObject sfcAction = o.EmbeddedObjects[i] as ISFCImplementationObject;
                            LDictionaryCI<string> dictActionStepNames = new LDictionaryCI<string>();
                            collector = new SFCStepLabelCollector(stub.Name, dictActionStepNames);
                            sfcAction.Root.Accept(collector);
                            foreach (KeyValuePair<string, string> kvp in dictActionStepNames)
                            {
                                if (dictAllStepNames.ContainsKey(kvp.Key))
                                {
                                    _sb.Append(Common.GetErrorPragma("Error.StepConflictInAction", _impl.IDVOID, stub.Name, kvp.Key, dictAllStepNames[kvp.Key]));
                                }
                                else
                                {
                                    dictAllStepNames.Add(kvp.Key, kvp.Value);
                                }
                            } 
                            break;
                        }
                    }
                }
            }
			// _bFirst still set means no step, transition, branch or jump was visited, so the
			// initial-step rules are skipped.
			if (_bFirst)
                _sb.Append(Common.GetWarningPragma("Warning.EmptySFC", _impl.IDVOID));
            else
            {
                if (_initSteps.Count <= 0)
                    _sb.Append(Common.GetErrorPragma("Error.NoInitStep", _impl.IDVOID));
                else
                {
                    // Starting at index 1 keeps the first initial step and flags each further one;
                    // with three initial steps, errors go on the second and third.
                    for (int i = 1; i < _initSteps.Count; i++)
                    {
                        ISFCStep sfcStep = _initSteps[i];
                        if (sfcStep != null)
                            _sb.Append(Common.GetErrorPragma("Error.MultipleInitSteps", sfcStep.Id));
                    }
                }
            }

            // Jumps are resolved only after the full walk, so a jump may target a label defined
            // later in the chart.
            foreach (ISFCJump jmp in _jumps)
            {
                if (!_labels.ContainsKey(Common.GetIdentifier(jmp.Name)))
                    _sb.Append(Common.GetErrorPragma("Error.UndefinedLabel", jmp.Id, jmp.Name.Value.Value));
            }
        }

        #endregion


		#region [Properties.Public.Errors]

	    public string Errors
	    {
	        get { return _sb.ToString(); }
	    }

	    #endregion


		#region [Properties.Public.Warnings]

	    public string Warnings
	    {
	        get { return _sbWarnings.ToString(); }
	    }

	    #endregion


		#region [Methods.Private.ProcessLabelElement]

        /// <summary>
        /// Only steps, macros and parallel branches define labels, and an empty identifier defines
        /// none. A repeated label is reported on the later element, and the first definition stays
        /// registered.
        /// </summary>
        private void ProcessLabelElement(ISFCElement element)
        {
            Debug.Assert(element != null);
            
            ISFCAttribute label = null;
            if (element is ISFCStep)
                label = element.Name;
            else if (element is ISFCMacro)
                label = element.Name;
            else if (element is ISFCBranch && (element as ISFCBranch).Parallel)
                label = element.Name;
                        
            if (label != null)
            {
                string stLabel = Common.GetIdentifier(label);
                if (stLabel.Length > 0)
                {
                    if (_labels.ContainsKey(stLabel))
                    {
                        _sb.Append(Common.GetErrorPragma("Error.LabelAlreadyDefined", element.Id, label.Value.Value));                        
                        return;
                    }

                    _labels[stLabel] = label;
                }
            }
        }

        #endregion


		#region [Methods.Private.ProcessStepTransitionElement]

	    /// <summary>
	    /// Enforces step/transition alternation from the state left by the previous element. An
	    /// element that Common.IsStepElement accepts must follow a transition, and any other
	    /// element must follow a step. _bFirstInBranch selects the branch-start wording of the
	    /// message.
	    /// </summary>
	    private void ProcessStepTransitionElement(ISFCElement element)
        {
            Debug.Assert(element != null);
            bool bStepElement = Common.IsStepElement(element);
            if (bStepElement)
            {
                if (!_bTransitionElement)
                {
                    if (_bFirstInBranch)
                        _sb.Append(Common.GetErrorPragma("Error.AlternativeNeedsTransition", element.Id));
                    else
                        _sb.Append(Common.GetErrorPragma("Error.StepNeedsTransition", element.Id));
                }
            }
            else if (!_bStepElement)
            {
                if (_bFirstInBranch)
                    _sb.Append(Common.GetErrorPragma("Error.SimultaneousNeedsStep", element.Id));
                else
                    _sb.Append(Common.GetErrorPragma("Error.TransitionNeedsStep", element.Id));
            }
        }

        #endregion


		#region [Methods.Private.SetCurrenElementType]

	    /// <summary>
	    /// Records the element's kind for the next element's alternation check, so it must run
	    /// after ProcessStepTransitionElement.
	    /// </summary>
	    private void SetCurrenElementType(ISFCElement element)
        {
            Debug.Assert(element != null);
            _bStepElement = Common.IsStepElement(element);
            _bTransitionElement = Common.IsTransitionElement(element);
        }

        #endregion


		#region [Methods.Private.ProcessStep]

	    /// <summary>
	    /// Initial steps are kept in visit order for CheckForGlobalErrors; an initial step anywhere
	    /// inside a parallel branch, even a nested one, is an error.
	    /// </summary>
	    private void ProcessStep(ISFCStep step)
        {
            Debug.Assert(step != null);
            if (!step.InitStep) return;

            _initSteps.Add(step);
            if (_bParallel)
                _sb.Append(Common.GetErrorPragma("Error.InitStepNotInParallelBranch", step.Id));                        
        }

        #endregion


		#region [Methods.Private.ProcessJump]

	    /// <summary>
	    /// A jump must be the last element of its parent container. With three elements, a jump at
	    /// index 1 is flagged (1 &lt; 2), while one at index 2 is not.
	    /// </summary>
	    private void ProcessJump(ISFCJump jump)
        {    
            Debug.Assert(jump != null);
            _jumps.Add(jump);
            
            ISFCContainer container = _impl.GetElement(_impl.FindItem(jump.IdParent)) as ISFCContainer;
            if (container != null && _iElement >= 0 && _iElement < container.Count - 1)
                _sb.Append(Common.GetErrorPragma("Error.JumpOnlyAtEndOfBranch", jump.Id));
        }

        #endregion


		#region [Functions.Public.SFC]

        #region [Methods.Public.Functions.Accept]

        public void VisitBranch(ISFCBranch sfcbranch)
        {
            // A chart may open with a parallel branch but not with an alternative branch.
            if (_bFirst && !sfcbranch.Parallel)
            {
                _sb.Append(Common.GetErrorPragma("Error.HasToStartWithStep", sfcbranch.Id));
            }

            CheckIdentifier(sfcbranch.Name, true);
            _bFirst = false;

            // Segment that holds this branch; after the loop it is used to look at the element
            // just after the branch.
            ISFCSegment currentSegment = _currentSegment;

            ProcessLabelElement(sfcbranch);
            ProcessStepTransitionElement(sfcbranch);

            bool bOldParallel = _bParallel;
            // Once inside a parallel branch, nested branches also count as parallel.
            _bParallel = _bParallel || sfcbranch.Parallel;            
            
            // Sets the entry state of every segment. In a parallel branch it looks as if a
            // transition came before, so the segment must begin with a step. In an alternative
            // branch it looks as if a step came before, so a leading step gives
            // AlternativeNeedsTransition.
            _bStepElement = !sfcbranch.Parallel;
            _bTransitionElement = !_bStepElement;

            bool bFirstIsNotTransition = false;
            bool bLastIsJump = false;
            bool bOtherThanFirstAndLastWithCoilJump = false;

            // The loop and the nested VisitSegment overwrite _iElement, so the branch's own index
            // is restored afterwards for the lookup after the branch.
            int iElement = _iElement;

            for (int i = 0; i < sfcbranch.SegmentCount; i++)
            {
                _iElement = i;
                // Saved so that each segment starts from the same entry state; the values are
                // restored at the end of every iteration.
                bool bStepElement = _bStepElement;
                bool bTransitionElement = _bTransitionElement;
                _bFirstInBranch = true;
                
                ISFCSegment segment = sfcbranch.GetSegment(i);
                segment.Accept(this);
                
                if (segment.ElementCount > 0)
                {
                    // A parallel segment must end in a step. If it ends in an alternative branch
                    // whose first segment ends in a step, whose last segment ends in a jump and
                    // whose middle segments all end in jumps, that step is offered as reparable.
                    if (sfcbranch.Parallel)
                    {
                        if (!_bStepElement)
                        {
                            ISFCElement lastElement = segment.GetElement(segment.ElementCount - 1);
                            _sb.Append(Common.GetErrorPragma("Error.SimultaneousNeedsStep", lastElement.Id));
                            if (lastElement is ISFCBranch && !(lastElement as ISFCBranch).Parallel)
                            {
                                ISFCBranch lastBranch = lastElement as ISFCBranch;
                                if (lastBranch.SegmentCount > 1)
                                {
                                    ISFCSegment firstSegment = lastBranch.GetSegment(0);
                                    ISFCSegment lastSegment = lastBranch.GetSegment(lastBranch.SegmentCount - 1);
                                    bool bOtherThanFirstAndLastWithoutCoilJump = false;
                                    for (int j = 1; j < lastBranch.SegmentCount - 1; j++)
                                    {
                                        ISFCSegment otherthanFirstAndLastSegment = lastBranch.GetSegment(j);
                                        ISFCElement lastElementInCurrentSegment = otherthanFirstAndLastSegment.GetElement(otherthanFirstAndLastSegment.ElementCount - 1);
                                        if (!(lastElementInCurrentSegment is ISFCJump))
                                        {
                                            bOtherThanFirstAndLastWithoutCoilJump = true;
                                            break;
                                        }
                                    }
                                    ISFCStep firstSegmentStep = firstSegment.GetElement(firstSegment.ElementCount - 1) as ISFCStep;
                                    ISFCJump lastSegmentJump = lastSegment.GetElement(lastSegment.ElementCount - 1) as ISFCJump;
                                    if (firstSegmentStep != null && lastSegmentJump != null && !bOtherThanFirstAndLastWithoutCoilJump)
                                        _reparableSteps.Add(firstSegmentStep);
                                }
                            }
                        }
                    }
                    else
                    {
                        // An alternative segment must end in a transition unless it ends in a
                        // jump; the flags record the pattern tested after the loop.
                        ISFCElement lastElement = segment.GetElement(segment.ElementCount-1);
                        if (!_bTransitionElement && !(lastElement is ISFCJump))
                        {
                            _sb.Append(Common.GetErrorPragma("Error.AlternativeNeedsTransition", lastElement.Id));
                            if (i == 0)
                                bFirstIsNotTransition = true;
                        }
                        if (!(lastElement is ISFCJump) && i > 0 && i < sfcbranch.SegmentCount - 1)
                            bOtherThanFirstAndLastWithCoilJump = true;
                        if (lastElement is ISFCJump && i == sfcbranch.SegmentCount - 1) // last and coil jump
                            bLastIsJump = true;                        
                    }
                }

                _bStepElement = bStepElement;
                _bTransitionElement = bTransitionElement;
            }

            _bParallel = bOldParallel;
            _bFirstInBranch = false;
            _iElement = iElement;

            // Repair pattern for an alternative branch: the first segment lacks a closing
            // transition, the last segment and every middle segment end in jumps, and a transition
            // follows the branch. For a branch at index 2 in a five-element segment, 5 > 3, so
            // element 3 is tested.
            if (bFirstIsNotTransition)
            {
                if (bLastIsJump && !bOtherThanFirstAndLastWithCoilJump && currentSegment.ElementCount > _iElement + 1)
                {
                    ISFCTransition transitionAfterBranch = currentSegment.GetElement(_iElement + 1) as ISFCTransition;
                    if (transitionAfterBranch != null)
                        _reparableTransitions.Add(transitionAfterBranch);
                }
            }
            
            // The branch itself becomes the previous element for whatever follows it in the
            // enclosing segment.
            SetCurrenElementType(sfcbranch);

        }

		#endregion

        public void VisitTransition(ISFCTransition sfctrans)
        {
            if (_bFirst)
            {
                _sb.Append(Common.GetErrorPragma("Error.HasToStartWithStep", sfctrans.Id));
            }

            ProcessStepTransitionElement(sfctrans);
            SetCurrenElementType(sfctrans);

            _bFirst = false;
            // Cleared after every element, so only a segment's first element uses the branch-start
            // messages.
            _bFirstInBranch = false;
        }

		#region [Methods.Public.Functions.Accept]

        public void VisitSegment(ISFCSegment sfcsegment)
        {
            int iElementOld = _iElement;
            ISFCSegment currentSegmentOld = _currentSegment;
            // The check runs only for the outermost segment of the chart, visited before any
            // step, transition, branch or jump.
            if (_bFirst && currentSegmentOld == null)
            {
                SFCFinalElementFinder seef = new SFCFinalElementFinder();
                sfcsegment.Accept(seef);
                ISFCElement lastElement = seef.LastElement;
                if (Common.CompilerVersionManager.CompilerVersionToUse() < new System.Version("3.2.1.1"))
                {
                    if (!(lastElement is ISFCJump) && lastElement != null)
                        _sbWarnings.Append(Common.GetWarningPragma("Warning.LastElementNoJump", lastElement.Id));
                }
                else
                {
                    if (lastElement != null)
                    {
                        SFCVirtualJumpFinder stateVJF = new SFCVirtualJumpFinder();
                        lastElement.Accept(stateVJF);
                        if (!stateVJF.IsJump)
                            _sbWarnings.Append(Common.GetWarningPragma("Warning.LastElementNoJump", lastElement.Id));
                    }
                }
            }

            // Nested elements see this segment and their own index; both values are restored
            // afterwards, so callers keep their context.
            _currentSegment = sfcsegment;
            for (int i = 0; i < sfcsegment.ElementCount; i++)
            {
                _iElement = i;
                sfcsegment.GetElement(i).Accept(this);
            }

            _iElement = iElementOld;
            _currentSegment = currentSegmentOld;
        }

		#endregion

        /// <summary>
        /// Checks the step name and its main, entry and exit actions (actions may be empty). Each
        /// action name is recorded once and reported if it equals a step name already seen. The
        /// step name is then checked against associations, step actions and action variables in
        /// that order; only the first match is reported, and a conflicting step is not registered.
        /// </summary>
        public void VisitStep(ISFCStep sfcstep)
        {
            string stLabel = CheckIdentifier(sfcstep.Name, false);
            string stAction = CheckIdentifier(sfcstep.MainAction, true);

            if (!string.IsNullOrEmpty(stAction) && !_stepActions.ContainsKey(stAction))
                _stepActions[stAction] = sfcstep.MainAction;

            if (!string.IsNullOrEmpty(stAction) && _steps.ContainsKey(stAction))
                _sb.Append(Common.GetErrorPragma("Error.ActionStepConflict", sfcstep.MainAction.Id, stAction));

            stAction = CheckIdentifier(sfcstep.EntryAction, true);
            if (!string.IsNullOrEmpty(stAction) && !_stepActions.ContainsKey(stAction))
                _stepActions[stAction] = sfcstep.EntryAction;

            if (!string.IsNullOrEmpty(stAction) && _steps.ContainsKey(stAction))
                _sb.Append(Common.GetErrorPragma("Error.ActionStepConflict", sfcstep.EntryAction.Id, stAction));

            stAction = CheckIdentifier(sfcstep.ExitAction, true);
            if (!string.IsNullOrEmpty(stAction) && !_stepActions.ContainsKey(stAction))
                _stepActions[stAction] = sfcstep.ExitAction;

            if (!string.IsNullOrEmpty(stAction) && _steps.ContainsKey(stAction))
                _sb.Append(Common.GetErrorPragma("Error.ActionStepConflict", sfcstep.ExitAction.Id, stAction));

            if (stLabel != null)
            {
                if (_actions.ContainsKey(stLabel))
                {
                    ISFCActionAssociation sfcaa = _actions[stLabel];
                    _sb.Append(Common.GetErrorPragma("Error.ActionStepConflict", sfcaa.Id, stLabel));
                }
                else if (_stepActions.ContainsKey(stLabel))
                {
                    ISFCAttribute sfca = _stepActions[stLabel];
                    _sb.Append(Common.GetErrorPragma("Error.ActionStepConflict", sfca.Id, stLabel));                    
                }
                else if (_actionVars.ContainsKey(stLabel))
                {
                    ISFCActionAssociation sfcaa = _actionVars[stLabel];
                    _sb.Append(Common.GetErrorPragma("Error.ActionVarStepConflict", sfcaa.Id, stLabel));
                }
                else if (!_steps.ContainsKey(stLabel))
                {
                    _steps[stLabel] = sfcstep;
                }
            }

            // Alternation is checked before the element type is updated, because the check reads
            // the previous element's state.
            ProcessLabelElement(sfcstep);
            ProcessStep(sfcstep);
            ProcessStepTransitionElement(sfcstep);
            SetCurrenElementType(sfcstep);

            // Associations are visited after the step is registered, so an association named like
            // this step is reported as a conflict.
            for (int i = 0; i < sfcstep.ActionCount; i++)
            {
                sfcstep.GetActionAssociation(i).Accept(this);
            }

            _bFirst = false;
            _bFirstInBranch = false;
        }

        /// <summary>
        /// The association name is checked against steps before its variable is; if neither
        /// conflicts, the first association for each name and each variable is kept. Only steps
        /// visited earlier are known here.
        /// </summary>
        public void VisitActionAssociation(ISFCActionAssociation sfcaa)
        {            
            string stAction = CheckIdentifier(sfcaa.Name, false);

            if (stAction != null)
            {
                string item = sfcaa.VariableName;
                if (_steps.ContainsKey(stAction))
                    _sb.Append(Common.GetErrorPragma("Error.ActionStepConflict", sfcaa.Id, stAction));
                else if (_steps.ContainsKey(item))
                    _sb.Append(Common.GetErrorPragma("Error.ActionVarStepConflict", sfcaa.Id, item));
                else
                {
                    if (!_actions.ContainsKey(stAction))
                        _actions[stAction] = sfcaa;
                    if (!_actionVars.ContainsKey(item))
                        _actionVars[item] = sfcaa;
                }
            }
        }

        public void VisitJump(ISFCJump sfcjump)
        {
            // The return value is not used; this call only reports a jump target that is not an
            // identifier.
            CheckIdentifier(sfcjump.Name, false);
            
            if (_bFirst)
            {
                _sb.Append(Common.GetErrorPragma("Error.HasToStartWithStep", sfcjump.Id));
            }

            ProcessJump(sfcjump);
            ProcessStepTransitionElement(sfcjump);
            SetCurrenElementType(sfcjump);

            _bFirst = false;
            _bFirstInBranch = false;
        }

        /// <summary>
        /// A macro does not clear _bFirst and does not change the element state, so its inner
        /// segment continues the alternation of the enclosing segment. An empty macro gives only a
        /// warning.
        /// </summary>
        public void VisitMacro(ISFCMacro sfcmacro)
        {
            CheckIdentifier(sfcmacro.Name, false);
            ProcessLabelElement(sfcmacro);
            ISFCSegment s = sfcmacro.GetSegment();
            if (s.ElementCount <= 0)
            {
                _sbWarnings.Append(Common.GetWarningPragma("Warning.EmptyMacro", sfcmacro.Id, sfcmacro.Name.Value.Value));
            }
            s.Accept(this);
        }

        /// <summary>
        /// Parses the attribute text as one operand and then reads the next token. Text that is
        /// exactly one variable, component access, call, index access or global-scope operand
        /// returns trimmed. "Step1" passes; "a + b" fails because "+" follows the operand. With
        /// bAllowEmpty, text that gives no operand returns null without an error. Every other case
        /// reports an error against the owning element and returns null.
        /// </summary>
        protected string CheckIdentifier(ISFCAttribute attribute, bool bAllowEmpty)
        {            
            IToken token;
            string stAttributeText = null;
            IScanner s = SystemInstances.LanguageModelMgr.CreateScanner(attribute.Value.Value, false, false, false, false);
            s.AllowMultipleUnderlines = true;
            IParser p = SystemInstances.LanguageModelMgr.CreateParser(s);
            Debug.Assert(p != null);
            IExpression ex = p.ParseOperand();
            s.GetNext(out token);

            if (ex == null && bAllowEmpty)
                return stAttributeText;
            
            if (ex != null && token.Type == TokenType.EndOfStream &&
                (ex is IVariableExpression || ex is ICompoAccessExpression || ex is ICallExpression ||
                    ex is IIndexAccessExpression || ex is IGlobalScopeExpression))
            {
                stAttributeText = attribute.Value.Value.Trim();
                return stAttributeText;
            }

            ISFCElement element = _impl.GetElement(attribute);
            _sb.Append(Common.GetErrorPragma("Error.StepMacroLabelNoIdentifier", element.Id, attribute.Value.Value));
            return stAttributeText;
        }

		#endregion


		#region [Properties.Public.ReparableTransitions]

        /// <summary>
        /// Filled during VisitBranch; each read returns a new array.
        /// </summary>
        public ISFCTransition[] ReparableTransitions
		{
			get { return _reparableTransitions.ToArray(); }
		}

		#endregion

        #region [Properties.Public.ReparableSteps]

        public ISFCStep[] ReparableSteps
        {
            get { return _reparableSteps.ToArray(); }
        }

        #endregion
    }

    #endregion


    #region [Class: SFCVirtualJumpFinder]

    /// <summary>
    /// Starts at true and follows only the last element of each segment. A trailing step,
    /// transition, macro or action association, or an empty segment, clears the flag, and nothing
    /// sets it again. A branch checks all of its segments, so a branch whose two segments both end
    /// in jumps leaves it true, while one that ends in a step makes it false.
    /// </summary>
    class SFCVirtualJumpFinder : ISFCElementVisitor
    {
        #region [Fields]
        private bool _bJump = true;
        #endregion

        public bool IsJump
        {
            get { return _bJump; }
        }

        public void VisitSegment(ISFCSegment sfcsegment)
        {
            if (sfcsegment.Count > 0)
                sfcsegment.Get(sfcsegment.Count - 1).Accept(this);
            else
                _bJump = false;
        }

        public void VisitTransition(ISFCTransition sfctrans)
        {
            _bJump = false;
        }

        public void VisitStep(ISFCStep sfcstep)
        {
            _bJump = false;
        }

        public void VisitBranch(ISFCBranch sfcbranch)
        {
            for (int i = 0; i < sfcbranch.SegmentCount; i++)
            {
                sfcbranch.GetSegment(i).Accept(this);
            }
        }

        public void VisitJump(ISFCJump sfcjump)
        {
        }

        public void VisitMacro(ISFCMacro sfcmacro)
        {
            _bJump = false;
        }

        public void VisitActionAssociation(ISFCActionAssociation sfcaa)
        {
            _bJump = false;
        }
    }

    #endregion

    #region [ClassStepNameChanger]

    /// <summary>
    /// Appends "_" and the suffix, in place, to every step name and every jump target in segments,
    /// branches and macros, so jumps still match their renamed steps. With suffix "A", step "S1"
    /// becomes "S1_A" and a jump to "S1" becomes a jump to "S1_A". Transitions and action
    /// associations are left unchanged.
    /// </summary>
    class SFCStepNameChanger : ISFCElementVisitor
    {
        #region [Fields]
        private string _stNameSuffix;
        #endregion 

        #region [Constructor]
        public SFCStepNameChanger(string stNameSuffix)
        {
            _stNameSuffix = stNameSuffix;
        }
        #endregion

        #region [Methods.Public.Functions]
        public void VisitSegment(ISFCSegment sfcsegment)
        {
            for (int i = 0; i < sfcsegment.ElementCount; i++)
            {
                sfcsegment.GetElement(i).Accept(this);
            }
        }

        public void VisitTransition(ISFCTransition sfctrans)
        {
            return;
        }

        public void VisitStep(ISFCStep sfcstep)
        {
            sfcstep.Name.Value.Value += "_" + _stNameSuffix;
        }

        public void VisitBranch(ISFCBranch sfcbranch)
        {
            for (int i = 0; i < sfcbranch.SegmentCount; i++)
            {
                sfcbranch.GetSegment(i).Accept(this);
            }
        }

        public void VisitJump(ISFCJump sfcjump)
        {
            sfcjump.Name.Value.Value += "_" + _stNameSuffix;
        }

        public void VisitMacro(ISFCMacro sfcmacro)
        {
            sfcmacro.GetSegment().Accept(this);
        }

        public void VisitActionAssociation(ISFCActionAssociation sfcaa)
        {
            return;
        }
        #endregion
    }
    #endregion

#pragma warning restore 0618
}
