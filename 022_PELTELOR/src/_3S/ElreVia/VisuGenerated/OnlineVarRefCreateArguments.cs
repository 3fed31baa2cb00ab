/*
 * Holds the text of a variable or expression to watch online, together with the application and an
 * optional result type, and serves as a key for it. Equality and hashing use only the text, so the
 * application and result type take no part. The text is compared ignoring case unless it is null
 * or a quoted string literal, in which case case is kept.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;

namespace PELTELOR.ElreVia.VisuGenerated
{
    [DebuggerDisplay("OnlineVarRefCreateArgs: {_stVariable}")]
    class OnlineVarRefCreateArguments : IOnlineVarRefCreateArguments
    {
        internal OnlineVarRefCreateArguments(String stVariable, Guid gdApplication, ICompiledType resultType)
        {
            _stVariable = stVariable;
            _gdApplication = gdApplication;
            _resultType = resultType;
            // Decided once here, and both Equals and GetHashCode rely on it. Example: "PLC.x" and
            // "plc.X" compare equal, while "'Ab'" and "'ab'" do not.
            _bCaseSensitiveComparison = (_stVariable == null || IsQuotedStringLiteral(_stVariable));
        }

        private bool IsQuotedStringLiteral(string st)
        {
            // The constructor reaches this only with non-null text, because of the short-circuit
            // in its condition.
            Debug.Assert(st != null, "st != null");
            st = st.Trim();
            // Leading and trailing whitespace is ignored, so " 'abc' " also counts as quoted.
            return (st.StartsWith("'") && st.EndsWith("'")) || (st.StartsWith("\"") && st.EndsWith("\""));
        }

        /// <summary>
        /// The Variable.
        /// </summary>
        internal String Variable
        {
            get { return _stVariable; }
        }

        /// <summary>
        /// The online application.
        /// </summary>
        internal Guid Application
        {
            get { return _gdApplication; }
        }

        #region IOnlineVarRefCreateArguments Members

        public string GetVariableName()
        {
            return _stVariable;
        }

        public IExpression ParseExpression()
        {
            IParser2 parser = LanguageModelManagerAccess.CreateParser2(_stVariable);
            IExpression expr = null;
            // A null parser yields a null expression rather than an exception.
            if (parser != null)
                expr = parser.ParseExpression();
            return expr;
        }

        public override bool Equals(object obj)
        {
            if (obj is OnlineVarRefCreateArguments)
            {
                OnlineVarRefCreateArguments args = (OnlineVarRefCreateArguments)obj;
                // The flag of this instance, not that of the other object, selects the comparison.
                if (_bCaseSensitiveComparison)
                {
                    return _stVariable == args._stVariable;
                }
                else
                {
                    return _stVariable.Equals(args._stVariable, StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            if (_stVariable == null)
            {
                return 0;
            }
            if (_bCaseSensitiveComparison)
            {
                return _stVariable.GetHashCode();
            }
            else
            {
                // Lower-casing the text before hashing keeps the hash consistent with the
                // case-insensitive Equals. Null text hashes to 0, as above.
                return _stVariable.ToLowerInvariant().GetHashCode();
            }
        }

        #endregion

        String _stVariable = null;
        Guid _gdApplication;
        bool _bCaseSensitiveComparison;
        ICompiledType _resultType;
    }
}
