using System;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SFCObject
{
    abstract class Common
    {
        #region private stuff

        /// <summary>
        /// Component type id that StringToVersion passes to ComponentManager to create the IVersion
        /// instance.
        /// </summary>
        static readonly Guid GUID_VERSION = new Guid("{78562AE7-5A2E-4542-9033-C5C093009235}");

        #endregion

        #region public stuff

        public static readonly Guid GUID_CATEGORY_POUS = new Guid("{D21A3FC9-711A-4446-BC4F-AFDB13D4D084}");
        public static readonly Guid GUID_CATEGORY_VARIABLES = new Guid("{F769CD81-01CE-4a23-B68F-9DA743F87FD5}");
        public static readonly Guid GUID_CATEGORY_INSTANCECALLS = new Guid("{B06828CD-F400-4f26-AB61-EE945B3E0264}");
        public static readonly Guid GUID_CATEGORY_STIMPLEMENTATIONKEYWORDS = new Guid("{8CE8AE5C-8702-49e1-B826-77E806A95C31}");
        public static readonly Guid GUID_CATEGORY_CONVERSIONS = new Guid("{8B56A3E9-657D-4547-831F-FD3F143D9031}");

        public static readonly Guid GUID_ATTRIBUTE_COMMENT = new Guid("{7D894980-AEEA-405c-A0F6-E2B26429C58F}");

        #endregion

        public static string GetWarningPragma(string idWarning, long idItem, params object[] parameters)
        {
            string pragma = String.Format("{0}{1}", GetPositionPragma(idItem), GetWarningPragma(idWarning, parameters));
            return pragma;
        }

        /// <summary>
        /// The localized format string is filled with the parameters and then treated as literal
        /// text. A call with a single string argument binds to the literal-text overload instead,
        /// because C# prefers the normal form over the params form, so that string is never looked
        /// up as a resource id.
        /// </summary>
        public static string GetWarningPragma(string idWarning, params object[] parameters)
        {
            if (idWarning == null)
                throw new ArgumentNullException("idWarning");

            string pragma = GetWarningPragma(String.Format(Strings.GetString(idWarning), parameters));

            return pragma;
        }

        public static string GetWarningPragma(string stWarning)
        {
            return InternalWarningPragma(stWarning, false);
        }


        /// <summary>
        /// Compile-only counterpart of the warning chain; the only difference is the flag passed at
        /// the end.
        /// </summary>
        public static string GetCompileWarningPragma(string idWarning, long idItem, params object[] parameters)
        {
            string pragma = String.Format("{0}{1}", GetPositionPragma(idItem), GetCompileWarningPragma(idWarning, parameters));
            return pragma;
        }

        public static string GetCompileWarningPragma(string idWarning, params object[] parameters)
        {
            if (idWarning == null)
                throw new ArgumentNullException("idWarning");

            string pragma = GetCompileWarningPragma(String.Format(Strings.GetString(idWarning), parameters));

            return pragma;
        }

        public static string GetCompileWarningPragma(string stWarning)
        {
            return InternalWarningPragma(stWarning, true);
        }

        static string InternalWarningPragma(string stWarning, bool bCompileOnly)
        {
            if (stWarning == null)
                throw new ArgumentNullException("stWarning");

            LStringBuilder pragma = new LStringBuilder(stWarning.Length);

            foreach (char ch in stWarning)
            {
                if (ch == '\'')
                    pragma.Append("$'");
                else if (ch == '$')
                    pragma.Append("$$");
                else
                    pragma.Append(ch);
            }

            if (bCompileOnly)
                return "{warning '" + pragma.ToString() + "' show_compile}\r\n";
            return "{warning '" + pragma.ToString() + "'}\r\n";
        }


        /// <summary>
        /// The error overloads take string parameters rather than objects; otherwise they follow
        /// the same chain as the warning overloads and end in InternalErrorPragma.
        /// </summary>
        public static string GetErrorPragma(string idError, long idItem, params string[] parameters)
        {
            string pragma = String.Format("{0}{1}", GetPositionPragma(idItem), GetErrorPragma(idError, parameters));
            return pragma;
        }

        public static string GetErrorPragma(string idError, params string[] parameters)
        {
            if (idError == null)
                throw new ArgumentNullException("idError");

            string pragma = GetErrorPragma(String.Format(Strings.GetString(idError), parameters));

            return pragma;
        }

        public static string GetErrorPragma(string stError)
        {
            return InternalErrorPragma(stError, false);
        }

        public static string GetCompileErrorPragma(string idError, long idItem, params string[] parameters)
        {
            string pragma = String.Format("{0}{1}", GetPositionPragma(idItem), GetCompileErrorPragma(idError, parameters));
            return pragma;
        }

        public static string GetCompileErrorPragma(string idError, params string[] parameters)
        {
            if (idError == null)
                throw new ArgumentNullException("idError");

            string pragma = GetCompileErrorPragma(String.Format(Strings.GetString(idError), parameters));

            return pragma;
        }

        public static string GetCompileErrorPragma(string stError)
        {
            return InternalErrorPragma(stError, true);
        }

        /// <summary>
        /// Uses the same escaping as InternalWarningPragma and differs only in the keyword, giving
        /// for example {error 'x' show_compile} followed by CRLF.
        /// </summary>
        static string InternalErrorPragma(string stError, bool bCompileOnly)
        {
            if (stError == null)
                throw new ArgumentNullException("stError");

            LStringBuilder pragma = new LStringBuilder(stError.Length);

            foreach (char ch in stError)
            {
                if (ch == '\'')
                    pragma.Append("$'");
                else if (ch == '$')
                    pragma.Append("$$");
                else
                    pragma.Append(ch);
            }

            if (bCompileOnly)
                return "{error '" + pragma.ToString() + "' show_compile}\r\n";
            return "{error '" + pragma.ToString() + "'}\r\n";
        }


        public static string GetPositionPragma(long id)
        {
            return "{p " + id.ToString() + "}";
        }
        /// <summary>
        /// Steps, jumps and parallel branches count as step elements. A macro counts as whatever
        /// its first contained element is, checked recursively through nested macros. An empty
        /// macro counts as a step.
        /// </summary>
        public static bool IsStepElement(ISFCElement element)
        {
            Debug.Assert(element != null);
            if ((element is ISFCStep) || (element is ISFCJump))
                return true;
            else if (element is ISFCMacro)
            {
                ISFCMacro macro = element as ISFCMacro;
                return (macro.GetSegment().ElementCount <= 0 || Common.IsStepElement(macro.GetSegment().GetElement(0)));
            }
            else if ((element is ISFCBranch) && ((ISFCBranch)element).Parallel)
                return true;
            return false;
        }

        /// <summary>
        /// Mirrors IsStepElement: transitions and non-parallel branches qualify, and a macro is
        /// judged by its first element. An empty macro qualifies here as well, so it passes both
        /// tests.
        /// </summary>
        public static bool IsTransitionElement(ISFCElement element)
        {
            Debug.Assert(element != null);
            if (element is ISFCTransition)
                return true;
            else if (element is ISFCMacro)
            {
                ISFCMacro macro = element as ISFCMacro;
                return (macro.GetSegment().ElementCount <= 0 || Common.IsTransitionElement(macro.GetSegment().GetElement(0)));
            }
            else if ((element is ISFCBranch) && !((ISFCBranch)element).Parallel)
                return true;
            return false;
        }

        /// <summary>
        /// Reads attribute.Value.Value, so a null attribute or a null value object throws; null
        /// text itself yields an empty string.
        /// </summary>
        public static string EncodeIdentifier(ISFCAttribute attribute)
        {
            return EncodeIdentifier(attribute.Value.Value);
        }

        /// <summary>
        /// Returns empty unless the whole string parses as exactly one operand of the variable,
        /// component access, call, index access or global scope kind.
        /// </summary>
        public static string EncodeIdentifier(string st)
        {
            if (st != null)
            {
                string stResult = "";

                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(st, false, false, false, false);

                IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
                Debug.Assert(parser != null);

                IExpression expr = parser.ParseOperand();
                
                IToken token = null;
                // The token after the operand must be end of input, so any text with trailing
                // tokens is rejected.
                scanner.GetNext(out token);

                if (expr != null && token.Type == TokenType.EndOfInput)
                {
                    if (expr is IVariableExpression || expr is ICompoAccessExpression || expr is ICallExpression || 
                        expr is IIndexAccessExpression || expr is IGlobalScopeExpression)
                    {
                        // A second scanner starts again from the beginning, because parsing has
                        // already consumed the first one.
                        IScanner scanner2 = SystemInstances.LanguageModelMgr.CreateScanner(st, false, false, false, false);
                        // Keeps identifier text, turns every operator token into an underscore and
                        // drops every other token, such as literals, so the result is built only
                        // from identifiers and underscores.
                        while (scanner2.GetNext(out token) != TokenType.EndOfInput)
                        {
                            switch (token.Type)
                            {
                                case TokenType.Identifier:
                                    stResult += scanner2.GetIdentifier(token);
                                    break;
                                case TokenType.Operator:
                                    stResult += "_";
                                    break;
                            }
                        }
                        return stResult;
                    }
                }
            }
            return string.Empty;
        }

        public static string GetIdentifier(ISFCAttribute attribute)
        {
            return GetIdentifier(attribute.Value.Value);
        }

        /// <summary>
        /// Unlike EncodeIdentifier, this accepts any operand kind and does not check for trailing
        /// input. The result is the parser's own text rendering of the operand, or empty for null,
        /// empty or unparseable input.
        /// </summary>
        public static string GetIdentifier(string st)
        {
            if (!string.IsNullOrEmpty(st))
            {
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(st, false, false, false, false);
                scanner.AllowMultipleUnderlines = true;
                IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
                Debug.Assert(parser != null);

                IExpression expr = parser.ParseOperand();
                if( expr == null )
                {
                    return string.Empty;
                }
                String exprString = expr.ToString();
                return exprString;
            }
            else
                return string.Empty;
        }

        public static string GetToken(ISFCAttribute attribute)
        {
            return GetToken(attribute.Value.Value);
        }

        /// <summary>
        /// Returns the text of the first scanned token only; null input gives an empty string.
        /// </summary>
        public static string GetToken(string st)
        {
            if (st != null)
            {
                IToken token = null;
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(st, false, false, false, false);
                scanner.GetNext(out token);
                return scanner.GetTokenText(token);
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Parses a full expression rather than a single operand and returns the parser's rendering
        /// of it. Null, empty or unparseable input gives an empty string.
        /// </summary>
        public static string GetExpressionText(string stExpression)
        {
            string stResult = string.Empty;
            if (!string.IsNullOrEmpty(stExpression))
            {
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stExpression, false, false, false, false);

                IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
                Debug.Assert(parser != null);

                IExpression expr = parser.ParseExpression();
                if (expr != null)
                {
                    stResult = expr.ToString();
                }
            }
            return stResult;
        }

        /// <summary>
        /// Creates a new IVersion component on each call and lets its own FromString parse the
        /// text.
        /// </summary>
        public static IVersion StringToVersion(string stValue)
        {
            IVersion prjInfoVersion = ComponentManager.Singleton.CreateInstance(GUID_VERSION) as IVersion;
            Debug.Assert(prjInfoVersion != null);
            prjInfoVersion.FromString(stValue);
            return prjInfoVersion;
        }

        /// <summary>
        /// Wraps the text in single quotes and escapes it with dollar sequences: tab becomes $T,
        /// form feed $P, newline $N, carriage return $R, quote $' and dollar $$. Each case ends
        /// with continue so the generic branch below is skipped. A null string throws when its
        /// length is read.
        /// </summary>
        public static string BuildIECString(string st)
        {
            LStringBuilder sb = new LStringBuilder();
            sb.Append("'");
            for (int i = 0; i < st.Length; ++i)
            {
                char ch = st[i];
                switch (ch)
                {
                    case '\t':
                        sb.Append("$T");
                        continue;
                    case '\f':
                        sb.Append("$P");
                        continue;
                    case '\n':
                        sb.Append("$N");
                        continue;
                    case '\r':
                        sb.Append("$R");
                        continue;
                    case '\'':
                        sb.Append("$'");
                        continue;
                    case '$':
                        sb.Append("$$");
                        continue;
                }
                // Any other character below 32 becomes a dollar sign and two uppercase hex digits,
                // so character 1 gives $01 and character 27 gives $1B. All other characters are
                // copied as they are, so a'b followed by a newline yields 'a$'b$N'.
                if ((int)ch < 32 && (int)ch >= 0)
                    sb.AppendFormat("${0:X2}", (int)ch);
                else
                    sb.Append(ch);
            }
            sb.Append("'");
            return sb.ToString();
        }


        /// <summary>
        /// Looked up from the instance factory by the interface's full type name on every access;
        /// nothing is cached.
        /// </summary>
        public static ICompilerVersionManager CompilerVersionManager
        {
            get
            {
                return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);
            }
        }

        /// <summary>
        /// Decides whether the simple library integration (compiler version 3.4.4.0 or newer and no
        /// customization requesting the POU library) or the advanced one is used.
        /// </summary>
        public static bool UseSimpleLibraryHandling
        {
            get
            {
                // Stays false unless the engine is an IEngine3 and the SFC/IecSfcUsePouLibrary
                // setting is present; in that case only the compiler version decides.
                bool useAdvancedLibraryIntegration = false;

                if (SystemInstances.Engine is IEngine3)
                {
                    IEngine3 engine = SystemInstances.Engine as IEngine3;
                    if (engine.OEMCustomization.HasValue("SFC", "IecSfcUsePouLibrary"))
                        useAdvancedLibraryIntegration = engine.OEMCustomization.GetBoolValue("SFC", "IecSfcUsePouLibrary");
                }
                
                if (CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 4, 4, 0) &&
                    !useAdvancedLibraryIntegration)
                    return true;
                else
                    return false;
            }
        }

    }
}
