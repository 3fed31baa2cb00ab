/*
 * Holds a typed expression together with the reference table from ExpressionTreeAnalyzer, and
 * turns changes of those references into its own Changed event. Value is recomputed on each read
 * by walking the tree: a sub-expression whose key is in the table yields that reference's value,
 * and operator nodes are computed from their operands. The text comes from an
 * ExpressionTreeEvaluator over the same table. Suspend, resume and Release are passed on to every
 * reference in the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    /// <summary>
    /// A typed expression with the monitored references of its values. Its text (ToString) is the
    /// expression written with the current values; its value is computed from them.
    /// </summary>
    internal class OnlineExpression : IOnlineExpression
    {
        private readonly IExpression _expression;
        private readonly Dictionary<Object, IOnlineVarRef> _onlineVarRefs;
        private readonly IOnlineVarRefProvider2 _ovp;
        private readonly ExpressionTreeEvaluator _evaluator;

        internal OnlineExpression(Guid gdOnlineApplication, IExpression expression, Dictionary<Object, IOnlineVarRef> onlineVarRefs, IOnlineVarRefProvider2 ovp)
        {
            _expression = expression;
            _onlineVarRefs = onlineVarRefs;
            _ovp = ovp;
            _evaluator = new ExpressionTreeEvaluator(gdOnlineApplication, expression, onlineVarRefs, ovp);
            // Every reference in the table, constant ones included, is subscribed. Any one of them
            // changing raises Changed once, with this expression as the argument rather than the
            // reference.
            foreach (IOnlineVarRef ovr in onlineVarRefs.Values)
                ovr.Changed += OnVarRefChanged;
        }

        public event OnlineExpressionEventHandler Changed;

        private void OnVarRefChanged(IOnlineVarRef varRef)
        {
            if (Changed != null)
                Changed(this);
        }

        public IExpression Expression
        {
            get { return _expression; }
        }

        public TypeClass ResultingType
        {
            get { return _expression.Type.Class; }
        }

        public ICompiledType ResultingCompiledType
        {
            get { return _expression.Type; }
        }

        public VarRefState State
        {
            get
            {
                // The first reference that is not GOOD decides the state. Dictionary order is
                // unspecified, so with several bad references the one reported may be any of them.
                IOnlineVarRef bad = _onlineVarRefs.Values.FirstOrDefault(o => o.State != VarRefState.GOOD);
                return bad != null ? bad.State : VarRefState.GOOD;
            }
        }

        public object Value
        {
            // Value is null unless every reference is GOOD, so Evaluate only reads values of
            // references in a good state.
            get { return State == VarRefState.GOOD ? Evaluate(_expression) : null; }
        }

        /// <summary>The value of a sub-expression: its reference's, or its operator's applied to its operands'.</summary>
        private object Evaluate(IExpression expression)
        {
            IOnlineVarRef ovr;
            // The table lookup comes first. A sub-expression watched as a whole, such as a call,
            // an access or a literal, is therefore never broken down further.
            if (_onlineVarRefs.TryGetValue(ExpressionTreeAnalyzer.GetKeyOfExpression(_ovp, expression), out ovr))
                return ovr.Value;
            IOperatorExpression op = expression as IOperatorExpression;
            if (op == null)
                return null;
            object[] values = op.Operands.Select(Evaluate).ToArray();
            // Any unknown operand makes the whole result null. Examples are a conversion node,
            // which is neither in the table nor an operator, or a division by zero further down.
            if (values.Any(v => v == null))
                return null;
            if (expression.Type.Class == TypeClass.Bool)
            {
                switch (op.Code)
                {
                    case Operator.NOT: return !Convert.ToBoolean(values[0]);
                    case Operator.BOOL_AND: return Convert.ToBoolean(values[0]) && Convert.ToBoolean(values[1]);
                    case Operator.BOOL_OR: return Convert.ToBoolean(values[0]) || Convert.ToBoolean(values[1]);
                    case Operator.BOOL_XOR: case Operator.BOOL_NE: return Convert.ToBoolean(values[0]) != Convert.ToBoolean(values[1]);
                    case Operator.BOOL_EQ: return Convert.ToBoolean(values[0]) == Convert.ToBoolean(values[1]);
                    // Comparisons have a Bool result type, so they are handled here. Their
                    // operands are compared as doubles; for example, DINT 3 and REAL 3.0 are
                    // equal.
                    case Operator.INT_EQ: return Convert.ToDouble(values[0]) == Convert.ToDouble(values[1]);
                    case Operator.INT_NE: return Convert.ToDouble(values[0]) != Convert.ToDouble(values[1]);
                    case Operator.INT_LT: return Convert.ToDouble(values[0]) < Convert.ToDouble(values[1]);
                    case Operator.INT_LE: return Convert.ToDouble(values[0]) <= Convert.ToDouble(values[1]);
                    case Operator.INT_GT: return Convert.ToDouble(values[0]) > Convert.ToDouble(values[1]);
                    case Operator.INT_GE: return Convert.ToDouble(values[0]) >= Convert.ToDouble(values[1]);
                    default: return null;
                }
            }
            // Every class other than REAL and LREAL counts as an integer here. This only matters
            // for division.
            bool bInteger = expression.Type.Class != TypeClass.Real && expression.Type.Class != TypeClass.LReal;
            double a = Convert.ToDouble(values[0]), b = values.Length > 1 ? Convert.ToDouble(values[1]) : 0;
            double result;
            switch (op.Code)
            {
                case Operator.NEG: result = -a; break;
                case Operator.INT_ADD: result = a + b; break;
                case Operator.INT_SUB: result = a - b; break;
                case Operator.INT_MULT: result = a * b; break;
                case Operator.INT_DIV:
                    if (b == 0)
                        return null;
                    // For integers the quotient is truncated toward zero: 7 / 2 gives 3 and -7 / 2
                    // gives -3. A zero divisor yields null rather than an infinity.
                    result = bInteger ? Math.Truncate(a / b) : a / b;
                    break;
                case Operator.INT_MOD:
                    if (b == 0)
                        return null;
                    // The remainder takes the sign of the dividend, e.g. -7 MOD 2 gives -1.
                    result = a % b;
                    break;
                case Operator.INT_EXPT: result = Math.Pow(a, b); break;
                default: return null;
            }
            // The double result is converted back to the CLR type of the expression's class, with
            // ValueOfClass's rounding and overflow.
            return Utilities.ValueOfClass(result, expression.Type.Class);
        }

        public void SuspendMonitoring()
        {
            foreach (IOnlineVarRef ovr in _onlineVarRefs.Values)
                ovr.SuspendMonitoring();
        }

        public void ResumeMonitoring()
        {
            foreach (IOnlineVarRef ovr in _onlineVarRefs.Values)
                ovr.ResumeMonitoring();
        }

        public void Release()
        {
            foreach (IOnlineVarRef ovr in _onlineVarRefs.Values)
                ovr.Release();
        }

        /// <summary>The expression with the current values, e.g. (DINT#3 + DINT#4).</summary>
        public override string ToString()
        {
            return _evaluator.ConstantExpression;
        }
    }
}
