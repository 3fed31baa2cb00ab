// Finds the variable accesses (a, a.b, a[i]^.c) in the text of an expression or of statements; the class was
// missing from the source and is written from its callers (VariableExpressionCollector, the HMI unit conversions):
// each access path is found as a whole, and the variables in its indexes, operands and call arguments besides.
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject
{
    internal class ExpressionFinder : IExprVisitor
    {
        private readonly string _stText;
        private readonly bool _bExpression;
        private List<IExpression> _accesses;

        /// <param name="stText">The text to search.</param>
        /// <param name="bExpression">The text is one expression; else statements.</param>
        public ExpressionFinder(string stText, bool bExpression)
        {
            _stText = stText;
            _bExpression = bExpression;
        }

        /// <summary>The variable accesses in the order of the text; none where the text does not parse.</summary>
        public IEnumerable<IExpression> FindVariableAccesses()
        {
            _accesses = new List<IExpression>();
            IParser parser = SystemInstances.LanguageModelMgr.CreateParser(SystemInstances.LanguageModelMgr.CreateScanner(_stText ?? string.Empty, false, false, false, false));
            IExprement parsed = _bExpression ? (IExprement)((IParser2)parser).ParseExpression() : parser.ParseStatement();
            if (parsed != null)
                parsed.AcceptVisitor(this);
            return _accesses;
        }

        public void visit(IVariableExpression variable)
        {
            _accesses.Add(variable);
        }

        public void visit(ICompoAccessExpression compo)
        {
            AddAccessPath(compo);
        }

        public void visit(IIndexAccessExpression index)
        {
            AddAccessPath(index);
        }

        public void visit(IDeRefAccessExpression deref)
        {
            AddAccessPath(deref);
        }

        public void visit(IGlobalScopeExpression globexp)
        {
            AddAccessPath(globexp);
        }

        public void visit(IOperatorExpression op)
        {
            foreach (IExpression operand in op.Operands)
                operand.AcceptVisitor(this);
        }

        public void visit(ICallExpression call)
        {
            foreach (IAssignmentExpression assign in call.InputAssigns ?? new IAssignmentExpression[0])
                assign.RValue.AcceptVisitor(this);
            foreach (IAssignmentExpression assign in call.OutputAssigns ?? new IAssignmentExpression[0])
                assign.RValue.AcceptVisitor(this);
        }

        public void visit(IAssignmentExpression assign)
        {
            assign.LValue.AcceptVisitor(this);
            assign.RValue.AcceptVisitor(this);
        }

        public void visit(IExpressionStatement statement)
        {
            statement.Expr.AcceptVisitor(this);
        }

        public void visit(ISequenceStatement sequence)
        {
            foreach (IStatement statement in sequence.Statements)
                statement.AcceptVisitor(this);
        }

        /// <summary>The path as one access, then the variables of its indexes.</summary>
        private void AddAccessPath(IExpression path)
        {
            _accesses.Add(path);
            for (IExpression part = path; part != null; )
            {
                if (part is IIndexAccessExpression)
                {
                    foreach (IExpression access in ((IIndexAccessExpression)part).Accesses)
                        access.AcceptVisitor(this);
                    part = ((IIndexAccessExpression)part).Var;
                }
                else if (part is ICompoAccessExpression)
                {
                    ICompoAccessExpression compo = (ICompoAccessExpression)part;
                    if (compo.Right is IIndexAccessExpression)
                        foreach (IExpression access in ((IIndexAccessExpression)compo.Right).Accesses)
                            access.AcceptVisitor(this);
                    part = compo.Left;
                }
                else if (part is IDeRefAccessExpression)
                    part = ((IDeRefAccessExpression)part).Base;
                else if (part is IGlobalScopeExpression)
                    part = ((IGlobalScopeExpression)part).Base;
                else
                    part = null;
            }
        }
    }
}
