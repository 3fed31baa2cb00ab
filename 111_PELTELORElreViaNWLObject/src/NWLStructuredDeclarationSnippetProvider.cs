/*
 * Collects the implicit helper variables a structured declaration needs while the overridden
 * Process and Trigger methods visit demuxes, boxes, assignments, networks and parallel branches.
 * Each visit adds entries to the one shared ImplVarList, keyed by node or operand id and usually
 * an output index, and many choices depend on which compiler version CompilerVersionManager
 * selects. Result turns the gathered list into a single implicit variable declaration statement
 * and appends it to the shared _result sequence. AttributeInstanceVarDeclared reports whether any
 * trigger variable received the "instancevar" attribute, so it is only meaningful after the visits
 * have run.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System.Diagnostics;

namespace PELTELOR.ElreVia.NWLObject
{
    internal class NWLStructuredDeclarationSnippetProvider : AbstractNWLStructuredSnippetProvider
    {
        /// <summary>
        /// Every Process and Trigger overload writes into this list. It is built with
        /// _stActionName, the same name Result later passes to CreateImplicitVariableDeclarations.
        /// </summary>
        private ImplVarList         _implVars;
        /// <summary>
        /// Set to true as soon as one trigger variable gets the "instancevar" attribute, and never
        /// reset afterwards.
        /// </summary>
        private bool                _bInstanceVarAttributeDeclared;
        #region Constructor
        internal NWLStructuredDeclarationSnippetProvider(ILanguageModelBuilder3 builder3, IObject owner, SnippetParams snippetParams)
            : base(builder3, owner, snippetParams)
        {
            _implVars = new ImplVarList(_stActionName);
        }
        #endregion Constructor
        #region Methods
        /// <summary>
        /// A demux reserves a branch variable keyed by its VarId, but only when its input is
        /// connected.
        /// </summary>
        protected override void Process(IBoxTreeDemux ibtdm, IExpression expression)
        {
            if (ibtdm.Input != null)
            {
                _implVars.AddBranch(ibtdm.VarId);
            }
        }

        protected override void Process(IBoxTreeBox ibtb, IList<IExpression> expressions, IBoxTreeAssign ibtaTopLevel, bool bIsTopLevel)
        {
            IInput[] iipInputs = ibtb.InputItemList;
            IOperand[] iopOutputs = ibtb.Outputs.List;
            bool bOpLike = Common.OperatorLikeCall(ibtb);
            bool bOpCall = (ibtb.CallType == Operator.Call);
            bool bEn = Common.GetEnByPropertyOrParam(ibtb);
            bool bEno = Common.GetEnoByPropertyOrParam(ibtb);
            // bEna is true only when EN and ENO are both active, and several branches below test
            // it instead of the two separate flags.
            bool bEna = bEn && bEno;
            int? boxMainIndex = Common.GetBoxMainOutputIndex(ibtb);

            #region Problemvariables
            if (bEna)
            {
                _implVars.AddEnEno(ibtb.Id);

                // Starts at index 1, so output 0 is skipped. Every null output calls Add(ibtb.Id,
                // 0) again, so the same key can be requested several times.
                for (int i = 1; i < iopOutputs.Length; i++)
                {
                    if (iopOutputs[i] == null)
                    {
                        _implVars.Add(ibtb.Id, 0);
                    }
                }
            }
            #region SeriesTrigger
            // On newer compilers each input pin with a rising or falling edge flag is passed to
            // the pin-level Trigger overload together with its index.
            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
            {
                IBoxTreeBox6 ibtb6 = ibtb as IBoxTreeBox6;

                for (int i0 = 0; i0 < ibtb6.InputFlags.Length; i0++)
                {
                    IFlags2 iFlagsIn = ibtb6.InputFlags[i0];
                    if (iFlagsIn.Rtrig || iFlagsIn.Ftrig)
                    {
                        Trigger(ibtb as IBoxTreeBox6, i0);
                    }
                }
            }
            #endregion SeriesTrigger
            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
            {
                if (bEn && !bEno && !Common.IsComparisonOperator(ibtb))      // #9557 bei EN an der OperatorBox und ENO inaktiv: Problemvariable schreiben: EN weitergeben für positiven Impuls    (auch wenn kein Operator)
                {
                    // The EN pass-through variable is only reserved when the box sits under a
                    // top-level assignment or is itself top level.
                    if (ibtaTopLevel != null || bIsTopLevel)                 // s. 2D2B8612-ABA1-4190-A2E5-C7920408A3C0
                    {
                        _implVars.AddEn(ibtb.Id);
                    }
                }
            }
            // Operator-like calls go down this branch only if the concrete BoxTreeBox carries
            // OperatorInfo or the call type is Operator.Call. Everything else falls through to the
            // function and method handling.
            if (bOpLike && ((((BoxTreeBox)ibtb).OperatorInfo != null) || bOpCall))
            {
                if (bIsTopLevel)
                {
                    // A top-level operator with no outputs, or with just one null output, still
                    // needs a variable to hold its result, except for LimitValue.
                    if ( // ohne Ausgang:
                       (iopOutputs.Length == 0) ||
                       (iopOutputs.Length == 1 && iopOutputs[0] == null))
                    {
                        if (ibtb.CallType != Operator.LimitValue)
                        {
                            _implVars.Add(ibtb.Id, 0);
                        }
                    }
                }
                // With ENO active, output 1 gets a variable keyed by its own operand id when
                // IsWrongIdentifier flags its expression.
                if (bEno && ibtb.Outputs.List.Length > 1)
                {                       // 349C2B0C-BCC9-4E0E-8205-579B2864346B
                    IOperand iop = ibtb.Outputs.List[1];
                    if (iop != null && IsWrongIdentifier(iop.OperandExpr))
                    {
                        _implVars.Add(iop.Id, 0);
                    }
                }

                // This is the same EN-without-ENO test as above, but it only applies under a
                // top-level assignment, and it adds the output-0 variable rather than calling
                // AddEn.
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0    // D12CCBF5-2450-4DE7-8C1D-68F05FB4DC01
                    && bEn && !bEno
                    && !Common.IsComparisonOperator(ibtb)
                    && ibtaTopLevel != null)
                {
                    _implVars.Add(ibtb.Id, 0);
                }
            }   // if(bOpLike)               
            else
            {
                // True when the instance operand has text. It is only read by the output loop on
                // the newest compiler versions.
                bool bInstanceExpected = !String.IsNullOrEmpty(ibtb.Instance.OperandExpr);
                if (bEna && ibtb.Outputs.List.Length > 1)                               // 349C2B0C-BCC9-4E0E-8205-579B2864346B
                {
                    // For LimitValue and SelectValue with both EN and ENO, output 1 is checked the
                    // same way as the ENO case in the operator branch.
                    if (ibtb.CallType == Operator.LimitValue ||                         // 404D4C44-42EB-4F64-B7BA-9F6619925B4F
                        ibtb.CallType == Operator.SelectValue)                          // #: 2740B3F5-4DD3-455E-A546-46F015E8683A 
                    {
                        IOperand iop = ibtb.Outputs.List[1];                            // nur EN, kein ENO: OUT ist Problemvariable
                        if (iop != null && IsWrongIdentifier(iop.OperandExpr))          // #9557 #10354
                        {
                            _implVars.Add(iop.Id, 0);
                        }
                    }
                }

                #region Functions and Methods
                if (FuncOrMethod(ibtb))
                {
                    int? mainReturnIndex = MainReturnPinIndex(ibtb);
                    #region Ausgang RETURN_VALUES
                    // A return variable is reserved only when the box has a main output index and
                    // its internal output is present. Example: mainReturnIndex null reserves one.
                    // mainReturnIndex 2 with boxMainIndex 1 reserves one only while bEna is false.
                    if (boxMainIndex.HasValue && !InternalOutputMissing(ibtb))
                    {
                        if (!mainReturnIndex.HasValue ||                            // RETURN-Variable ist benutzerdefiniert
                             (mainReturnIndex.HasValue &&
                             mainReturnIndex.Value != boxMainIndex.Value &&
                             !bEna)
                         )
                        {   // Reserviere eine Problemvariable für die nicht verwendete RETURN-Variable

                            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_0)
                            {
                                // The outer test also passes when mainReturnIndex is null and bEna
                                // is true. Newer compilers then add nothing, while older ones
                                // still add the variable at boxMainIndex.
                                if (mainReturnIndex.HasValue || !bEna)  // MR #10531, !bena: 625c831b-1687-401c-bffc-fab9fc319dc3
                                {
                                    _implVars.Add(ibtb.Id, boxMainIndex.Value);
                                }
                            }
                            else
                            {
                                _implVars.Add(ibtb.Id, boxMainIndex.Value);
                            }

                        }
                    }
                    #endregion Ausgang RETURN_VALUES
                    #region Ausgang OUT Parameter
                    // When ENO is active, index 0 is skipped, so only the remaining pins are
                    // treated as OUT parameters.
                    for (int i = bEno ? 1 : 0; i < iopOutputs.Length; i++)
                    {
                        if (iopOutputs[i] != null)
                        {
                            IFlags2 opFlags = iopOutputs[i].Flags as IFlags2;
                            bool bInOutAssignedInstance=false; // 8F5292F4-ED3E-47c2-A70F-108D17FA57ED  
                            // Older compilers check every output. Newer ones skip the pin that
                            // equals mainReturnIndex, because that pin was already handled above.
                            if (
                                Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_5_3_0
                                || !mainReturnIndex.HasValue || mainReturnIndex.Value != i)
                            {
                                // On the newest versions, a box with an instance operand marks
                                // every checked non-null output, whatever its flags are.
                                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_40)        // #11344
                                {
                                    if (bInstanceExpected)
                                    {
                                        bInOutAssignedInstance = true;
                                    }
                                }
                                // An output that is negated, set or reset, or that has an assigned
                                // instance, needs its own variable at index i.
                                if (opFlags.Negation2 || opFlags.Set2 || opFlags.Reset || bInOutAssignedInstance)
                                {
                                    _implVars.Add(ibtb.Id, i);
                                }
                            }
                        }
                    }
                    // nur für EN, kein ENO #9557
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_2_0)
                    {
                        // A function or method with EN but no ENO also reserves the output-0
                        // variable.
                        if (bEn && !bEno)
                        {
                            _implVars.Add(ibtb.Id, 0);
                        }
                    }
                    #endregion Ausgang OUT Parameter
                }
                #endregion Functions and Methods
            }
            #endregion Problemvariables

            if (bEno)
            {                                                                       // 3C6D861E-75AF-493A-8665-4D1D18ADEED1
                // A top-level box with ENO gets its output-0 variable explicitly typed as BOOL.
                if (bIsTopLevel)
                {
                    _implVars.Add(ibtb.Id, 0, "BOOL");
                }
            }
        }

        protected override void Process(IBoxTreeAssign ibta, IExpression expression, bool bIsTopLevel)
        {
            IOperand[] iopOutputs = ibta.Outputs.List;

            // Assignments with several outputs, or assignments wired into another block, need a
            // variable at output 0.
            if (iopOutputs.Length > 1 ||                        // mehr als ein Ausgang, oder
                !bIsTopLevel)                                   // vernetzt an anderem Baustein 31E13B72-E8ED-4476-99BC-A35F80DEF989
            {
                _implVars.Add(ibta.Id, 0);
            }

            for (int i = 0; i < iopOutputs.Length; i++)
            {
                IOperand iop = iopOutputs[i];
                // Return and jump outputs never get a variable. Any other output whose expression
                // fails IsWrongIdentifier is keyed by its operand id and index i.
                if (
                   !iop.Flags.Return &&             // DD9E2B40-CD54-4B57-BE2D-F7A85E446943
                   !iop.Flags.Jump &&
                   IsWrongIdentifier(iop.OperandExpr))
                {
                    _implVars.Add(iop.Id, i);
                }
            }
        }

        protected override void Process(INetwork inw)
        {
            INetworkWithIL innWithIL = inw as INetworkWithIL;
            // Only networks with IL active contribute. The generator builds their implicit
            // variables, and the names are copied into the list unchanged through AddVerbatim.
            if (innWithIL != null && innWithIL.ILActive)
            {
                INWLImplementationObject implObj = (inw as INetwork2).ImplObj as INWLImplementationObject;
                NWLImplicitVariablesGenerator varGenerator = new NWLImplicitVariablesGenerator(innWithIL, implObj);
                LList<ImplicitVariable> lillList = varGenerator.Vars.List;
                foreach (var imp in lillList)
                {
                    _implVars.AddVerbatim(imp.Name);
                }
            }
        }

        protected override void Process(IBoxTreeParallel ibtp, 
            ISequenceStatement seqInput, 
            IExpression exprInput, 
            IList<ISequenceStatement> seqTrees, 
            IList<IExpression> exprTrees, 
            IList<Int32> boxed, 
            IList<Int32> wired, 
            Boolean bIsTopLevel)
        {
            // A parallel node with at least one boxed entry reserves two branch variables for its
            // id, one for true and one for false.
            if (boxed.Count > 0)
            {
                _implVars.AddParallelBranch(ibtp.Id, true);
                _implVars.AddParallelBranch(ibtp.Id, false);
            }
        }
        #endregion Methods
        #region Properties
        internal ISequenceStatement Result
        {
            get
            {
                #region ImplicitVariables
                // When the list is empty no declaration is created and _result is returned as it
                // is. Otherwise _builder must be an INWLLanguageModelBuilder for the cast to
                // succeed.
                if (_implVars.List.Count > 0)
                {
                    IVariableDeclarationListStatement lvdls =
                    ((INWLLanguageModelBuilder)_builder).CreateImplicitVariableDeclarations(
                       _implVars.List,
                       _stActionName);
                    _result.AddStatement(lvdls);
                }
                #endregion ImplicitVariables

                return _result;
            }
        }

        public bool AttributeInstanceVarDeclared
        {
            get
            {
                return _bInstanceVarAttributeDeclared;
            }
        }
        #endregion Properties
        /// <summary>
        /// Handles edge flags set on the tree node itself, while the overload below handles a
        /// single box input pin.
        /// </summary>
        protected override void Trigger(IBoxTree ibt)
        {
            if (ibt.Flags.Rtrig || ibt.Flags.Ftrig)
            {
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_30)
                {
                    // Newer compilers create no trigger variable inside functions.
                    if (_bFunction)                         // #11043, #11414: c303673f-befe-46d3-8c23-937e53656e73
                    {
                        return;
                    }
                    ImplicitVariable impVar = _implVars.AddTrigger(ibt.Id, ibt.Flags.Rtrig);
                    // On newer compilers, methods, property accessors and transitions mark the
                    // trigger variable as an instance variable. Older compilers do this only for
                    // methods.
                    if ((_bPouMethod || _bPropertyAccessor || _bTransition) && impVar != null)
                    {
                        impVar.AddAttribute(new Attribute("instancevar", null));
                        _bInstanceVarAttributeDeclared = true;
                        return;
                    }
                }
                else
                {
                    ImplicitVariable impVar = _implVars.AddTrigger(ibt.Id, ibt.Flags.Rtrig);
                    if (_bPouMethod && impVar != null)
                    {
                        impVar.AddAttribute(new Attribute("instancevar", null));
                        _bInstanceVarAttributeDeclared = true;
                    }
                }
            }
        }
        protected override void Trigger(IBoxTreeBox6 ibtb, int nInputPinIndex, 
            IExpression expression=null)
        {
            // A null box is rejected. A pin index past the end of InputFlags is ignored silently.
            if(ibtb == null)
	{ 
	throw new ArgumentNullException("ibtb"); 
	}
            if (nInputPinIndex < ibtb.InputFlags.Length)
            {
                IFlags2 fFlags = ibtb.InputFlags[nInputPinIndex];
                if (fFlags.Rtrig || fFlags.Ftrig)
                {
                    if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_3_30)
                    {
                        // Follows the same version and POU-kind rules as the tree-level Trigger,
                        // but the variable is keyed by box id and pin index.
                        if (_bFunction)                         // #11043, #11414: 49dfd837-5279-45a3-9c2b-2b9caf6e7283
                        {
                            return;
                        }
                        ImplicitVariable impVar = _implVars.AddTrigger(ibtb.Id, nInputPinIndex, fFlags.Rtrig);
                        if ((_bPouMethod || _bPropertyAccessor || _bTransition) && impVar != null)
                        {
                            impVar.AddAttribute(new Attribute("instancevar", null));
                            _bInstanceVarAttributeDeclared = true;
                            return;
                        }
                    }
                    else
                    {
                        ImplicitVariable impVar = _implVars.AddTrigger(ibtb.Id, nInputPinIndex, fFlags.Rtrig);
                        if (_bPouMethod && impVar != null)
                        {
                            impVar.AddAttribute(new Attribute("instancevar", null));
                            _bInstanceVarAttributeDeclared = true;
                        }

                    }

                }
            }
        }

        protected override void ProcessLegacyBranch(IOperand iop, Boolean bSplitPoint)
        {
            if (iop != null)
            {
                // Legacy branches reserve a variable only at split points, keyed by the operand's
                // expression text.
                if (bSplitPoint)
                {
                    _implVars.AddLegacyBranch(iop.OperandExpr);
                }
            }
        }

        /// <summary>
        /// This provider never exposes a current expression, so the getter always returns null.
        /// </summary>
        public override IExpression CurrentExpression
        {
            get { return null; }
        }
    }
}
