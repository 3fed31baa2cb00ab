using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LMU = PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.NWLObject
{
    //**** Dieses File enthält die Klasse Common, in der verschiedene statische Methoden enthalten sind

    #region Klasse NetworkHelper

    /// <summary>
    /// Statische Hilfsmethoden für Programme
    /// </summary>
    internal abstract class NetworkHelper
    {
        
        /// <summary>
        /// Maximale Verschachtelungstiefe eines Ausdrucks ('('...')') bestimmen.
        /// </summary>
        /// <param name="stExpression">Ausdruck</param>
        /// <returns>Gibt die maximale Verschachtelungstiefe zurück</returns>
        public static int GetMaxNestedLevel(string stExpression)
        {
            // Depth rises on '(' and falls on ')', so "a*(b+(c-d))" gives 2 and an empty string
            // gives 0. No scanner is used, so brackets inside literals or comments count too. A
            // ')' without a partner takes the counter below zero, so ")((" gives 1.
            int nCurrent = 0;
            int nMax = 0;

            foreach (var c in stExpression)
            {
                if (c == '(')
                {
                    nCurrent += 1;
                    nMax = Math.Max(nMax, nCurrent);
                }
                if (c == ')')
                {
                    nCurrent -= 1;
                }
            }
            return nMax;
        }
    }

    #endregion Klasse NetworkHelper

    #region Klasse Common

    /// <summary>
    /// Klasse Common mit statischen allgemeinen Methoden
    /// </summary>
    internal abstract class Common
    {
        #region Compiler-Versionen rund um den Zeitpunkt von Version 3.5.1.0
        /// <summary>
        /// Version 3.2.2.3
        /// </summary>
        public static readonly Version V3_2_2_3 = new Version(3, 2, 2, 3);

        /// <summary>
        /// Version 3.3.0.0
        /// </summary>
        public static readonly Version V3_3_0_0 = new Version(3, 3, 0, 0);

        /// <summary>
        /// Version 3.3.0.10
        /// </summary>
        public static readonly Version V3_3_0_10 = new Version(3, 3, 0, 10);

        /// <summary>
        /// Version 3.3.0.20
        /// </summary>
        public static readonly Version V3_3_0_20 = new Version(3, 3, 0, 20);

        /// <summary>
        /// Version 3.3.1.0
        /// </summary>
        public static readonly Version V3_3_1_0 = new Version(3, 3, 1, 0);

        /// <summary>
        /// Version 3.3.1.40
        /// </summary>
        public static readonly Version V3_3_1_40 = new Version(3, 3, 1, 40);

        /// <summary>
        /// Version 3.3.2.0
        /// </summary>
        public static readonly Version V3_3_2_0 = new Version(3, 3, 2, 0);

        /// <summary>
        /// Version 3.4.0.0
        /// </summary>
        public static readonly Version V3_4_0_0 = new Version(3, 4, 0, 0);

        /// <summary>
        /// Version 3.4.0.10
        /// </summary>
        public static readonly Version V3_4_0_10 = new Version(3, 4, 0, 10);

        /// <summary>
        /// Version 3.4.1.0
        /// </summary>
        public static readonly Version V3_4_1_0 = new Version(3, 4, 1, 0);

        /// <summary>
        /// Version 3.4.1.20
        /// </summary>
        public static readonly Version V3_4_1_20 = new Version(3, 4, 1, 20);

        /// <summary>
        /// Version 3.4.2.0
        /// </summary>
        public static readonly Version V3_4_2_0 = new Version(3, 4, 2, 0);

        /// <summary>
        /// Version 3.4.3.0
        /// </summary>
        public static readonly Version V3_4_3_0 = new Version(3, 4, 3, 0);

        /// <summary>
        /// Version 3.4.4.0
        /// </summary>
        public static readonly Version V3_4_4_0 = new Version(3, 4, 4, 0);

        /// <summary>
        /// Version 3.4.5.0
        /// </summary>
        public static readonly Version V3_4_5_0 = new Version(3, 4, 5, 0);

        /// <summary>
        /// Version 3.4.5.40
        /// </summary>
        public static readonly Version V3_4_5_40 = new Version(3, 4, 5, 40);

        /// <summary>
        /// Version 3.5.0.0
        /// </summary>
        public static readonly Version V3_5_0_0 = new Version(3, 5, 0, 0);

        /// <summary>
        /// Version 3.5.1.0
        /// </summary>
        public static readonly Version V3_5_1_0 = new Version(3, 5, 1, 0);
        /// <summary>
        /// Version 3.5.1.10
        /// </summary>
        public static readonly Version V3_5_1_10 = new Version(3, 5, 1, 10);

        /// <summary>
        /// Version 3.5.1.30
        /// </summary>
        public static readonly Version V3_5_1_30 = new Version(3, 5, 1, 30);

        /// <summary>
        /// Version 3.5.1.41
        /// </summary>
        public static readonly Version V3_5_1_41 = new Version(3, 5, 1, 41);

        /// <summary>
        /// Version 3.5.2.0
        /// </summary>
        public static readonly Version V3_5_2_0 = new Version(3, 5, 2, 0);
        /// <summary>
        /// Version 3.5.2.30
        /// </summary>
        public static readonly Version V3_5_2_30 = new Version(3, 5, 2, 30);

        /// <summary>
        /// Version 3.5.3.0
        /// </summary>
        public static readonly Version V3_5_3_0 = new Version(3, 5, 3, 0);

        /// <summary>
        /// Version 3.5.3.10
        /// </summary>
        public static readonly Version V3_5_3_10 = new Version(3, 5, 3, 10);

        /// <summary>
        /// Version 3.5.3.30
        /// </summary>
        public static readonly Version V3_5_3_30 = new Version(3, 5, 3, 30);

        /// <summary>
        /// Version 3.5.3.40
        /// </summary>
        public static readonly Version V3_5_3_40 = new Version(3, 5, 3, 40);

        /// <summary>
        /// Version 3.5.3.80
        /// </summary>
        public static readonly Version V3_5_3_80 = new Version(3, 5, 3, 80);

        /// <summary>
        /// Version 3.5.4.0
        /// </summary>
        public static readonly Version V3_5_4_0 = new Version(3, 5, 4, 0);
        #endregion Compiler-Versionen rund um den Zeitpunkt von Version 3.5.1.0

        private static ICompilerVersionManager COMPILER_VERSION_MANAGER = null;
        /// <summary>
        /// The managet to determine the version of the compiler used for compiling the LDL objects.
        /// </summary>
        public static ICompilerVersionManager CompilerVersionManager
        {
            get
            {
                // The manager is fetched from the component manager on first use and then kept for
                // the whole process. If the factory yields null, the next access asks again.
                if (COMPILER_VERSION_MANAGER == null)
                {
                    COMPILER_VERSION_MANAGER = (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);
                }
                return COMPILER_VERSION_MANAGER;
            }
        }

        /// <summary>
        /// Is the version in a range A ( < 3.4.5.0 or >= 3.5.0.0 and < 3.5.2.0 )
        /// </summary>
        /// <param name="version">the version to check</param> 
        /// <returns>true is the version is in the range A</returns>
        public static bool InVersionsRangeA(Version version)
        {
            if (version < V3_4_5_0 || (version >= V3_5_0_0 && version < V3_5_2_0))
            {
                return true;
            }
            return false;
        }

        /// <param name="version">the version to check</param> 
        /// <returns>true is the version is in the range B</returns>
        public static bool InVersionsRangeB(Version version)
        {
            if (((version >= V3_4_5_0) && (version < V3_5_0_0)) || (version >= V3_5_2_0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bestimmt, ob die verwendete Compilerversion im Versionsbereich B liegt.<br/>
        /// </summary>
        public static bool NewSemantics
        {
            // The compiler version is asked for on every access and is not cached here.
            get { return Common.InVersionsRangeB(CompilerVersionManager.CompilerVersionToUse()); }
        }

        /// <summary>
        /// True for compiler versions &gt;= 3.4.5.40 and &lt; 3.5.0.0, &gt;= 3.5.2.30 and &lt; 3.5.3.0, or &gt;= 3.5.3.10.
        /// </summary>
        public static bool InFixedVersionRange
        {
            get {
                Version v = CompilerVersionManager.CompilerVersionToUse();
                if ((v >= Common.V3_4_5_40 && v < Common.V3_5_0_0) || (v >= Common.V3_5_2_30 && v < Common.V3_5_3_0) || v >= Common.V3_5_3_10)
                {// Version >= 3.4.5.40 and < 3.5.0.0 or Version >= 3.5.2.30 and < 3.5.3.0 or >= 3.5.3.10
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Ermittelt alle Bezeichner eines Strings, wobei der Scanner auf Kommentare reagiert.
        /// </summary>
        /// <param name="st">Zeichenkette, in der nach Bezeichnern gesucht werden soll</param>
        /// <returns>Bezeichner aus dem Ausdruck ohne Kommentare, Leerzeichen, Zahlen usw</returns>
        public static string GetIdentifier(string st)
        {
            if (st != null)
            {
                IToken t = null;
                // Only the first token is examined: for "x + y" the identifier of x is returned
                // and the rest is ignored. Null input, or a first token of another type, yields
                // string.Empty.
                var scanner = SystemInstances.LanguageModelMgr.CreateScanner(st, false, false, false, false);
                scanner.GetNext(out t);
                if (t.Type == TokenType.Identifier)
                {
                    return scanner.GetIdentifier(t);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Überprüft, ob es sich bei dem übergebenen String um einen korrekten Bezeichner handelt (vollqualifiziert)
        /// </summary>
        /// <param name="st">Der zu untersuchende String</param>
        /// <returns>true, wenn der Parser die Zeichenkette vollständig verarbeitet und einen gültigen Bezeichner in Form einer Access-Expression erzeugt (ohne Go-Expression)</returns>
        public static bool IsCorrectIdentifier(string st)
        {
            if (st != null)
            {
                var scanner = SystemInstances.LanguageModelMgr.CreateScanner(st, false, false, false, false);
                var parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
                Debug.Assert(!(parser is null));
                // The second parse detects trailing text: "a.b c" yields a second operand and is
                // rejected, even though "a.b" alone would pass.
                var expr = parser.ParseOperand();
                var expr2 = parser.ParseOperand();
                //expressions != null and expr2 == null (end of string)
                if (!(expr is null) && expr2 is null)
                {
                    //correct identifier: expression must be a variable, a struct access or an array access
                    if (expr is IVariableExpression || expr is ICompoAccessExpression || expr is IIndexAccessExpression)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Simpler Test, ob es sich bei dem übergebenen String um einen einzelnen Identifizierer handelt.<br/>
        /// This simple test just scans the given string and checks that it holds exactly one token.
        /// </summary>
        /// <param name="st">Der zu untersuchende String</param>
        /// <returns>true, wenn st genau einen Identifier enthält (z.B. ' name ')</returns>
        public static bool IsSimpeIdentifier(string st)
        {
            // The first token is read and discarded, and the result depends only on the second
            // token being EndOfInput. The type of the first token is not checked.
            IToken t = null;
            var scanner = SystemInstances.LanguageModelMgr.CreateScanner(st, false, false, false, false);
            Debug.Assert(!(scanner is null));
            scanner.GetNext(out t);
            return (scanner.GetNext(out t) == TokenType.EndOfInput);
        }

        /// <summary>
        /// Überprüft, ob ein Ausdruck ohne Klammern verwendet werden kann.
        /// Literale, Adressausdrücke, Variablen, Komponenten-, Dereferenzierungs- und Global-Scope-Zugriffe sowie Indexzugriffe mit erlaubten Indizes.
        /// </summary>
        /// <returns>true, wenn der Ausdruck zur erlaubten Menge gehört.</returns>
        public static bool IsAllowedExpression(IExpression expr)
        {
            // These expression kinds need no brackets whatever they contain. A null expression
            // matches none of them and gives false, which makes BracketsRequired answer true.
            if (expr is ILiteralExpression || expr is IAddressExpression || expr is IVariableExpression ||
                expr is ICompoAccessExpression || expr is IDeRefAccessExpression || expr is IGlobalScopeExpression)
            {
                return true;
            }
            // An index access is allowed only if every expression in Accesses is allowed, checked
            // recursively. One index expression of another kind, such as a sum, makes the whole
            // result false.
            if (expr is IIndexAccessExpression idxExpr)
            {
                IExpression[] exprs = idxExpr.Accesses;
                foreach (var exp in exprs)
                {
                    if (!IsAllowedExpression(exp))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enthält der Ausdruck irgendwelchen Programmcode (ohne Kommentare/Klammern/Anführungszeichen)
        /// </summary>
        /// 
        /// <param name="stExpression">Der zu überprüfende Ausdruck</param>
        /// <returns>true = enthält etwas, das wie Programmcode aussieht</returns>
        public static bool ContainsCode(string stExpression)
        {
            if (string.IsNullOrEmpty(stExpression))
            {
                return false;
            }
            // Only string, wide string, integer and float literal tokens count as non-code, and
            // any other token returns true at once. "12 'a'" gives false and "12 + 1" gives true;
            // null or empty input gives false.
            var scaner = SystemInstances.LanguageModelMgr.CreateScanner(stExpression, true, true, true, true);
            IToken token;
            while (scaner.GetNext(out token) != TokenType.EndOfInput)
            {
                if (token.Type != TokenType.StringLiteral &&
                    token.Type != TokenType.WideStringLiteral &&
                    token.Type != TokenType.IntegerLiteral &&
                    token.Type != TokenType.FloatLiteral)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ermittelt den nicht angebundenen Ausgabeoperanden einer Box.
        /// </summary>
        /// <param name="ibtb">Die Box.</param>
        /// <returns>NULL -> Funktion wurde nicht gefunden</returns>
        public static int? GetBoxMainOutputIndex(IBoxTreeBox ibtb)
        {
            // An unconnected output slot is held as null, and the index of the first such slot is
            // returned. Outputs [x, null, null] give 1, while no outputs or all slots connected
            // give null.
            IOperand[] outparams = ibtb.Outputs.List;
            if (outparams.Length == 0)
            {
                return null;
            }
            else
            {
                for (int i = 0; i < outparams.Length; i++)
                {
                    if (outparams[i] == null)
                    {
                        return i;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Ermittelt für die Instanz von einem binären Operator den Typ des Operators.
        /// <list>
        ///  <item>variable.ADD</item>
        ///  <item>ADD(5, 7)</item>
        ///  <item>!variable.AND_THEN</item>
        /// </list>
        /// </summary>
        /// <param name="stString">Der zu überprüfende Operator als Symbol</param>
        /// <returns>Den Operanden-Typ (0 wenn ungültig)</returns>
        public static Operator GetOperator(string stString)
        {
            // At most three tokens are read. Only two patterns are accepted: a single operator
            // token other than NOT, or NOT followed directly by a CallEnd token. Anything else
            // gives Operator.Empty, including trailing tokens, an empty string or a non-operator
            // first token. A box's operator is one in any case (min); the scanner takes such a word alone for one in capitals only.
            var oScaner = SystemInstances.LanguageModelMgr.CreateScanner(stString?.ToUpperInvariant(), false, false, false, false);
            IToken oToken1, oToken2 = null, oToken3 = null;
            oScaner.GetNext(out oToken1);
            if (oToken1.Type != TokenType.EndOfInput)
            {
                oScaner.GetNext(out oToken2);
                if (oToken2.Type != TokenType.EndOfInput)
                {
                    oScaner.GetNext(out oToken3);
                }
            }
            if (oToken1.Type == TokenType.Operator && oScaner.GetOperator(oToken1) != Operator.Not && oToken2 != null && oToken2.Type == TokenType.EndOfInput ||
                oToken1.Type == TokenType.Operator && oScaner.GetOperator(oToken1) == Operator.Not && oToken2 != null && oToken2.Type == TokenType.Operator && oScaner.GetOperator(oToken2) == Operator.CallEnd && oToken3 != null && oToken3.Type == TokenType.EndOfInput)
            {
                return oScaner.GetOperator(oToken1);
            }
            return Operator.Empty;
        }

        internal static bool GetEnByPropertyOrParam(IBoxTreeBox ibtb)
        {
            // A non-null En from IBoxTreeBox5 decides on its own. The parameter list is consulted
            // only when the interface is missing or En is null.
            if (ibtb is IBoxTreeBox5 box5 && box5.En != null)
            {
                return box5.En.Value;
            }

            // If boxtreebox5 is not implemented used old method
            string[] inpprm = ibtb.InputParams.Names;
            // This is an ordinal, case-sensitive test of the first input name only. "EN" at index
            // 1, a lowercase "en" and an empty list all give false.
            return inpprm.Length >= 1 && inpprm[0] == "EN";
        }


        internal static bool GetEnoByPropertyOrParam(IBoxTreeBox ibtb)
        {
            // The same rule as GetEnByPropertyOrParam applies here, using Eno and the first output
            // name "ENO".
            if (ibtb is IBoxTreeBox5 box5 && box5.Eno != null)
            {
                return box5.Eno.Value;
            }

            // If boxtreebox5 is not implemented used old method
            string[] outprm = ibtb.OutputParams.Names;
            return outprm.Length >= 1 && outprm[0] == "ENO";
        }

        /// <summary>
        /// Bestimmt, ob der Ausdruck Klammern benötigt.
        /// </summary>
        /// <param name="stExpression">Ausdruck</param>
        /// <returns>true wenn Klammern benötigt werden</returns>
        internal static bool BracketsRequired(string stExpression)
        {
            // Null or empty text needs no brackets. Otherwise the whole text is parsed as one
            // expression: "a.b" gives false, "a + b" gives true, and text the parser returns null
            // for also gives true.
            if (string.IsNullOrEmpty(stExpression))
            {
                return false;
            }

            IScanner oScanner = SystemInstances.LanguageModelMgr.CreateScanner(stExpression, false, false, false, false);
            IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(oScanner) as IParser2;
            Debug.Assert(!(parser is null));
            var expression = parser.ParseExpression();
            if (IsAllowedExpression(expression))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Name des EnEno-Pins an einer Funktionsbox (je nach Compilerversion).
        /// </summary>
        internal static string EnEno
        {
            get
            {
                if ((Version)CompilerVersionManager.CompilerVersionToUse() >= V3_4_4_0)
                {
                    return "__ENENO";
                }

                return "_ENENO";
            }
        }

        /// <summary>
        /// Ermittelt, ob eine IL-Zeile leer ist.
        /// </summary>
        /// <param name="ilStatement">Die erste IL-Zeile des Netzwerks.</param>
        /// <returns>IL-Zeile ist leer.</returns>
        internal static bool IsEmptyStatement(IILStatement ilStatement)
        {
            // A statement counts as empty only if operator, operand text and prefix are each null,
            // empty or whitespace. The Operand is read only when the operator is blank, and in
            // that case it must be non-null.
            if (string.IsNullOrEmpty(ilStatement.Operator) || string.IsNullOrEmpty(ilStatement.Operator.Trim()))
            {
                if (string.IsNullOrEmpty(ilStatement.Operand.OperandExpr) || string.IsNullOrEmpty(ilStatement.Operand.OperandExpr.Trim()))
                {
                    return string.IsNullOrEmpty(ilStatement.PreFix) || string.IsNullOrEmpty(ilStatement.PreFix.Trim());
                }
            }
            return false;
        }

        internal static bool OperatorLikeCall(IBoxTreeBox ibtb)
        {
            // Instance must be non-null. The result is true only for a box with no instance
            // expression whose call type is not Empty.
            return ibtb.Instance.OperandExpr == null &&
            ibtb.CallType != Operator.Empty;
        }


        /// <summary>
        /// Bestimmt, ob ein Box-Block einen Vergleichs-Operator darstellt (EQ,NE,GE,GT,LE,LT).
        /// </summary>
        /// <param name="ibtb">Der Box-Block.</param>
        /// <returns>true wenn Vergleichsoperator</returns>
        internal static bool IsComparisonOperator(IBoxTreeBox ibtb)
        {
            bool bComparisonOperator = false;
            // ibtb must be a BoxTreeBox, otherwise the cast throws InvalidCastException. The box
            // must also be infix, so a non-infix box named "EQ" gives false. The type is trimmed
            // and upper-cased first, so " ge " matches.
            if (((BoxTreeBox)ibtb).OperatorInfo != null)
            {
                string stBoxTypeUC = ibtb.BoxType.ToUpperInvariant().Trim();
                if (((BoxTreeBox)ibtb).OperatorInfo.Infix)
                {
                    if (String.Equals(stBoxTypeUC, "NE") ||
                        String.Equals(stBoxTypeUC, "EQ") ||
                        String.Equals(stBoxTypeUC, "GE") ||
                        String.Equals(stBoxTypeUC, "GT") ||
                        String.Equals(stBoxTypeUC, "LE") ||
                        String.Equals(stBoxTypeUC, "LT"))
                    {
                        bComparisonOperator = true;
                    }
                }
            }
            return bComparisonOperator;
        }

        internal static void ShowInformation(string stMessage, string stMessageKey)
        {
            // Without IMessageService3 the basic service is used and the message key is dropped.
            IMessageService3 svc3 = SystemInstances.Engine.MessageService as IMessageService3;
            if (svc3 is null)
            {
                SystemInstances.Engine.MessageService.Information(stMessage);
            }
            else
            {
                svc3.Information(stMessage, stMessageKey, new object[0]);
            }
        }

        internal static PromptResult ShowPrompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey)
        {
            // This uses the same fallback as ShowInformation; the key is passed only when
            // IMessageService3 is available.
            IMessageService3 svc3 = SystemInstances.Engine.MessageService as IMessageService3;
            PromptResult result;
            if (svc3 is null)
            {
                result = SystemInstances.Engine.MessageService.Prompt(stMessage, choice, defaultResult);
            }
            else
            {
                result = svc3.Prompt(stMessage, choice, defaultResult, stMessageKey, new object[0]);
            }
            return result;
        }

        internal static bool IsShortCircuitingOperator(IBoxTreeBox ibtb)
        {
            // ibtb must be a BoxTreeBox. The name is compared exactly and case-sensitively with
            // AND_THEN and OR_ELSE.
            return ((BoxTreeBox)ibtb).OperatorInfo != null && (((BoxTreeBox)ibtb).OperatorInfo.Name == "AND_THEN" || ((BoxTreeBox)ibtb).OperatorInfo.Name == "OR_ELSE");
        }
    }
    #endregion Klasse Common

    #region Klasse Strings mit statica und Stringfunktionen
    internal class Strings
    {
    }
    #endregion Stringfunktionen
}
