/*
 * Writes a recognized standard library call back as source text, with every argument replaced by
 * its written current value. Each argument's right-hand side gets its own ExpressionTreeEvaluator
 * over the shared reference table that the analyzer filled, e.g. LEN(s) becomes LEN('abc').
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter.Calls
{
    /// <summary>
    /// A call of a standard library function that the interpreter writes itself: its name with its
    /// arguments written with their live values, e.g. LEN('abc').
    /// </summary>
    internal class StandardLibCall
    {
        private readonly ICallExpression _call;
        private readonly Guid _gdOnlineApplication;
        private readonly Dictionary<Object, IOnlineVarRef> _onlineVarRefs;

        internal StandardLibCall(ICallExpression call, Guid gdOnlineApplication, Dictionary<Object, IOnlineVarRef> onlineVarRefs)
        {
            _call = call;
            _gdOnlineApplication = gdOnlineApplication;
            _onlineVarRefs = onlineVarRefs;
        }

        internal String ConstantExpression
        {
            get
            {
                StringBuilder sb = new StringBuilder(_call.Callee.ToString()).Append("(");
                for (int i = 0; i < _call.InputAssigns.Length; i++)
                {
                    if (i > 0)
                        sb.Append(",");
                    // Arguments are joined by bare commas. The evaluator is given no provider,
                    // only the shared reference table.
                    sb.Append(new ExpressionTreeEvaluator(_gdOnlineApplication, _call.InputAssigns[i].RValue, _onlineVarRefs, null).ConstantExpression);
                }
                return sb.Append(")").ToString();
            }
        }
    }
}
