/*
 * Turns a parsed statement and expression tree into a tree of boxes and operands (IBoxTree) by
 * visiting each node and leaving the result in the top frame of a stack. Each recursive child
 * visit is wrapped in Push and Pop, so the child writes into a fresh frame and the caller reads
 * its btCurrent before popping. Assignments become BoxTreeAssign nodes with output operands, calls
 * and operators become BoxTreeBox nodes, and leaf expressions become BoxTreeOperand nodes holding
 * the node's text. Call parameters come from a signature looked up through
 * SystemInstances.LanguageModelMgr. An unconditional return or jump rewrites the last recorded
 * intermediate operand, a static field shared by all instances, instead of adding a box; after
 * visiting, GetTree reads the bottom-level result.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.NWLObject
{
    /// <summary>
    /// Visitor that builds the network; the signature guid given to the constructor drives every
    /// identifier and signature lookup made while visiting calls.
    /// </summary>
    public class NetworkBuilder : IExprVisitor
    {
        /// <summary>
        /// One frame of the build stack, holding the result produced at one nesting level of the
        /// visit.
        /// </summary>
        private class NetworkBuilderStackContent
        {
            /// <summary>
            /// Starts null in a fresh frame; visits of unsupported node kinds leave it as it was,
            /// so the caller then sees null or the earlier result.
            /// </summary>
            public IBoxTree btCurrent; // the currently being built network

            public NetworkBuilderStackContent()
            {
            }
        }

		/// <summary>
		/// Stack of frames; the constructor pushes the first one so TopOfStack and GetTree always
		/// have a frame to read.
		/// </summary>
		LStack<NetworkBuilderStackContent> _stackAttributes = new LStack<NetworkBuilderStackContent>();
		/// <summary>
		/// Passed to FindSignature and GetIdentifierInfo when a call expression is visited.
		/// </summary>
		Guid _guidSignature = Guid.Empty;
        /// <summary>
        /// Static, so it persists across instances and visits; set by an assignment whose target
        /// text starts with "_B00", then consumed and reset to null by the next unconditional
        /// RETURN or JMP.
        /// </summary>
        static IOperand _iopLastIntermediate = null; // the last operand which is a register (for RETURN and JMP) 

        // access to the created network
        public IBoxTree GetTree()
        {
            // if there was a network built, return it
            return TopOfStack.btCurrent;
        }

        /// <summary>
        /// Opens a new empty frame for a child visit; every Push in the visitors is matched by a
        /// Pop after the child's result has been read.
        /// </summary>
        public void Push()
		{
			_stackAttributes.Push(new NetworkBuilderStackContent());
		}

		/// <summary>
		/// Discards the top frame, so the caller must copy btCurrent out before calling this.
		/// </summary>
		public void Pop()
		{
			_stackAttributes.Pop();
		}

		private NetworkBuilderStackContent TopOfStack
		{
			get
			{
                return _stackAttributes.Peek();
			}
		}


		/// <summary>
		/// Pushes the root frame before storing the signature, so the builder is ready to visit at
		/// once.
		/// </summary>
		public NetworkBuilder(Guid guidSignature)
        {
            Push();
            _guidSignature = guidSignature;
        }

		#region IExprementVisitor Members
		
        /// <summary>
        /// Loops, exits, continues and several other statement kinds produce no box and leave the
        /// current frame unchanged.
        /// </summary>
        public void visit(IWhileStatement whilst)
        {
            return;
        }

        public void visit(IRepeatStatement repeat)
        {
            return;
        }

        public void visit(IForStatement forloop)
        {
            return;
        }

        public void visit(IExitStatement exit)
        {
            return;
        }

        public void visit(IContinueStatement cont)
        {
            return;
        }

        /// <summary>
        /// All statements are visited in the same frame without Push, so each one that produces a
        /// box overwrites btCurrent and only the last such result stays for GetTree.
        /// </summary>
        public void visit(ISequenceStatement seq)
        {
            IStatement[] stms = seq.Statements;
            foreach (IStatement stm in stms)
                ((IExprement)stm).AcceptVisitor(this);
        }      
    
        /// <summary>
        /// Builds one assignment box: the right side's tree becomes RValue and the left side, when
        /// it resolves to an operand, becomes an output; the box replaces the current frame's
        /// result.
        /// </summary>
        public void visit(IAssignmentExpression assign)
        {
            BoxTreeAssign assignbox = new BoxTreeAssign();

            // recursively resolve the RValue expression
            Push();           
            ((IExprement)assign.RValue).AcceptVisitor(this);
            // Read before Pop; if the right side produced nothing, the assignment is dropped and
            // the frame is left untouched.
            assignbox.RValue = TopOfStack.btCurrent;
            Pop();
            // don't insert an empty box in the tree
            if (assignbox.RValue == null)
                return;
            // Chained assignment such as a := b := x: the inner box's RValue is hoisted and its
            // outputs are appended, giving one box with RValue x and outputs b and a.
            if (assignbox.RValue is BoxTreeAssign)
            {
                BoxTreeAssign rightassign = assignbox.RValue as BoxTreeAssign;
                assignbox.RValue = rightassign.RValue;
                foreach (IOperand outputs in rightassign.Outputs.List)
                    assignbox.Outputs.AppendOutputItem(outputs);
            }

            // recursively resolve the LValue expression
            Push();
            ((IExprement)assign.LValue).AcceptVisitor(this);

            // The left side's tree, kept after the frame is popped and used below as either the
            // output operand or the whole result.
            IBoxTree output = TopOfStack.btCurrent;
            Pop();

            // STL: LD X; ST Y => LD X; ST Y
            if (assign.RValue is ILiteralExpression
                && assign.LValue is ICallExpression)
            {
                ILiteralExpression lit = assign.RValue as ILiteralExpression;
                // A right side that is the Bool literal with value 1, assigned to a call, makes
                // the result just the call's box and discards the assignment box.
                if(lit.ConstantType == TypeClass.Bool
                    && lit.LongValue == 1)
                {
                    TopOfStack.btCurrent = output;
                    return;
                }
            }

                
            // Only an operand target yields an assignment box; any other target shape leaves the
            // frame unchanged, so the assignment contributes nothing.
            if (output is BoxTreeOperand)
            {
                IBoxTreeOperand treeop = output as IBoxTreeOperand;
                if (treeop != null && treeop.Operand != null) 
                {
                    assignbox.Outputs.AppendOutputItem(treeop.Operand);

                    // The same operand object is remembered so that a following unconditional
                    // RETURN or JMP can change it in place.
                    if (treeop.Operand.OperandExpr.StartsWith("_B00")) // fast fix for last intermediat operand
                        _iopLastIntermediate = treeop.Operand;
                  
                    TopOfStack.btCurrent = assignbox;
                }
            }
        }

        public void visit(IIfStatement ifst)
        {
            return;
        }

        /// <summary>
        /// Conditional return: the condition's tree becomes RValue. Unconditional with nothing
        /// pending: RValue is a "TRUE" operand. Unconditional after a recorded intermediate: that
        /// operand is retargeted and no box is built.
        /// </summary>
        public void visit(IReturnStatement returnst)
        {
            BoxTreeAssign boxtreeassign = new BoxTreeAssign();
            if (returnst.Condition != null)
            {
                // recursively resolve the condition expression
                Push();
                ((IExprement)returnst.Condition).AcceptVisitor(this);
                if(TopOfStack.btCurrent != null)
                    boxtreeassign.RValue = TopOfStack.btCurrent;
                Pop();
            }
            else
            {
                // With a pending intermediate operand, no box is needed, because the earlier
                // assignment's output itself becomes the return.
                if (_iopLastIntermediate == null)
                {
                    IBoxTreeOperand box = new BoxTreeOperand();
                    box.Operand.OperandExpr = "TRUE";
                    boxtreeassign.RValue = box ;
                }
                else
                {
                    // STL 0.20 instead of a = a, a := 1 RETURN we simply generate a := :RETURN
                    _iopLastIntermediate.Flags.Return = true;
                    _iopLastIntermediate.OperandExpr = "RETURN";
                    _iopLastIntermediate = null;
                    // Cleared so this statement adds nothing of its own to the network.
                    TopOfStack.btCurrent = null;
                    return;
                }
            }

            // The output operand carries only the Return flag; its expression is left as the
            // Operand constructor sets it.
            IOperand operand = new Operand();
            operand.Flags.Return = true;
            boxtreeassign.Outputs.AppendOutputItem(operand);
            TopOfStack.btCurrent = boxtreeassign; 
        }

        /// <summary>
        /// Same three cases as visit(IReturnStatement), but the output operand is flagged Jump and
        /// its expression is the label name.
        /// </summary>
        public void visit(IJumpStatement gotost)
        {
            BoxTreeAssign boxtreeassign = new BoxTreeAssign();

            if (gotost.Condition != null)
            {
                // recursively resolve the condition expression
                Push();
                ((IExprement)gotost.Condition).AcceptVisitor(this);
                if (TopOfStack.btCurrent != null)
                    boxtreeassign.RValue = TopOfStack.btCurrent;
                Pop();
            }
            else
            {
                if (_iopLastIntermediate == null)
                {
                    IBoxTreeOperand box = new BoxTreeOperand();
                    box.Operand.OperandExpr = "TRUE";
                    boxtreeassign.RValue = box;
                }
                else
                {
                    // in IEC ST jump to a label immediately before them hardly makes sense
                    // however, in the STL networks, the pattern is to use an empty operator to jump
                    // and then the jump is the last element in the network
                    // we simply change the previous Intermediata operator to a jump
                    _iopLastIntermediate.Flags.Jump = true;
                    // The label replaces the operand's expression, so the earlier assignment now
                    // ends in a jump to that label.
                    _iopLastIntermediate.OperandExpr = gotost.Label;
                    _iopLastIntermediate = null;
                    TopOfStack.btCurrent = null;
                    return;
                }

            }

            // The label text is the operand expression, and the Jump flag marks it as a jump
            // target rather than a variable.
            IOperand operand = new Operand();
            operand.OperandExpr = gotost.Label;
            operand.Flags.Jump = true;
            boxtreeassign.Outputs.AppendOutputItem(operand);
            TopOfStack.btCurrent = boxtreeassign;        
        }

        public void visit(ILabelStatement label)
        {
            return;
        }

        public void visit(ICommentStatement comment)
        {
            return;
        }

        public void visit(IPragmaStatement pragma)
        {
            return;
        }

        /// <summary>
        /// Visited in the current frame without Push, so the expression's result becomes this
        /// statement's result directly.
        /// </summary>
        public void visit(IExpressionStatement expstat)
        {
            ((IExprement)expstat.Expr).AcceptVisitor(this);
        }

        /// <summary>
        /// Builds a box for a function, function block or program call: its type comes from the
        /// callee text or its instance type, its parameter slots come from the signature, and each
        /// input assignment is resolved by position.
        /// </summary>
        public void visit(ICallExpression call)
        {
            // recurse here, build all the boxes
            // depending on the current context...

            BoxTreeBox box = new BoxTreeBox();
            box.BoxType = ((IExprement)call.Callee).ToString() ;// name of function and fb -> boxType
            box.Instance.OperandExpr = null;
			IPreCompileContext preOpb;
			// The signature may not be found; then preOpb is null, no scope is created, and the
			// box keeps only the callee text and the raw input assignments.
			SystemInstances.LanguageModelMgr.FindSignature(_guidSignature, out preOpb);
			IPrecompileScope scope = preOpb != null ? preOpb.CreatePrecompileScope(Guid.Empty) : null;
            ISignature sig = null;
            if (preOpb != null)
            {
                // Only the first identifier entry found for the callee name decides how the call
                // is treated.
                IIdentifierInfo[] iidArray = preOpb.GetIdentifierInfo(_guidSignature, ((IExprement)call.Callee).ToString());
                if (iidArray != null && iidArray.Length > 0)
                {
                    // A user-defined type means the callee is an instance, so its name moves to
                    // Instance, BoxType becomes the type name, and the signature is looked up
                    // globally by the upper-cased type name.
                    if (iidArray[0].Type != null && iidArray[0].Type.Class == TypeClass.Userdef)
                    {
                        box.Instance.OperandExpr = box.BoxType;
                        box.BoxType = iidArray[0].Type.ToString();
                        sig = scope.FindSignatureGlobal(box.BoxType.ToUpperInvariant());
                    }
                    else if (iidArray[0].Signature != null && iidArray[0].Signature.POUType == Operator.CALL)
                        sig = iidArray[0].Signature;
                }

                if (sig != null)
                {
                    box.CallType = sig.POUType;

                    bool firstReturn = true;
                    // Outputs flagged RETURN are skipped. For the rest, the first adds a null
                    // output slot and each later one adds an operand with empty text; for example,
                    // three such outputs give [null, "", ""]. Output parameter names are recorded
                    // only when the call type is neither CALL nor CALLCND.
                    foreach (IVariable param in sig.AllOutputs)
                    {
                        if (param.HasFlag(VarFlag.RETURN) == false)
                        {
                            if (box.CallType != Operator.CALL && box.CallType != Operator.CALLCND) // program call
                                box.OutputParams.AppendParam(param.OrgName, param.Type.ToString());

                            if (!firstReturn)
                            {
                                IOperand op = new Operand(); // a dummy...
                                op.OperandExpr = "";
                                box.Outputs.AppendOutputItem(op);
                            }
                            else
                            {
                                box.Outputs.AppendOutputItem(null); // not allocated for the first output
                                firstReturn = false;
                            }
                        }
                    }
                }
            }

            // Treatment of input assignment expression
            IAssignmentExpression[] inputAssignments = call.InputAssigns;

            // Empty defaults keep the loop below valid without a signature; then only the number
            // of assignments drives it and no parameter names are added.
            IVariable[] inputs = new IVariable[0];
            IVariable[] inouts = new IVariable[0];
            if (sig != null)
            {
                inputs = sig.Inputs;
                inouts = sig.InOuts;
            }

            // Iterates over the larger of declared slots and given assignments. For example, 2
            // inputs and 1 in-out with 1 assignment gives 3 passes: slot 0 is resolved, and slots
            // 1 and 2 get empty operands. Inputs come first, then in-outs.
            int nAINum = inputs.Length + inouts.Length;
            if (inputAssignments.Length > nAINum)
                nAINum = inputAssignments.Length;
           
            for (int iCnt = 0; iCnt < nAINum; iCnt++)
            {
                // input parameter defintion
                if (iCnt < inputs.Length)
                {
                    IVariable param = inputs[iCnt];
                    box.InputParams.AppendParam(param.OrgName, param.Type.ToString());
                }
                else if (iCnt >= inputs.Length && iCnt < inputs.Length + inouts.Length)
                {
                    IVariable param = inouts[iCnt - inputs.Length];
                    box.InputParams.AppendParam(param.OrgName, param.Type.ToString());
                }

                // Assignments are matched by position, not by name. A missing RValue, or one whose
                // text is "!!!ERROR!!!", gets an empty placeholder operand instead.
                if (iCnt < inputAssignments.Length && inputAssignments[iCnt].RValue != null && inputAssignments[iCnt].RValue.ToString() != "!!!ERROR!!!")
                {
                    // input parameter assignment
                    Push();

                    IExpression right = inputAssignments[iCnt].RValue;
                    ((IExprement)right).AcceptVisitor(this);   // entry of next box
                    // If the input's visit produced nothing, no item is appended for this slot.
                    if (TopOfStack.btCurrent != null)
                        box.AppendInputItem(TopOfStack.btCurrent);

                    Pop();
                }
                else
                {
                    BoxTreeOperand boxOperand = new BoxTreeOperand();
                    boxOperand.Operand.OperandExpr = "";
                    box.AppendInputItem(boxOperand);
                }
            }
            // Set even if no signature was found, so an unresolved call still yields a box.
            TopOfStack.btCurrent = box;
        }//visit (ICallExpression)
        
        public void visit(IDefineReference defref)
        {
            return;
        }

        public void visit(IVariableReference varref)
        {
            return;
        }

        public void visit(ITypeReference typeref)
        {
            return;
        }

        public void visit(IPouReference pouref)
        {
            return;
        }

        public void visit(IDefinedExpression defexp)
        {
            return;
        }

        public void visit(IPragmaOperatorExpression popexp)
        {
            return;
        }

        public void visit(IPragmaIfStatement pifst)
        {
            return;
        }

        public void visit(IDefineStatement defstate)
        {
            return;
        }

        public void visit(IHasTypeExpression hastype)
        {
            return;
        }

        public void visit(IHasAttributeExpression hasattribute)
        {
            return;
        }

        public void visit(IHasValueExpression hasvalue)
        {
            return;
        }

        public void visit(IPragmaAssertion assertion)
        {
            return;
        }

        /// <summary>
        /// Operators whose nested boxes of the same type are merged into one box with more inputs
        /// by visit(IOperatorExpression).
        /// </summary>
        public bool IsExtensible (Operator op)
        {
            switch (op)
            {
                case Operator.ADD:
                case Operator.MUL:
                case Operator.AND:
                case Operator.OR:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Listed operators map to fixed names; any other operator uses its enum name in upper
        /// case.
        /// </summary>
        public string GetTextOfOperator(Operator op)
        {
            switch (op)
            {
                case Operator.ADD:
                    return "ADD";
                case Operator.SUB:
                    return "SUB";
                case Operator.MUL:
                    return "MUL";
                case Operator.DIV:
                    return "DIV";
                case Operator.LT:
                    return "LT";
                case Operator.LE:
                    return "LE";
                case Operator.EQ:
                    return "EQ";
                case Operator.NE:
                    return "NE";
                case Operator.GT:
                    return "GT";
                case Operator.GE:
                    return "GE";
                case Operator.EXPT:
                    return "EXPT";
                default:
                    return op.ToString().ToUpperInvariant();
            }
        }

        /// <summary>
        /// NOT builds no box: its single operand is visited in the current frame and the result
        /// gets the Negation2 flag. A NOT with any other operand count produces nothing.
        /// </summary>
        public void visit(IOperatorExpression op)
        {
            if (op.Code == Operator.NOT)
            {
                IExpression[] operands = op.Operands;
                if (operands.Length != 1)
                    return;
                ((IExprement)operands[0]).AcceptVisitor(this);
                IBoxTree rtn = TopOfStack.btCurrent;
                if (rtn != null)
                    ((IFlags2)rtn.Flags).Negation2 = true;
                return;
            }
            // Each operand is resolved in its own frame and appended as an input of a box named
            // after the operator.
            BoxTreeBox box = new BoxTreeBox();
            box.BoxType = GetTextOfOperator(op.Code);
            box.Instance.OperandExpr = null;
            IExpression[] operands_not = op.Operands;
            IBoxTree part;
            foreach (IExpression onecontent in operands_not)
            {
                Push();
                ((IExprement)onecontent).AcceptVisitor(this);
                part = TopOfStack.btCurrent;
                Pop();

                // Flattens nesting: (a + b) + c makes the inner ADD box's inputs a and b direct
                // inputs, giving ADD(a, b, c). Only a box of the same type is flattened, and only
                // for extensible operators.
                if (IsExtensible(op.Code)
                    && part is BoxTreeBox
                    && (part as BoxTreeBox).BoxType == box.BoxType)
                {
                    // concatenate multiple ADD, MUL, etc. to ADD( MUL( () () ) () )
                    BoxTreeBox subbox = part as BoxTreeBox;
                    foreach (IBoxTree subop in subbox.InputItemList)
                        box.AppendInputItem(subop);
                }
                else
                {
                    // Any operand that yields nothing abandons the whole operator, leaving the
                    // frame as it was.
                    if (part == null)// don't insert an empty box in the tree
                        return;

                    box.AppendInputItem(part); // e.g. if no case found, then don't add an operator
                }
            }

            TopOfStack.btCurrent = box;
        }

        /// <summary>
        /// Names the box FROM_TO_TO from the type classes in upper case, with DateAndTime shortened
        /// to DT and TimeOfDay to TOD; for example, DateAndTime to TimeOfDay gives "DT_TO_TOD".
        /// </summary>
        public void visit(IConversionExpression conv)
        {
            // explicit conversion, always use TO, always use upper case
            string from = conv.From.ToString().ToUpperInvariant();
            if (conv.From == TypeClass.DateAndTime)
                from = "DT";
            if (conv.From == TypeClass.TimeOfDay)
                from = "TOD";

            string to = conv.To.ToString().ToUpperInvariant();
            if (conv.To == TypeClass.DateAndTime)
                to = "DT";
            if (conv.To == TypeClass.TimeOfDay)
                to = "TOD";

            BoxTreeBox box = new BoxTreeBox();
            box.BoxType = from + "_TO_" + to;
            box.Instance.OperandExpr = null;

            Push();
            ((IExprement)conv.Exp).AcceptVisitor(this);
            IBoxTree innerbox = TopOfStack.btCurrent;
            Pop();
            // If the converted expression produced nothing, no conversion box is created and the
            // frame keeps its earlier value.
            if (innerbox == null)// don't insert an empty box in the tree
                return;

            box.AppendInputItem(innerbox);
            TopOfStack.btCurrent = box;
        }

        /// <summary>
        /// Leaf expressions become a single operand whose expression is the node's text; this
        /// visitor and the ones below do not recurse.
        /// </summary>
        public void visit(IThisExpression thisexp)
        {
            IBoxTreeOperand box = new BoxTreeOperand();
            box.Operand.OperandExpr = ((IExprement)thisexp).ToString() ;
            TopOfStack.btCurrent = box;
        }

        public void visit(IBaseExpression baseexp)
        {
            IBoxTreeOperand box = new BoxTreeOperand();
            box.Operand.OperandExpr = ((IExprement)baseexp).ToString() ;
            TopOfStack.btCurrent = box;
        }

        public void visit(ILiteralExpression literal)
        {
            IBoxTreeOperand box = new BoxTreeOperand();
            box.Operand.OperandExpr = ((IExprement)literal).ToString() ;
            TopOfStack.btCurrent = box;
        }

        public void visit(IAddressExpression address)
        {
            IBoxTreeOperand box = new BoxTreeOperand();
            box.Operand.OperandExpr = ((IExprement)address).ToString() ;
            TopOfStack.btCurrent = box;
        }

        public void visit(IVariableExpression variable)
        {
            IBoxTreeOperand box = new BoxTreeOperand();
            box.Operand.OperandExpr = ((IExprement)variable).ToString() ;
            TopOfStack.btCurrent = box;
        }

        /// <summary>
        /// Index, component, dereference and global-scope access keep their full text as one
        /// operand rather than being split into boxes.
        /// </summary>
        public void visit(IIndexAccessExpression indexaccess)
        {
            IBoxTreeOperand box = new BoxTreeOperand();
            box.Operand.OperandExpr = ((IExprement) indexaccess).ToString();
            TopOfStack.btCurrent = box;
        }

        public void visit(ICompoAccessExpression compo)
        {
            IBoxTreeOperand box = new BoxTreeOperand();
            box.Operand.OperandExpr = ((IExprement)compo).ToString();
            TopOfStack.btCurrent = box;
        }

        public void visit(IDeRefAccessExpression deref)
        {
            IBoxTreeOperand box = new BoxTreeOperand();
            box.Operand.OperandExpr = ((IExprement)deref).ToString();
            TopOfStack.btCurrent = box;
        }

        public void visit(IGlobalScopeExpression globexp)
        {
            IBoxTreeOperand box = new BoxTreeOperand();
            box.Operand.OperandExpr = ((IExprement)globexp).ToString();
            TopOfStack.btCurrent = box;
        }

        public void visit(IEmptyStatement empty)
        {
            return;
        }

        /// <summary>
        /// Case constructs and breakpoints produce nothing and leave the current frame unchanged.
        /// </summary>
        public void visit(ICaseRangeExpression caserange)
        {
            return;
        }

        public void visit(ICaseLabelStatement caselabel)
        {
            return;
        }

        public void visit(ICaseStatement casest)
        {
            return;
        }

        public void visit(IBreakPointStatement bpstate)
        {
            return;
        }
		#endregion
    }
}
