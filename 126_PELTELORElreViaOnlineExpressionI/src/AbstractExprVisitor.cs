using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    /// <summary>
    /// A visitor of typed expression trees that does nothing; derived visitors override the visits of
    /// the expressions they handle. It knows how many operands each typed operator takes.
    /// </summary>
    internal abstract class AbstractExprVisitor : IExprVisitor
    {
        /// <summary>The operands of the typed operators: two for the arithmetic, logic and comparison
        /// operators, one for NOT and the negation.</summary>
        protected static Dictionary<Operator, SByte> _htOperandCount = new Dictionary<Operator, SByte>();

        static AbstractExprVisitor()
        {
            foreach (Operator op in new[] {
                Operator.INT_ADD, Operator.INT_SUB, Operator.INT_MULT, Operator.INT_DIV, Operator.INT_MOD, Operator.INT_EXPT,
                Operator.INT_LT, Operator.INT_GT, Operator.INT_LE, Operator.INT_GE, Operator.INT_EQ, Operator.INT_NE,
                Operator.INT_AND, Operator.INT_OR, Operator.INT_XOR, Operator.INT_MIN, Operator.INT_MAX,
                Operator.INT_ROL, Operator.INT_ROR, Operator.INT_SHL, Operator.INT_SHR, Operator.EXPT,
                Operator.BOOL_ADD, Operator.BOOL_SUB, Operator.BOOL_MULT, Operator.BOOL_DIV, Operator.BOOL_MOD,
                Operator.BOOL_AND, Operator.BOOL_OR, Operator.BOOL_XOR, Operator.BOOL_EQ, Operator.BOOL_NE,
                Operator.BOOL_GE, Operator.BOOL_GT, Operator.BOOL_LE, Operator.BOOL_LT })
                _htOperandCount[op] = 2;
            _htOperandCount[Operator.NOT] = 1;
            _htOperandCount[Operator.NEG] = 1;
        }

        public virtual void visit(ICallExpression call)
        {
        }

        public virtual void visit(IOperatorExpression op)
        {
        }

        public virtual void visit(IConversionExpression conv)
        {
        }

        public virtual void visit(ILiteralExpression literal)
        {
        }

        public virtual void visit(IIndexAccessExpression indexaccess)
        {
        }

        public virtual void visit(ICompoAccessExpression compo)
        {
        }

        public virtual void visit(IGlobalScopeExpression globexp)
        {
        }

        public virtual void visit(IVariableExpression variable)
        {
        }

        public virtual void visit(IAddressExpression address)
        {
        }

        public virtual void visit(IDeRefAccessExpression deref)
        {
        }
    }
}
