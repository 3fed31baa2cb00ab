// The base of the expression rewriters (HMI qualifier, checker placeholder replacer) that write an expression
// back as structured text; the class was missing from the source and is written from its subclasses: they
// override the visits of variables, member accesses and global scopes, ask LeftMost (the variable starts an
// access path) and InCall, push a state for the right side of a member access and read Result.
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject
{
    internal abstract class ExprementSTGeneratorBase : IExprVisitor
    {
        protected StringBuilder _sbResult = new StringBuilder();

        private struct State
        {
            internal bool InCall;
            internal bool LeftMost;
        }

        private readonly Stack<State> _states = new Stack<State>();
        private State _state = new State { InCall = false, LeftMost = true };

        /// <summary>The text written so far.</summary>
        public string Result
        {
            get { return _sbResult.ToString(); }
        }

        /// <summary>Whether the expression being visited starts an access path (not the member of a component access).</summary>
        protected bool LeftMost
        {
            get { return _state.LeftMost; }
        }

        /// <summary>Whether the expression being visited is inside the parameter list of a call.</summary>
        protected bool InCall
        {
            get { return _state.InCall; }
        }

        protected void Push(bool bInCall, bool bLeftMost)
        {
            _states.Push(_state);
            _state = new State { InCall = bInCall, LeftMost = bLeftMost };
        }

        protected void Pop()
        {
            _state = _states.Pop();
        }

        /// <summary>Writes the expression in the current state.</summary>
        protected void visitBasicExpression(IExpression expression)
        {
            expression.AcceptVisitor(this);
        }

        public virtual void visit(IVariableExpression variable)
        {
            _sbResult.Append(variable.Name);
        }

        public virtual void visit(ICompoAccessExpression compo)
        {
            visitBasicExpression(compo.Left);
            _sbResult.Append(".");
            Push(InCall, false);
            compo.Right.AcceptVisitor(this);
            Pop();
        }

        public virtual void visit(IGlobalScopeExpression globexp)
        {
            _sbResult.Append(".");
            globexp.Base.AcceptVisitor(this);
        }

        public virtual void visit(IIndexAccessExpression index)
        {
            visitBasicExpression(index.Var);
            _sbResult.Append("[");
            for (int i = 0; i < index.Accesses.Length; i++)
            {
                if (i > 0)
                    _sbResult.Append(", ");
                Push(InCall, true);
                index.Accesses[i].AcceptVisitor(this);
                Pop();
            }
            _sbResult.Append("]");
        }

        public virtual void visit(IDeRefAccessExpression deref)
        {
            visitBasicExpression(deref.Base);
            _sbResult.Append("^");
        }

        public virtual void visit(IOperatorExpression op)
        {
            string stOp = SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false).GetOperatorText(op.Code);
            bool bSymbol = stOp.Length > 0 && !char.IsLetter(stOp[0]);
            if (op.Operands.Length == 2 && (bSymbol || stOp == "AND" || stOp == "OR" || stOp == "XOR" || stOp == "MOD"))
            {
                _sbResult.Append("(");
                WriteOperand(op.Operands[0]);
                _sbResult.Append(" ").Append(stOp).Append(" ");
                WriteOperand(op.Operands[1]);
                _sbResult.Append(")");
                return;
            }
            if (op.Operands.Length == 1 && (bSymbol || stOp == "NOT"))
            {
                _sbResult.Append(stOp).Append(bSymbol ? "" : " ");
                WriteOperand(op.Operands[0]);
                return;
            }
            _sbResult.Append(stOp).Append("(");
            for (int i = 0; i < op.Operands.Length; i++)
            {
                if (i > 0)
                    _sbResult.Append(", ");
                WriteOperand(op.Operands[i]);
            }
            _sbResult.Append(")");
        }

        public virtual void visit(ICallExpression call)
        {
            visitBasicExpression(call.Callee);
            _sbResult.Append("(");
            bool bFirst = true;
            foreach (IAssignmentExpression assign in call.InputAssigns ?? new IAssignmentExpression[0])
                WriteParameter(assign, ":=", ref bFirst);
            foreach (IAssignmentExpression assign in call.OutputAssigns ?? new IAssignmentExpression[0])
                WriteParameter(assign, "=>", ref bFirst);
            _sbResult.Append(")");
        }

        public virtual void visit(IAssignmentExpression assign)
        {
            visitBasicExpression(assign.LValue);
            _sbResult.Append(" := ");
            WriteOperand(assign.RValue);
        }

        public virtual void visit(IExpressionStatement statement)
        {
            statement.Expr.AcceptVisitor(this);
            _sbResult.Append(";");
        }

        public virtual void visit(ISequenceStatement sequence)
        {
            foreach (IStatement statement in sequence.Statements)
            {
                statement.AcceptVisitor(this);
                _sbResult.AppendLine();
            }
        }

        /// <summary>Literals and what has no visit of its own: their own text.</summary>
        public virtual void visit(IExprement exprement)
        {
            _sbResult.Append(exprement.ToString());
        }

        private void WriteOperand(IExpression operand)
        {
            Push(InCall, true);
            operand.AcceptVisitor(this);
            Pop();
        }

        /// <summary>A formal parameter (its name is no variable of the caller) and its value.</summary>
        private void WriteParameter(IAssignmentExpression assign, string stAssign, ref bool bFirst)
        {
            if (!bFirst)
                _sbResult.Append(", ");
            bFirst = false;
            Push(true, false);
            assign.LValue.AcceptVisitor(this);
            Pop();
            _sbResult.Append(" ").Append(stAssign).Append(" ");
            Push(true, true);
            assign.RValue.AcceptVisitor(this);
            Pop();
        }
    }
}
