/*
 * Builds an online expression in three steps, and any of them can stop it. First the language
 * model utilities must be registered, then the text must parse and be typed within the
 * application, then every value must get a reference from ExpressionTreeAnalyzer. A failure
 * returns null with the reason in ex. On success the reference table and provider are handed to a
 * new OnlineExpression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    /// <summary>
    /// The online expression interpreter: an expression of an online application is parsed and typed by
    /// the language model utilities, its variables are looked up (ExpressionTreeAnalyzer) and monitored.
    /// </summary>
    [SystemInterface("PELTELOR.ElreVia.OnlineExpressionInterpreter.IOnlineExpressionInterpreter")]
    [TypeGuid("{7A20AC35-D5B3-4AF6-937F-620B4FB55376}")]
    public class OnlineExpressionInterpreter : IOnlineExpressionInterpreter2
    {
        public IOnlineExpression Parse(Guid gdOnlineApplication, string stExpression, TypeClass resultType, IOnlineVarRefProvider2 onlineVarRefProvider, out OnlineExpressionException ex)
        {
            ex = null;
            // The service is looked up on each call under the base interface's name and cast to
            // the second version. A service that implements only the first version counts as
            // missing.
            ILanguageModelUtilities2 utilities = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILanguageModelUtilities).FullName) as ILanguageModelUtilities2;
            if (utilities == null)
            {
                ex = new OnlineExpressionException("No compiler utilities are there to parse the expression.");
                return null;
            }
            IEnumerable<IMessage> messages;
            IExpression expression = utilities.CompileUtils.ParseAndTypifyExpression(gdOnlineApplication, stExpression, -1, out messages);
            if (expression == null)
            {
                // When parsing or typing fails, every compiler message is joined with newlines
                // into the exception's text.
                ex = new OnlineExpressionException(string.Join("\n", messages.Select(m => m.Text)));
                return null;
            }
            Dictionary<Object, IOnlineVarRef> onlineVarRefs = ExpressionTreeAnalyzer.Analyze(gdOnlineApplication, expression, onlineVarRefProvider);
            if (onlineVarRefs == null)
            {
                // Which value lacked a reference is not known at this point, so the message names
                // the whole text.
                ex = new OnlineExpressionException(string.Format("'{0}' can't be monitored.", stExpression));
                return null;
            }
            return new OnlineExpression(gdOnlineApplication, expression, onlineVarRefs, onlineVarRefProvider);
        }
    }
}
