/*
 * Maps standard-library string function names to their result types, so that a call expression can
 * be typed even when its callee carries no type. A single lazily created instance holds a
 * case-insensitive table, filled once in the private constructor. GetType takes the callee's text
 * as the function name and looks it up. It returns null for an unknown name, or when the call or
 * its callee is missing.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter.Calls
{
    internal sealed class StandardLibStringFunctionTypeProvider : IPredefinedCalleeTypeProvider
    {
        private static StandardLibStringFunctionTypeProvider s_Instance;

        private Dictionary<String, ICompiledType> _htPredefinedTypes;

        private StandardLibStringFunctionTypeProvider()
        {
            // OrdinalIgnoreCase lets "len", "Len" and "LEN" find the same entry; each name may be
            // added only once, since Add throws on a duplicate key.
            _htPredefinedTypes = new Dictionary<string, ICompiledType>(StringComparer.OrdinalIgnoreCase);

            _htPredefinedTypes.Add("LEN", TypeUtilities.IntType);
            _htPredefinedTypes.Add("FIND", TypeUtilities.IntType);
            _htPredefinedTypes.Add("CONCAT", TypeUtilities.StringType);
            _htPredefinedTypes.Add("INSERT", TypeUtilities.StringType);
            _htPredefinedTypes.Add("LEFT", TypeUtilities.StringType);
            _htPredefinedTypes.Add("MID", TypeUtilities.StringType);
            _htPredefinedTypes.Add("REPLACE", TypeUtilities.StringType);
            _htPredefinedTypes.Add("RIGHT", TypeUtilities.StringType);

            // The W-prefixed names mirror those above: the text-returning ones yield the WSTRING
            // type instead of STRING, while WLEN and WFIND still yield the int type.
            _htPredefinedTypes.Add("WLEN", TypeUtilities.IntType);
            _htPredefinedTypes.Add("WFIND", TypeUtilities.IntType);
            _htPredefinedTypes.Add("WCONCAT", TypeUtilities.WStringType);
            _htPredefinedTypes.Add("WINSERT", TypeUtilities.WStringType);
            _htPredefinedTypes.Add("WLEFT", TypeUtilities.WStringType);
            _htPredefinedTypes.Add("WMID", TypeUtilities.WStringType);
            _htPredefinedTypes.Add("WREPLACE", TypeUtilities.WStringType);
            _htPredefinedTypes.Add("WRIGHT", TypeUtilities.WStringType);

        }

        /// <summary>
        /// Created on the first read and returned unchanged on every later read.
        /// </summary>
        internal static StandardLibStringFunctionTypeProvider Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new StandardLibStringFunctionTypeProvider();
                }

                return s_Instance;
            }
        }

        #region IPredefinedCalleeTypeProvider_Members

        public ICompiledType GetType(ICallExpression callExpression)
        {
            ICompiledType ct= null;

            if(callExpression !=null)
            {
                IExpression calleeExpression=callExpression.Callee;
                if(calleeExpression!=null)
                {
                    // The callee's text is the lookup key, so a callee printing as "mid" yields
                    // the STRING type; TryGetValue leaves ct null when the name is absent.
                    String stFunctionCall= ((IExprement)calleeExpression).ToString();                    
                    _htPredefinedTypes.TryGetValue(stFunctionCall, out ct);
                }
            }

            return ct;
        }

        #endregion IPredefinedCalleeTypeProvider_Members
    }
}
