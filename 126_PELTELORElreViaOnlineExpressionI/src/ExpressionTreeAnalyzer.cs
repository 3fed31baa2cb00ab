/*
 * Walks a typed expression tree and collects one online reference for every leaf value it needs,
 * keyed by the sub-expression's case-insensitive text. Operators, conversions and standard library
 * calls are descended into. Variables, index, component, global-scope, address and dereference
 * accesses, and other calls, become monitored references; literals become constant references. If
 * any single value lacks a reference, Analyze returns null instead of a partial table.
 * OnlineExpression later looks sub-expressions up by the same key.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    /// <summary>
    /// Finds the values that an expression needs: a monitored reference for each of its variables (and
    /// calls other than the standard library's), a constant one for each literal, kept under the key of
    /// the sub-expression.
    /// </summary>
    internal class ExpressionTreeAnalyzer : AbstractExprVisitor
    {
        private readonly Guid _gdOnlineApplication;
        private readonly IOnlineVarRefProvider2 _ovp;
        private readonly Dictionary<Object, IOnlineVarRef> _onlineVarRefs = new Dictionary<Object, IOnlineVarRef>();

        private ExpressionTreeAnalyzer(Guid gdOnlineApplication, IOnlineVarRefProvider2 ovp)
        {
            _gdOnlineApplication = gdOnlineApplication;
            _ovp = ovp;
        }

        /// <summary>The references of the expression's values by their keys; null where a variable has none.</summary>
        internal static Dictionary<Object, IOnlineVarRef> Analyze(Guid gdOnlineApplication, IExpression expression, IOnlineVarRefProvider2 ovp)
        {
            ExpressionTreeAnalyzer analyzer = new ExpressionTreeAnalyzer(gdOnlineApplication, ovp);
            expression.AcceptVisitor(analyzer);
            // The tree is always visited in full, even after a miss; the flag only decides the
            // result. A caller therefore never gets a table that lacks one of the expression's
            // values.
            return analyzer._bMissing ? null : analyzer._onlineVarRefs;
        }

        private bool _bMissing;

        /// <summary>The key of a sub-expression: its text, case ignored (the same for every provider).</summary>
        internal static Object GetKeyOfExpression(IOnlineVarRefProvider2 ovp, IExpression expression)
        {
            // Upper-casing with the invariant culture makes a and A one key, so a repeated
            // variable is looked up and watched once. For example, x + X yields a single entry
            // under X.
            return expression.ToString().ToUpperInvariant();
        }

        private void AddVariable(IExpression expression)
        {
            Object key = GetKeyOfExpression(_ovp, expression);
            if (_onlineVarRefs.ContainsKey(key))
                return;
            // The caller's provider is asked first, with the original text. Only where it returns
            // nothing is the language model asked for a variable reference, which the online
            // manager then turns into a watch.
            IOnlineVarRef ovr = _ovp != null ? _ovp.GetVarRef(expression.ToString()) : null;
            if (ovr == null)
            {
                IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(_gdOnlineApplication, expression.ToString());
                ovr = varRef != null ? SystemInstances.OnlineMgr.CreateWatch(varRef) : null;
            }
            // A miss is recorded rather than thrown, so the walk goes on and Analyze reports it
            // once at the end.
            if (ovr == null)
                _bMissing = true;
            else
                _onlineVarRefs[key] = ovr;
        }

        public override void visit(ICallExpression call)
        {
            // A standard library call is not watched itself. Its arguments' values are collected
            // instead, and StandardLibCall later writes them into the call's text.
            if (Calls.StandardLibCallFactory.Instance.IsStandardLibCall(call))
            {
                foreach (IAssignmentExpression input in call.InputAssigns)
                    input.RValue.AcceptVisitor(this);
            }
            else
                AddVariable(call);
        }

        public override void visit(IOperatorExpression op)
        {
            foreach (IExpression operand in op.Operands)
                operand.AcceptVisitor(this);
        }

        public override void visit(IConversionExpression conv)
        {
            conv.Exp.AcceptVisitor(this);
        }

        /// <summary>A literal's value is known: a constant reference of its type.</summary>
        public override void visit(ILiteralExpression literal)
        {
            Object value;
            ILiteralValue lv = literal.LiteralValue;
            switch (lv.KindOf)
            {
                case KindOfLiteral.Bool: value = lv.Bool; break;
                case KindOfLiteral.UnsignedInteger: value = lv.UnsignedLong; break;
                case KindOfLiteral.Float: value = lv.Float; break;
                case KindOfLiteral.String: value = lv.String; break;
                default: value = lv.SignedLong; break;
            }
            // A literal overwrites any entry under the same key. Its value is first converted to
            // the CLR type of its class; for example, a signed literal 5 typed INT becomes an
            // Int16 5.
            _onlineVarRefs[GetKeyOfExpression(_ovp, literal)] = new ConstantOnlineVarRef(Utilities.ValueOfClass(value, literal.ConstantType), literal.ConstantType);
        }

        public override void visit(IIndexAccessExpression indexaccess)
        {
            AddVariable(indexaccess);
        }

        public override void visit(ICompoAccessExpression compo)
        {
            AddVariable(compo);
        }

        public override void visit(IGlobalScopeExpression globexp)
        {
            AddVariable(globexp);
        }

        public override void visit(IVariableExpression variable)
        {
            AddVariable(variable);
        }

        public override void visit(IAddressExpression address)
        {
            AddVariable(address);
        }

        public override void visit(IDeRefAccessExpression deref)
        {
            AddVariable(deref);
        }
    }
}
