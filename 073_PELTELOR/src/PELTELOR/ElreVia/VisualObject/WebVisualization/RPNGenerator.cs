// Turns the expressions of the web visualization into reverse Polish notation for the XML description and keeps
// the variables and expressions the visualization uses; the class was missing from the source and is written from
// its callers (XmlGenerator, TraceExporter, the alarm exporters): an expression becomes its tokens in postfix order
// (Var, literal, operator, call), a parameter of the visualization its placeholder; AppendVarList and
// AppendExpressionList write what was collected and return it as the text lists ("name\tsecond" and "expression"
// a line) that XmlGenerator reads back.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.WebVisualization.Token;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization
{
    internal class RPNGenerator
    {
        private readonly Guid _gdApplication;
        private readonly List<KeyValuePair<string, string>> _variables = new List<KeyValuePair<string, string>>();
        private readonly HashSet<string> _variableNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _expressions = new List<string>();
        private readonly Dictionary<string, List<IExpressionToken>> _expressionTokens = new Dictionary<string, List<IExpressionToken>>(StringComparer.OrdinalIgnoreCase);

        internal RPNGenerator(Guid gdApplication)
        {
            _gdApplication = gdApplication;
        }

        /// <summary>The parameters of the visualization whose expressions are turned (placeholders).</summary>
        internal VisualizationParameters VisualizationParameters { get; set; }

        /// <summary>Adds a variable to the var list (once, ignoring case); stSecond is its second column.</summary>
        internal void CollectVariable(string stVariable, string stSecond)
        {
            if (string.IsNullOrEmpty(stVariable) || !_variableNames.Add(stVariable))
                return;
            _variables.Add(new KeyValuePair<string, string>(stVariable, string.IsNullOrEmpty(stSecond) ? stVariable : stSecond));
        }

        internal ICollection<IXmlSnippet> GetRPN(string stExpression, long lSourcePosition, Guid gdVisualObject, int iProjectHandle)
        {
            ICollection<IXmlSnippet> expressionSnippets, occurrenceSnippets;
            DetermineRPN(stExpression, VisualizationParameters, lSourcePosition, gdVisualObject, iProjectHandle, out expressionSnippets, out occurrenceSnippets);
            return expressionSnippets;
        }

        /// <summary>The tokens of the expression in postfix order (expressionSnippets) and the variables it
        /// reads (occurrenceSnippets); the variables go into the var list, an expression that is more than one
        /// variable into the expression list.</summary>
        internal void DetermineRPN(string stExpression, VisualizationParameters visualizationParameters, long lSourcePosition, Guid gdVisualObject, int iProjectHandle,
            out ICollection<IXmlSnippet> expressionSnippets, out ICollection<IXmlSnippet> occurrenceSnippets)
        {
            List<IExpressionToken> tokens = new List<IExpressionToken>();
            List<IExpressionToken> occurrences = new List<IExpressionToken>();
            IExpression expression = null;
            if (!string.IsNullOrEmpty(stExpression))
            {
                IParser parser = SystemInstances.LanguageModelMgr.CreateParser(SystemInstances.LanguageModelMgr.CreateScanner(stExpression, false, false, false, false));
                expression = ((IParser2)parser).ParseExpression();
            }
            if (expression == null)
                tokens.Add(new SimpleTextToken(stExpression ?? string.Empty));
            else
                AddTokens(expression, visualizationParameters, tokens, occurrences);

            if (tokens.Count > 1 && !_expressionTokens.ContainsKey(stExpression))
            {
                _expressions.Add(stExpression);
                _expressionTokens.Add(stExpression, tokens);
            }
            expressionSnippets = Snippets(tokens);
            occurrenceSnippets = Snippets(occurrences);
        }

        private void AddTokens(IExpression expression, VisualizationParameters parameters, List<IExpressionToken> tokens, List<IExpressionToken> occurrences)
        {
            IVisualInterfaceVariable placeholder;
            if (expression is ILiteralExpression)
            {
                tokens.Add(new LiteralToken((ILiteralExpression)expression));
            }
            else if (expression is IVariableExpression && parameters != null && parameters.ContainsParameter(((IVariableExpression)expression).Name, out placeholder))
            {
                IExpressionToken token = new PlaceholderToken(placeholder, parameters.GetParameterIndex(((IVariableExpression)expression).Name));
                tokens.Add(token);
                occurrences.Add(token);
            }
            else if (expression is IVariableExpression || expression is ICompoAccessExpression || expression is IIndexAccessExpression || expression is IGlobalScopeExpression)
            {
                string stVariable = expression.ToString();
                IExpressionToken token = new VariableToken(stVariable);
                CollectVariable(stVariable, stVariable);
                tokens.Add(token);
                occurrences.Add(token);
            }
            else if (expression is IDeRefAccessExpression)
            {
                AddTokens(((IDeRefAccessExpression)expression).Base, parameters, tokens, occurrences);
                tokens.Add(new DeRefToken());
            }
            else if (expression is IOperatorExpression)
            {
                IOperatorExpression op = (IOperatorExpression)expression;
                foreach (IExpression operand in op.Operands)
                    AddTokens(operand, parameters, tokens, occurrences);
                tokens.Add(new OperatorToken(op.Code, op.Operands.Length));
            }
            else if (expression is ICallExpression)
            {
                ICallExpression call = (ICallExpression)expression;
                foreach (IAssignmentExpression assign in call.InputAssigns ?? new IAssignmentExpression[0])
                    AddTokens(assign.RValue, parameters, tokens, occurrences);
                tokens.Add(new CallToken(call.Callee.ToString()));
            }
            else
            {
                tokens.Add(new SimpleTextToken(expression.ToString()));
            }
        }

        private static ICollection<IXmlSnippet> Snippets(IEnumerable<IExpressionToken> tokens)
        {
            List<IXmlSnippet> snippets = new List<IXmlSnippet>();
            foreach (IExpressionToken token in tokens)
                snippets.AddRange(token.XmlSnippets);
            return snippets;
        }

        /// <summary>Writes a Var element for each collected variable; returns the var list text.</summary>
        internal string AppendVarList(XmlTextWriter xmlwriter, XmlGenerator generator)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> variable in _variables)
            {
                xmlwriter.WriteElementString("Var", variable.Key);
                sb.Append(variable.Key).Append('\t').Append(variable.Value).Append("\r\n");
            }
            return sb.ToString();
        }

        /// <summary>Writes an Expression element with the tokens of each collected expression; returns the expression list text.</summary>
        internal string AppendExpressionList(XmlTextWriter xmlwriter, XmlGenerator generator)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string stExpression in _expressions)
            {
                xmlwriter.WriteStartElement("Expression");
                foreach (IXmlSnippet snippet in Snippets(_expressionTokens[stExpression]))
                    snippet.AppendXmlSnippet(xmlwriter);
                xmlwriter.WriteEndElement();
                sb.Append(stExpression).Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
