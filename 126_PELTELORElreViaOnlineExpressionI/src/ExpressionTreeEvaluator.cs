/*
 * Renders an expression tree as text in which every leaf is replaced by its current online value,
 * giving an expression made only of constants. ConstantExpression starts a fresh buffer and sends
 * the visitor down the tree. Operators, conversions and recognised standard-library calls write
 * their own syntax and recurse. Variables, literals, index, component, global, address and
 * dereference accesses all go through AppendValue, which finds the leaf's online reference in the
 * shared dictionary by the key ExpressionTreeAnalyzer derives. A leaf with no entry, or whose
 * reference is not in the GOOD state, contributes no text.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    internal class ExpressionTreeEvaluator : AbstractExprVisitor
    {
        /// <summary>
        /// Root of the tree walked by ConstantExpression; set once in the constructor.
        /// </summary>
        private IExpression _expression;

        /// <summary>
        /// Used only to derive the dictionary key of an expression.
        /// </summary>
        private IOnlineVarRefProvider2 _ovp;

        /// <summary>
        /// Output buffer, replaced on every read of ConstantExpression so each read starts empty;
        /// the visit methods only append to it.
        /// </summary>
        private StringBuilder _sb;

        #region Members
        /// <summary>
        /// Forwarded to the standard-library call factory together with the reference dictionary.
        /// </summary>
        private Guid _gdOnlineApplication = Guid.Empty;

        /// <summary>
        /// Online references by expression key; the constructor replaces this empty dictionary with
        /// the caller's own, so entries the caller adds later are visible here too.
        /// </summary>
        private Dictionary<Object, IOnlineVarRef> _onlineVarRefs = new Dictionary<Object, IOnlineVarRef>();

        #endregion Members

        #region protected Globals

        //*****************************************************************************************
        // Operatoren

        // Erstelle Tabelle fuer InfixOperatoren  
        protected static Dictionary<Operator, String> _htInfixBinaryOperators = new Dictionary<Operator, String>();

        // Erstelle Tabelle fuer PrefixOperatoren 
        protected static Dictionary<Operator, String> _htPrefixBinaryOperators = new Dictionary<Operator, String>();

        /// <summary>
        /// Fills both operator tables once per type. BOOL_ and INT_ codes share symbols, so INT_ADD
        /// and BOOL_ADD both render as "+", and MOD, AND, OR and XOR are written as words. Any
        /// two-operand code must appear in one of the two tables, since visit(IOperatorExpression)
        /// indexes the prefix table for every code that is not infix.
        /// </summary>
        static ExpressionTreeEvaluator()
        {
            _htInfixBinaryOperators.Add(Operator.BOOL_ADD, "+");
            _htInfixBinaryOperators.Add(Operator.BOOL_SUB, "-");
            _htInfixBinaryOperators.Add(Operator.BOOL_MULT, "*");
            _htInfixBinaryOperators.Add(Operator.BOOL_DIV, "/");
            _htInfixBinaryOperators.Add(Operator.BOOL_MOD, "MOD");
            _htInfixBinaryOperators.Add(Operator.BOOL_AND, "AND");
            _htInfixBinaryOperators.Add(Operator.BOOL_OR, "OR");
            _htInfixBinaryOperators.Add(Operator.BOOL_XOR, "XOR");
            _htInfixBinaryOperators.Add(Operator.BOOL_EQ, "=");
            _htInfixBinaryOperators.Add(Operator.BOOL_NE, "<>");
            _htInfixBinaryOperators.Add(Operator.BOOL_GE, ">=");
            _htInfixBinaryOperators.Add(Operator.BOOL_GT, ">");
            _htInfixBinaryOperators.Add(Operator.BOOL_LE, "<=");
            _htInfixBinaryOperators.Add(Operator.BOOL_LT, "<");
            _htInfixBinaryOperators.Add(Operator.INT_ADD, "+");
            _htInfixBinaryOperators.Add(Operator.INT_SUB, "-");
            _htInfixBinaryOperators.Add(Operator.INT_MULT, "*");
            _htInfixBinaryOperators.Add(Operator.INT_EXPT, "**");
            _htInfixBinaryOperators.Add(Operator.INT_DIV, "/");
            _htInfixBinaryOperators.Add(Operator.INT_LT, "<");
            _htInfixBinaryOperators.Add(Operator.INT_GT, ">");
            _htInfixBinaryOperators.Add(Operator.INT_LE, "<=");
            _htInfixBinaryOperators.Add(Operator.INT_GE, ">=");
            _htInfixBinaryOperators.Add(Operator.INT_EQ, "=");
            _htInfixBinaryOperators.Add(Operator.INT_NE, "<>");


            // These take two operands but are written as functions, e.g. INT_MAX over a and b
            // becomes MAX(a,b).
            _htPrefixBinaryOperators.Add(Operator.INT_MIN, "MIN");
            _htPrefixBinaryOperators.Add(Operator.INT_MAX, "MAX");
            _htPrefixBinaryOperators.Add(Operator.INT_ROL, "ROL");
            _htPrefixBinaryOperators.Add(Operator.INT_ROR, "ROR");
            _htPrefixBinaryOperators.Add(Operator.INT_SHL, "SHL");
            _htPrefixBinaryOperators.Add(Operator.INT_SHR, "SHR");
            _htPrefixBinaryOperators.Add(Operator.EXPT, "EXPT");
        }

        #endregion

        internal ExpressionTreeEvaluator(Guid gdOnlineApplication, IExpression expression, Dictionary<Object, IOnlineVarRef> onlineVarRefs, IOnlineVarRefProvider2 ovp)
        {
            _gdOnlineApplication = gdOnlineApplication;
            _expression = expression;
            _onlineVarRefs = onlineVarRefs;
            _ovp = ovp;
        }

        /// <summary>
        /// Each read walks the whole tree again, so the result reflects the online values held at
        /// the time of that read; nothing is cached.
        /// </summary>
        internal String ConstantExpression
        {
            get
            {
                _sb = new StringBuilder();
                _expression.AcceptVisitor(this);
                return _sb.ToString();
            }
        }

        #region HelperMethods

        /// <summary>
        /// Prefers the type the expression carries; otherwise it takes the type of the expression
        /// held by the matching online reference, and returns null when there is no entry, no
        /// expression or no type. A null argument throws ArgumentNullException.
        /// </summary>
        internal ICompiledType GetTypeOfExpression(IExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            ICompiledType ctExpression;

            if (expression.Type != null)
            {
                ctExpression = expression.Type;
            }
            else
            {
                IOnlineVarRef ovrBasic;

                Object key = ExpressionTreeAnalyzer.GetKeyOfExpression(_ovp, expression);

                if (_onlineVarRefs.TryGetValue(key, out ovrBasic))
                {
                    if (ovrBasic.Expression != null)
                    {
                        if (ovrBasic.Expression.Type != null)
                        {
                            ctExpression = ovrBasic.Expression.Type;
                        }
                        else
                        {
                            ctExpression = null;
                        }
                    }
                    else
                    {
                        ctExpression = null;
                    }
                }
                else
                {
                    ctExpression = null;
                }
            }

            return ctExpression;
        }

        /// <summary>
        /// Writes one leaf value in IEC-style literal form: the CLR type of the value picks a
        /// prefix, such as INT# for Int16 or DINT# for Int32. If st is set, it replaces the plain
        /// ToString text that follows the prefix. An Int32 of 42 yields "DINT#42".
        /// </summary>
        private void AppendValue(IExpression exp)
        {
            Object key = ExpressionTreeAnalyzer.GetKeyOfExpression(_ovp, exp);

                if (_onlineVarRefs.ContainsKey(key))
                {
                    IOnlineVarRef ovr = (IOnlineVarRef)_onlineVarRefs[key];
                    if (ovr.State == VarRefState.GOOD)
                    {
                        Object value = ovr.Value;

                        String st = null;

                        if (value is SByte)
                        {
                            _sb.Append("SINT#");
                        }
                        else if (value is Int16)
                        {
                            _sb.Append("INT#");
                        }
                        else if (value is Int32)
                        {
                            _sb.Append("DINT#");
                        }
                        else if (value is Int64)
                        {
                            // An Int64 counts as a duration when the expression's type class is
                            // TIME: 1500 then yields "TIME#1500ms" with no LINT# prefix, because
                            // st is already set; any other Int64 becomes LINT# followed by its
                            // digits.
                            if (ovr.Expression.Type != null)
                            {
                                TypeClass cls = ovr.Expression.Type.Class;
                                if (cls == TypeClass.TIME)
                                {
                                    st = String.Format("TIME#{0}ms", Convert.ToInt64(value));
                                }
                            }

                            if (st == null)
                            {
                                _sb.Append("LINT#");
                            }
                        }
                        else if (value is Byte)
                        {
                            _sb.Append("BYTE#");
                        }
                        else if (value is UInt16)
                        {
                            _sb.Append("UINT#");
                        }
                        else if (value is UInt32)
                        {
                            _sb.Append("UDINT#");
                        }
                        else if (value is UInt64)
                        {
                            _sb.Append("LWORD#");
                        }
                        else if (value is Single)
                        {
                            _sb.Append("REAL#");
                            // Invariant culture keeps the decimal separator a dot whatever the
                            // current culture, so 1.5 gives "REAL#1.5".
                            st = String.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}", value);
                        }
                        else if (value is Double)
                        {
                            _sb.Append("LREAL#");
                            st = String.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}", value);
                        }
                        else if (value is String)
                        {
                            // STRING and WSTRING types get their text passed through
                            // QuotingHelper.QuoteLiteral, the flag selecting the wide form; a
                            // string whose type is unknown or of another class is written as it
                            // is.
                            QuotingHelper qh = null;

                            if (ovr.Expression != null && ovr.Expression.Type != null)
                            {
                                if (ovr.Expression.Type.Class == TypeClass.STRING)
                                {
                                    qh = new QuotingHelper(false);
                                }
                                else if (ovr.Expression.Type.Class == TypeClass.WSTRING)
                                {
                                    qh = new QuotingHelper(true);
                                }
                            }

                            if (qh != null)
                            {
                                st = qh.QuoteLiteral((String)value);
                            }
                            else
                            {
                                st = (String)value;
                            }

                        }
                        else if (value is System.DateTime)
                        {
                            // Fields are written without zero padding, so a single-digit month or
                            // minute appears as one digit; only the TOD milliseconds take three
                            // digits. Any other class leaves st null and falls back to ToString.
                            if (ovr.Expression.Type != null)
                            {
                                System.DateTime dt = (System.DateTime)value;

                                switch (ovr.Expression.Type.Class)
                                {
                                    case TypeClass.DT:
                                        st = String.Format("DT#{0}-{1}-{2}-{3}:{4}:{5}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                                        break;
                                    case TypeClass.DATE:
                                        st = String.Format("DATE#{0}-{1}-{2}", dt.Year, dt.Month, dt.Day);
                                        break;
                                    case TypeClass.TOD:
                                        st = String.Format("TOD#{0}:{1}:{2}.{3:D3}", dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                                        break;
                                }
                            }
                        }

                        if (st == null)
                        {
                            // Wild guessing basierend auf die STRING-Representation
                            st = ovr.Value.ToString();
                        }


                        _sb.Append(st);                        
                    }
                }
        }

        #endregion HelperMethods

        #region IExprVisitor_Implementierung

        /// <summary>
        /// A call the standard-library factory recognises is rendered by that call object, which
        /// receives the application id and the reference dictionary; any other call is treated as a
        /// leaf whose result is read from its own online reference.
        /// </summary>
        public override void visit(ICallExpression call)
        {
            // Check for StandardLibCall
            Calls.StandardLibCall slcFunction = Calls.StandardLibCallFactory.Instance.GetCall(call, _gdOnlineApplication, _onlineVarRefs);

            if (slcFunction != null)
            {
                _sb.Append(slcFunction.ConstantExpression);
                return;
            }

            
            AppendValue(call);
        }

        /// <summary>
        /// Every operator is wrapped in an outer pair of parentheses so that nesting keeps its
        /// grouping; INT_ADD over two Int16 values 3 and 5 becomes "(INT#3 + INT#5)". The operand
        /// count stored for op.Code picks the layout, and a code with no count yields just "()".
        /// </summary>
        public override void visit(IOperatorExpression op)
        {
            _sb.Append("(");

            if (_htOperandCount.ContainsKey(op.Code) )
            {

                SByte iOperands = _htOperandCount[op.Code];
                switch (iOperands)
                {
                    // One operand: the enum name of op.Code is written as a function name around
                    // the operand.
                    case 1:
                        _sb.Append(op.Code).Append("(");
                        op.Operands[0].AcceptVisitor(this);
                        _sb.Append(")");
                        break;

                    // Infix codes go between their operands, separated by spaces; any other
                    // two-operand code is taken from the prefix table and written as NAME(a,b).
                    case 2:
                        if (_htInfixBinaryOperators.ContainsKey(op.Code))
                        {
                            op.Operands[0].AcceptVisitor(this);
                            _sb.Append(" ");
                            _sb.Append(_htInfixBinaryOperators[op.Code]);
                            _sb.Append(" ");
                            op.Operands[1].AcceptVisitor(this);
                        }
                        else
                        {
                            _sb.Append(_htPrefixBinaryOperators[op.Code]);
                            _sb.Append("(");
                            op.Operands[0].AcceptVisitor(this);
                            _sb.Append(",");
                            op.Operands[1].AcceptVisitor(this);
                            _sb.Append(")");
                        }

                        break;

                    // Three operands, and any other count in the default branch, use the enum name
                    // of op.Code with comma-separated operands.
                    case 3:
                        _sb.Append(op.Code).Append("(");
                        op.Operands[0].AcceptVisitor(this);
                        _sb.Append(",");
                        op.Operands[1].AcceptVisitor(this);
                        _sb.Append(",");
                        op.Operands[2].AcceptVisitor(this);
                        _sb.Append(")");
                        break;

                    default:
                        {

                            _sb.Append(op.Code).Append("(");

                            for (int i = 0; i < op.Operands.Length; i++)
                            {
                                if (i > 0)
                                {
                                    _sb.Append(",");
                                }

                                op.Operands[i].AcceptVisitor(this);
                            }
                            _sb.Append(")");
                        }
                        break;
                }
            }
        
            _sb.Append(")");
        }

        public override void visit(IConversionExpression conv)
        {
            // Written as <from>_TO_<to>(operand), each name taken from
            // Utilities.GetTypeNameForConversionFunction.
            _sb.Append(String.Format("{0}_TO_{1}(", Utilities.GetTypeNameForConversionFunction(conv.From), Utilities.GetTypeNameForConversionFunction(conv.To)));
            conv.Exp.AcceptVisitor(this);
            _sb.Append(")");
        }

        /// <summary>
        /// Literals also take their text from the online reference dictionary rather than from the
        /// literal itself, so a literal without an entry writes nothing.
        /// </summary>
        public override void visit(ILiteralExpression literal)
        {
            AppendValue(literal);
        }

        public override void visit(IIndexAccessExpression indexaccess)
        {
            AppendValue(indexaccess);
        }

        public override void visit(ICompoAccessExpression compo)
        {
            AppendValue(compo);
        }

        public override void visit(IGlobalScopeExpression globexp)
        {
            AppendValue(globexp);
        }

        public override void visit(IVariableExpression variable)
        {
            AppendValue(variable);
        }

        public override void visit(IAddressExpression address)
        {
            AppendValue(address);
        }

        public override void visit(IDeRefAccessExpression deref)
        {
            AppendValue(deref);
        }

        #endregion IExprVisitor_Implementierung

    }
}
