/*
 * Detects whether an expression uses a local frame parameter inside square brackets, such as in an
 * array index, and returns a localized error message when it does. A constructor first collects
 * the names of parameters whose assignment type is Local. InvalidUsage then tokenizes the
 * expression once, tracks the bracket depth, and stops at the first local identifier found at a
 * depth above zero.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated
{
    class InvalidLocalVariablesUsageChecker
    {
        string _stExpression = null;
        /// <summary>
        /// Used as a set of local parameter names; the values stay null. Lookup is case-sensitive,
        /// because the dictionary uses the default string comparer.
        /// </summary>
        Dictionary<string, object> _dictLocals = new Dictionary<string, object>();

        private InvalidLocalVariablesUsageChecker(string stExpression)
        {
            this._stExpression = stExpression;
        }

        public InvalidLocalVariablesUsageChecker(string stExpression, IVisualisationIECParameterAccess3 paramAccess) : this (stExpression)
        {
            // With a null parameter access the set stays empty, so InvalidUsage then always
            // returns false.
            if (paramAccess != null)
                FillLocals(paramAccess.VisualisationParameters);
        }

        public InvalidLocalVariablesUsageChecker(string stExpression, IVisualisationParameters2 parameters) : this (stExpression)
        {
            FillLocals(parameters);
        }

        /// <summary>
        /// Checks if there is a invalid local variable usage in given <see cref="_stExpression"/>.
        /// <para>Valid local variables are only allowed if they are child of a value expression.
        /// <code>
        /// Example: 'CALLER.VAR' is valid, arr[CALLER.VAR] is invalid.
        /// </code></para>
        /// </summary>
        /// <param name="stMessage">If true is returned this parameter contains the error message.</param>
        /// <returns>Returns true in case of invalid usage.</returns>
        public bool InvalidUsage(out string stMessage)
        {
            stMessage = null;
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(_stExpression, false, false, false, false);
            // Net count of '[' minus ']' tokens seen so far. An identifier counts as index use
            // only while this count is positive.
            int open_brackets = 0;
            bool eof = false;
            do
            {
                IToken token;
                eof = false;
                TokenType type = scanner.GetNext(out token);
                switch (type)
                {
                    case TokenType.Identifier:
                        // Worked example with a local x: in "arr[x]" the '[' raises the depth to
                        // 1, so x is flagged. In a bare "x" the depth is 0, so x is accepted.
                        if (open_brackets > 0)
                        {
                            string stIdent = scanner.GetIdentifier(token);
                            if (_dictLocals.ContainsKey(stIdent))
                            {
                                stMessage = StringsVisuGenerated.InvalidLocalVarUsageAsArrayIndex_Error;
                                return true;
                            }
                        }
                        break;
                    case TokenType.EOF:
                        eof = true;
                        break;
                    case TokenType.Operator:
                        Operator op = scanner.GetOperator(token);
                        switch (op)
                        {
                            case Operator.LBracket:
                                open_brackets++;
                                break;
                            case Operator.RBracket:
                                open_brackets--;
                                break;
                        }
                        break;
                    case TokenType.Number:
                        break;
                }
            }
            while (!eof);
            // Reached only after the EOF token, which means no local identifier appeared inside
            // brackets.
            return false;
        }

        /// <summary>
        /// Fills the dictionary <see cref="_dictLocals"/> with the local parameter names.
        /// </summary>
        /// <param name="parameters"></param>
        void FillLocals(IVisualisationParameters2 parameters)
        {
            if (parameters != null && parameters.Assignments != null)
            {
                foreach (IFrameParameterAssignment ass in parameters.Assignments)
                {
                    if (ass.Type == BasicTypeNodeFlags.Local)
                    {
                        // The indexer is used instead of Add so that a parameter name assigned
                        // twice does not throw.
                        _dictLocals[ass.Parameter] = null;
                    }
                }
            }

        }
    }
}
