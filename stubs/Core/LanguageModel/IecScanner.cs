// Part of the stand-in for the platform: the language model's scanner of IEC 61131-3 text
// (ILanguageModelManager.CreateScanner): keywords and operator symbols, identifiers, literals,
// comments, pragmas and whitespace.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>A token: its type and its text at its offset (and line) in the scanned text.</summary>
    public class Token : IToken
    {
        /// <summary>An empty token (the end of an empty text), which a scanner fills on GetNext.</summary>
        public Token()
            : this(TokenType.EndOfText, string.Empty, 0, 0)
        {
        }

        internal Token(TokenType type, string stText, int nOffset, int nLine)
        {
            Type = type;
            Text = stText;
            SourceOffset = nOffset;
            SourceLine = nLine;
        }

        public TokenType Type { get; private set; }

        internal string Text { get; private set; }

        public int SourceOffset { get; private set; }

        public int PositionOffset { get { return SourceOffset; } }

        public int Length
        {
            get { return Text.Length; }
        }

        public int SourceLine { get; private set; }

        public long Position
        {
            get { return SourceOffset; }
        }
    }

    /// <summary>An empty token to hand to GetNext (the IEC text editor's name for it).</summary>
    public class TokenBase : Token
    {
    }

    internal class IecScanner : IScanner
    {
        /// <summary>The reserved words of IEC 61131-3 (3rd edition), elementary type names among them; case is ignored.
        /// TASK is none: a task configuration names its first task Task.</summary>
        private static readonly HashSet<string> KEYWORDS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ABSTRACT", "ACTION", "END_ACTION", "AND", "ARRAY", "AT", "BY", "CASE", "END_CASE", "CLASS", "END_CLASS",
            "CONFIGURATION", "END_CONFIGURATION", "CONSTANT", "CONTINUE", "DO", "ELSE", "ELSIF", "EN", "ENO", "EXIT",
            "EXTENDS", "FALSE", "FINAL", "FOR", "END_FOR", "FROM", "FUNCTION", "END_FUNCTION", "FUNCTION_BLOCK",
            "END_FUNCTION_BLOCK", "IF", "END_IF", "IMPLEMENTS", "INITIAL_STEP", "INTERFACE", "END_INTERFACE", "INTERNAL",
            "INTERVAL", "METHOD", "END_METHOD", "MOD", "NAMESPACE", "END_NAMESPACE", "NON_RETAIN", "NOT", "NULL", "OF",
            "ON", "OR", "OVERLAP", "OVERRIDE", "PRIORITY", "PRIVATE", "PROGRAM", "END_PROGRAM", "PROPERTY", "END_PROPERTY",
            "PROTECTED", "PUBLIC", "READ_ONLY", "READ_WRITE", "REF", "REF_TO", "REFERENCE", "POINTER", "REPEAT", "END_REPEAT",
            "RESOURCE", "END_RESOURCE", "RETAIN", "RETURN", "SINGLE", "STEP", "END_STEP", "STRUCT", "END_STRUCT", "SUPER",
            "THEN", "THIS", "TO", "TRANSITION", "END_TRANSITION", "TRUE", "TYPE", "END_TYPE", "UNTIL", "USING",
            "VAR", "END_VAR", "VAR_ACCESS", "VAR_CONFIG", "VAR_EXTERNAL", "VAR_GLOBAL", "VAR_INPUT", "VAR_IN_OUT",
            "VAR_OUTPUT", "VAR_TEMP", "VAR_STAT", "VAR_INST", "WHILE", "END_WHILE", "WITH", "XOR", "PERSISTENT", "UNION",
            "END_UNION",
            "BOOL", "SINT", "INT", "DINT", "LINT", "USINT", "UINT", "UDINT", "ULINT", "REAL", "LREAL", "BYTE", "WORD",
            "DWORD", "LWORD", "STRING", "WSTRING", "CHAR", "WCHAR", "TIME", "LTIME", "DATE", "LDATE", "TIME_OF_DAY", "TOD",
            "LTIME_OF_DAY", "LTOD", "DATE_AND_TIME", "DT", "LDATE_AND_TIME", "LDT", "ANY", "ANY_DERIVED", "ANY_ELEMENTARY",
            "ANY_MAGNITUDE", "ANY_NUM", "ANY_REAL", "ANY_INT", "ANY_UNSIGNED", "ANY_SIGNED", "ANY_DURATION", "ANY_BIT",
            "ANY_CHARS", "ANY_STRING", "ANY_CHAR", "ANY_DATE", "BIT"
        };

        /// <summary>The IL operators that are no keywords (an FBD box ADD): operators, as the box operators, only where the word
        /// is the whole text in capitals (as the FBD and IL editors write them), else a name (a variable lt, also browsed alone; ST: ADD(a, b), fb.ADD).</summary>
        private static readonly HashSet<string> IL_OPERATORS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ADD", "SUB", "MUL", "DIV", "GT", "GE", "EQ", "NE", "LE", "LT"
        };

        /// <summary>The operators of FBD boxes (a box MIN): an operator only where the word is the whole text in capitals (the box type
        /// that 111 scans), else a name (x > LIMIT, fb.MAX, MIN(a, b)).</summary>
        private static readonly HashSet<string> BOX_OPERATORS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "MIN", "MAX", "LIMIT", "SEL", "MUX", "SHL", "SHR", "ROL", "ROR", "ABS", "SQRT", "EXP", "EXPT", "LN", "LOG",
            "SIN", "COS", "TAN", "ASIN", "ACOS", "ATAN", "TRUNC", "MOVE", "ADR", "BITADR", "SIZEOF", "INDEXOF"
        };

        /// <summary>A word that is an operator only as a box's whole text (MIN); the parser reads it as a name.</summary>
        internal static bool IsBoxOperator(string stWord)
        {
            return BOX_OPERATORS.Contains(stWord);
        }

        /// <summary>A word of an IL or box operator (ADD, MIN), which names the operator where it is called (MIN(a, b)).</summary>
        internal static bool IsOperatorWord(string stWord)
        {
            return IL_OPERATORS.Contains(stWord) || BOX_OPERATORS.Contains(stWord);
        }

        /// <summary>The type names that may prefix a literal (TYPE#value), and the token each gives.</summary>
        internal static readonly Dictionary<string, TokenType> LITERAL_PREFIXES = new Dictionary<string, TokenType>(StringComparer.OrdinalIgnoreCase)
        {
            { "BOOL", TokenType.Integer }, { "SINT", TokenType.Integer }, { "INT", TokenType.Integer }, { "DINT", TokenType.Integer },
            { "LINT", TokenType.Integer }, { "USINT", TokenType.Integer }, { "UINT", TokenType.Integer }, { "UDINT", TokenType.Integer },
            { "ULINT", TokenType.Integer }, { "BYTE", TokenType.Integer }, { "WORD", TokenType.Integer }, { "DWORD", TokenType.Integer },
            { "LWORD", TokenType.Integer }, { "REAL", TokenType.Real }, { "LREAL", TokenType.Real },
            { "STRING", TokenType.Char }, { "WSTRING", TokenType.WChar },
            { "T", TokenType.Duration }, { "TIME", TokenType.Duration }, { "LT", TokenType.Duration }, { "LTIME", TokenType.Duration },
            { "D", TokenType.Date }, { "DATE", TokenType.Date },
            { "DT", TokenType.DateAndTime }, { "DATE_AND_TIME", TokenType.DateAndTime },
            { "TOD", TokenType.TimeOfDay }, { "TIME_OF_DAY", TokenType.TimeOfDay }
        };

        /// <summary>The operator symbols of more than one character, longest first.</summary>
        private static readonly string[] SYMBOLS = { "**", ":=", "=>", "<=", ">=", "<>", ".." };

        /// <summary>The operators of the symbols that the Operator enum names.</summary>
        private static readonly Dictionary<string, Operator> SYMBOL_OPERATORS = new Dictionary<string, Operator>
        {
            { "=", Operator.EQ }, { "<>", Operator.NE }, { "<", Operator.LT }, { "<=", Operator.LE }, { ">", Operator.GT },
            { ">=", Operator.GE }, { "+", Operator.ADD }, { "-", Operator.SUB }, { "*", Operator.MUL }, { "/", Operator.DIV },
            { "**", Operator.EXPT }, { "&", Operator.AND },
            { ":", Operator.COLON }, { ",", Operator.COMMA }, { ";", Operator.SEMICOLON }, { ":=", Operator.ASSIGN },
            { "(", Operator.LEFT_PAREN }, { ")", Operator.RIGHT_PAREN }, { "[", Operator.LEFT_BRACKET }, { "]", Operator.RIGHT_BRACKET },
            { ".", Operator.DOT }, { "^", Operator.CARET }, { "=>", Operator.OUTPUT_ASSIGN }, { "..", Operator.RANGE }
        };

        /// <summary>The keywords whose operator is spelled otherwise than the keyword (none: TYPE's is also named Class).</summary>
        private static readonly Dictionary<string, Operator> KEYWORD_OPERATORS = new Dictionary<string, Operator>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The text of each operator that a keyword or symbol gives (GetOperatorText).</summary>
        private static readonly Dictionary<Operator, string> OPERATOR_TEXTS = new Dictionary<Operator, string>();

        static IecScanner()
        {
            foreach (KeyValuePair<string, Operator> symbol in SYMBOL_OPERATORS)
                OPERATOR_TEXTS[symbol.Value] = symbol.Key;
            foreach (string stKeyword in KEYWORDS)
            {
                Operator op = KeywordOperator(stKeyword);
                if (op != Operator.UnknownOrEmpty && !OPERATOR_TEXTS.ContainsKey(op))
                    OPERATOR_TEXTS[op] = stKeyword;
            }
        }

        private string _stText;
        private readonly bool _bVerbose;
        private readonly bool _bWithComments;
        private bool _bWithWhitespaces;
        private readonly bool _bWithPragmas;
        private int _nPos;
        /// <summary>The offsets where the lines of the text start.</summary>
        private readonly List<int> _lineStarts = new List<int>();

        internal IecScanner(string stText, bool bWithComments, bool bWithWhitespaces, bool bWithPragmas)
            : this(stText, false, bWithComments, bWithWhitespaces, bWithPragmas)
        {
        }

        /// <summary>A verbose scanner gives each line break as a NewLine token (whitespace tokens then hold
        /// no line break).</summary>
        internal IecScanner(string stText, bool bVerbose, bool bWithComments, bool bWithWhitespaces, bool bWithPragmas)
        {
            _bVerbose = bVerbose;
            _bWithComments = bWithComments;
            _bWithWhitespaces = bWithWhitespaces;
            _bWithPragmas = bWithPragmas;
            Initialize(stText);
        }

        public bool AllowMultipleUnderlines { get; set; }

        public bool IncludeWhitespaces
        {
            get { return _bWithWhitespaces; }
            set { _bWithWhitespaces = value; }
        }

        public int SourceOffset
        {
            get { return _nPos; }
        }

        /// <summary>How deep the comment that the last token left open is nested (0: none open).</summary>
        internal int OpenCommentDepth { get; private set; }

        /// <summary>Whether the last token is a pragma that the text ends in.</summary>
        internal bool OpenPragma { get; private set; }

        /// <summary>A scanner over other text with the same settings.</summary>
        internal IecScanner CreateLike(string stText)
        {
            return new IecScanner(stText, _bVerbose, _bWithComments, _bWithWhitespaces, _bWithPragmas);
        }

        /// <summary>Scanning goes on at the offset.</summary>
        internal void SetOffset(int nOffset)
        {
            _nPos = nOffset;
        }

        private static Operator KeywordOperator(string stKeyword)
        {
            Operator op;
            if (KEYWORD_OPERATORS.TryGetValue(stKeyword, out op))
                return op;
            if (Enum.TryParse(stKeyword.ToUpperInvariant(), false, out op))
                return op;
            return Operator.UnknownOrEmpty;
        }

        internal static bool IsDataType(string stWord)
        {
            return Array.IndexOf(DATA_TYPES, stWord.ToUpperInvariant()) >= 0;
        }

        internal static bool IsKeyword(string stWord)
        {
            return KEYWORDS.Contains(stWord);
        }

        public TokenType GetNext(ref IToken token)
        {
            token = Next();
            return token.Type;
        }

        TokenType IScannerBase.GetNext(out IToken token)
        {
            token = Next();
            return token.Type;
        }

        /// <summary>The keyword's or symbol's operator; UnknownOrEmpty for other tokens and for operators the enum doesn't name.</summary>
        public Operator GetOperator(IToken token)
        {
            Token iecToken = token as Token;
            if (iecToken == null || iecToken.Type != TokenType.Operator)
                return Operator.UnknownOrEmpty;
            Operator op;
            if (SYMBOL_OPERATORS.TryGetValue(iecToken.Text, out op))
                return op;
            if (char.IsLetter(iecToken.Text[0]))
                return KeywordOperator(iecToken.Text);
            return Operator.UnknownOrEmpty;
        }

        /// <summary>The keyword or symbol of the operator; empty where it has none.</summary>
        public string GetOperatorText(Operator op)
        {
            string stText;
            return OPERATOR_TEXTS.TryGetValue(op, out stText) ? stText : string.Empty;
        }

        /// <summary>The elementary type names, in the order the type list shows them.</summary>
        private static readonly string[] DATA_TYPES = { "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "USINT", "INT", "UINT", "DINT",
            "UDINT", "LINT", "ULINT", "REAL", "LREAL", "STRING", "WSTRING", "TIME", "LTIME", "DATE", "TIME_OF_DAY", "DATE_AND_TIME" };

        /// <summary>The short spellings of type names.</summary>
        private static readonly Dictionary<string, string> SHORT_TEXTS = new Dictionary<string, string>
        {
            { "TIME_OF_DAY", "TOD" }, { "DATE_AND_TIME", "DT" }
        };

        public string GetOperatorText(Operator op, bool bShort)
        {
            string stText = GetOperatorText(op);
            string stShort;
            return bShort && SHORT_TEXTS.TryGetValue(stText, out stShort) ? stShort : stText;
        }

        public Operator[] GetDataTypes()
        {
            List<Operator> ops = new List<Operator>();
            foreach (string stType in DATA_TYPES)
            {
                Operator op = KeywordOperator(stType);
                if (op != Operator.UnknownOrEmpty && !ops.Contains(op))
                    ops.Add(op);
            }
            return ops.ToArray();
        }

        public Operator[] GetKeywords(IECLanguage language)
        {
            List<Operator> types = new List<Operator>(GetDataTypes());
            List<Operator> ops = new List<Operator>();
            foreach (string stKeyword in KEYWORDS)
            {
                Operator op = KeywordOperator(stKeyword);
                if (op != Operator.UnknownOrEmpty && !types.Contains(op) && !ops.Contains(op) && !stKeyword.StartsWith("ANY", StringComparison.OrdinalIgnoreCase))
                    ops.Add(op);
            }
            return ops.ToArray();
        }

        public Operator[] GetOperators(IECLanguage language)
        {
            List<Operator> ops = new List<Operator>();
            foreach (string stOperator in new string[] { "=", "<>", "<", "<=", ">", ">=", "+", "-", "*", "/", "**" })
                ops.Add(SYMBOL_OPERATORS[stOperator]);
            foreach (string stOperator in new string[] { "AND", "OR", "XOR", "NOT", "MOD" })
            {
                Operator op = KeywordOperator(stOperator);
                if (op != Operator.UnknownOrEmpty && !ops.Contains(op))
                    ops.Add(op);
            }
            return ops.ToArray();
        }

        public string[] GetConversionOperators()
        {
            List<string> ops = new List<string>();
            foreach (string stFrom in DATA_TYPES)
                foreach (string stTo in DATA_TYPES)
                    if (stFrom != stTo)
                        ops.Add(stFrom + "_TO_" + stTo);
            return ops.ToArray();
        }

        public string GetTokenText(IToken token)
        {
            Token iecToken = token as Token;
            return iecToken != null ? iecToken.Text : string.Empty;
        }

        /// <summary>The identifier's text; null for other tokens.</summary>
        public string GetIdentifier(IToken token)
        {
            Token iecToken = token as Token;
            return iecToken != null && iecToken.Type == TokenType.Identifier ? iecToken.Text : null;
        }

        public string GetPragma(IToken token)
        {
            string stText = GetTokenText(token);
            if (stText.StartsWith("{"))
                stText = stText.Substring(1);
            if (stText.EndsWith("}"))
                stText = stText.Substring(0, stText.Length - 1);
            return stText;
        }

        /// <summary>$$, $', $L, $N, $P, $R, $T and $hh (a character code in hex) are read as what they stand for.</summary>
        public string GetSingleByteString(IToken token)
        {
            string stText = GetTokenText(token);
            int nStart = stText.IndexOf('\'');
            if (nStart < 0)
                return string.Empty;
            int nEnd = stText.Length > nStart + 1 && stText[stText.Length - 1] == '\'' ? stText.Length - 1 : stText.Length;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = nStart + 1; i < nEnd; i++)
            {
                char c = stText[i];
                if (c != '$' || i + 1 >= nEnd)
                {
                    sb.Append(c);
                    continue;
                }
                char e = stText[++i];
                switch (char.ToUpperInvariant(e))
                {
                    case 'L': case 'N': sb.Append('\n'); break;
                    case 'P': sb.Append('\f'); break;
                    case 'R': sb.Append('\r'); break;
                    case 'T': sb.Append('\t'); break;
                    default:
                        if (Uri.IsHexDigit(e) && i + 1 < nEnd && Uri.IsHexDigit(stText[i + 1]))
                        {
                            sb.Append((char)Convert.ToInt32(stText.Substring(i, 2), 16));
                            i++;
                        }
                        else
                            sb.Append(e);
                        break;
                }
            }
            return sb.ToString();
        }

        public string GetDoubleByteString(IToken token)
        {
            string stText = GetTokenText(token);
            int nStart = stText.IndexOf('"');
            if (nStart < 0)
                return string.Empty;
            int nEnd = stText.Length > nStart + 1 && stText[stText.Length - 1] == '"' ? stText.Length - 1 : stText.Length;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = nStart + 1; i < nEnd; i++)
            {
                char c = stText[i];
                if (c != '$' || i + 1 >= nEnd)
                {
                    sb.Append(c);
                    continue;
                }
                char e = stText[++i];
                switch (char.ToUpperInvariant(e))
                {
                    case 'L': case 'N': sb.Append('\n'); break;
                    case 'P': sb.Append('\f'); break;
                    case 'R': sb.Append('\r'); break;
                    case 'T': sb.Append('\t'); break;
                    default:
                        if (i + 3 < nEnd && Uri.IsHexDigit(e) && Uri.IsHexDigit(stText[i + 1]) && Uri.IsHexDigit(stText[i + 2]) && Uri.IsHexDigit(stText[i + 3]))
                        {
                            sb.Append((char)Convert.ToInt32(stText.Substring(i, 4), 16));
                            i += 3;
                        }
                        else
                            sb.Append(e);
                        break;
                }
            }
            return sb.ToString();
        }

        public void SetPosition(IToken token)
        {
            _nPos = token.SourceOffset;
        }

        public void Initialize(string stText)
        {
            _stText = stText ?? string.Empty;
            _nPos = 0;
            _lineStarts.Clear();
            _lineStarts.Add(0);
            for (int i = 0; i < _stText.Length; i++)
            {
                if (_stText[i] == '\n' || (_stText[i] == '\r' && At(i + 1) != '\n'))
                    _lineStarts.Add(i + 1);
            }
        }

        /// <summary>The line (0 the first) of the offset.</summary>
        private int LineOf(int nOffset)
        {
            int nIndex = _lineStarts.BinarySearch(nOffset);
            return nIndex >= 0 ? nIndex : ~nIndex - 1;
        }

        public void GetDirectVariable(IToken token, out DirectVariableLocation location, out DirectVariableSize size, out int[] parts, out bool bIncomplete)
        {
            string stText = ((Token)token).Text.TrimStart('%').ToUpperInvariant();
            location = stText.StartsWith("Q") ? DirectVariableLocation.OutputVar : stText.StartsWith("M") ? DirectVariableLocation.MemoryVar : DirectVariableLocation.InputVar;
            stText = stText.Length > 0 ? stText.Substring(1) : stText;
            size = DirectVariableSize.Undefined;
            if (stText.Length > 0 && "XBWDL".IndexOf(stText[0]) >= 0)
            {
                size = new[] { DirectVariableSize.Bit, DirectVariableSize.Byte, DirectVariableSize.Word, DirectVariableSize.DWord, DirectVariableSize.LWord }["XBWDL".IndexOf(stText[0])];
                stText = stText.Substring(1);
            }
            bIncomplete = stText.Length == 0 || stText.Contains("*");
            System.Collections.Generic.List<int> numbers = new System.Collections.Generic.List<int>();
            foreach (string stPart in stText.Split('.'))
            {
                int n;
                if (int.TryParse(stPart, out n))
                    numbers.Add(n);
            }
            parts = numbers.ToArray();
        }

        public int Match(TokenType type, bool bWholeText, out IToken token)
        {
            int nPos = _nPos;
            Token next = Next();
            token = next;
            bool bMatch = type == TokenType.POUName ? next.Type == TokenType.Identifier : next.Type == type;
            if (bMatch && bWholeText)
            {
                int nEnd = _nPos;
                bMatch = Next().Type == TokenType.EndOfText;
                _nPos = nEnd;
            }
            if (!bMatch)
            {
                _nPos = nPos;
                return -1;
            }
            return next.Text.Length;
        }

        public void GetConversion(IToken token, ref Operator opOrigType, ref Operator opTargetType)
        {
            Token iecToken = token as Token;
            if (iecToken == null || iecToken.Type != TokenType.Identifier)
                return;
            int nTo = iecToken.Text.IndexOf("_TO_", StringComparison.OrdinalIgnoreCase);
            Operator opOrig, opTarget;
            if (nTo > 0
                && Enum.TryParse(iecToken.Text.Substring(0, nTo), true, out opOrig)
                && Enum.TryParse(iecToken.Text.Substring(nTo + 4), true, out opTarget))
            {
                opOrigType = opOrig;
                opTargetType = opTarget;
            }
        }

        /// <summary>T#1d2h3m4s5ms (also TIME#, LT#, fractions of the last unit): the duration in milliseconds.</summary>
        public void GetDuration(IToken token, ref uint unnDuration, ref bool bError)
        {
            Token iecToken = token as Token;
            bError = true;
            if (iecToken == null || iecToken.Type != TokenType.Duration)
                return;
            string stValue = iecToken.Text.Substring(iecToken.Text.IndexOf('#') + 1).Replace("_", string.Empty).ToLowerInvariant();
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(stValue, @"^(?:(\d+(?:\.\d+)?)d)?(?:(\d+(?:\.\d+)?)h)?(?:(\d+(?:\.\d+)?)m(?!s))?(?:(\d+(?:\.\d+)?)s)?(?:(\d+(?:\.\d+)?)ms)?$");
            if (!match.Success || stValue.Length == 0)
                return;
            double[] factors = { 86400000.0, 3600000.0, 60000.0, 1000.0, 1.0 };
            double dMs = 0;
            for (int i = 0; i < factors.Length; i++)
            {
                if (match.Groups[i + 1].Success)
                    dMs += double.Parse(match.Groups[i + 1].Value, System.Globalization.CultureInfo.InvariantCulture) * factors[i];
            }
            if (dMs > uint.MaxValue)
                return;
            unnDuration = (uint)dMs;
            bError = false;
        }

        /// <summary>T#1d2h3m4s5ms6us7ns (also LTIME#, LT#): the duration in nanoseconds.</summary>
        public void GetLDuration(IToken token, ref ulong ulnDuration, ref bool bError)
        {
            Token iecToken = token as Token;
            bError = true;
            if (iecToken == null || iecToken.Type != TokenType.Duration)
                return;
            string stValue = iecToken.Text.Substring(iecToken.Text.IndexOf('#') + 1).Replace("_", string.Empty).ToLowerInvariant();
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(stValue,
                @"^(?:(\d+(?:\.\d+)?)d)?(?:(\d+(?:\.\d+)?)h)?(?:(\d+(?:\.\d+)?)m(?![sn]))?(?:(\d+(?:\.\d+)?)s)?(?:(\d+(?:\.\d+)?)ms)?(?:(\d+(?:\.\d+)?)us)?(?:(\d+(?:\.\d+)?)ns)?$");
            if (!match.Success || stValue.Length == 0)
                return;
            decimal[] factors = { 86400000000000m, 3600000000000m, 60000000000m, 1000000000m, 1000000m, 1000m, 1m };
            decimal dNs = 0;
            for (int i = 0; i < factors.Length; i++)
            {
                if (match.Groups[i + 1].Success)
                    dNs += decimal.Parse(match.Groups[i + 1].Value, System.Globalization.CultureInfo.InvariantCulture) * factors[i];
            }
            if (dNs > ulong.MaxValue)
                return;
            ulnDuration = (ulong)dNs;
            bError = false;
        }

        /// <summary>REAL#1.5, LREAL#-2, 1.0E-3: the value of a real or integer token.</summary>
        public void GetReal(IToken token, ref double dValue, ref Operator op, ref bool bError)
        {
            Token iecToken = token as Token;
            bError = true;
            if (iecToken == null || (iecToken.Type != TokenType.Real && iecToken.Type != TokenType.Integer))
                return;
            string stValue = iecToken.Text.Substring(iecToken.Text.IndexOf('#') + 1).Replace("_", string.Empty);
            double d;
            if (!double.TryParse(stValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                return;
            dValue = d;
            bError = false;
        }

        /// <summary>DINT#-5, 16#FF, 1_000, 2#1010: the magnitude and whether a minus sign stands before it.</summary>
        public bool GetBoolean(IToken token)
        {
            Token iecToken = token as Token;
            if (iecToken == null)
                return false;
            string stValue = iecToken.Text.ToUpperInvariant();
            int nHash = stValue.IndexOf('#');
            if (nHash >= 0)
                stValue = stValue.Substring(nHash + 1);
            return stValue == "TRUE" || stValue == "1";
        }

        public void GetInteger(IToken token, ref ulong ulValue, ref bool bNegative, ref Operator op, ref bool bError)
        {
            Token iecToken = token as Token;
            bError = true;
            if (iecToken == null || iecToken.Type != TokenType.Integer)
                return;
            string stValue = iecToken.Text.Replace("_", string.Empty);
            int nHash = stValue.IndexOf('#');
            if (nHash >= 0 && !char.IsDigit(stValue[0]))
                stValue = stValue.Substring(nHash + 1);
            bNegative = stValue.StartsWith("-");
            stValue = stValue.TrimStart('+', '-');
            int nBase = 10;
            nHash = stValue.IndexOf('#');
            if (nHash >= 0)
            {
                if (!int.TryParse(stValue.Substring(0, nHash), out nBase) || (nBase != 2 && nBase != 8 && nBase != 16))
                    return;
                stValue = stValue.Substring(nHash + 1);
            }
            if (stValue.Length == 0)
                return;
            ulong ulResult = 0;
            foreach (char c in stValue)
            {
                int nDigit = Uri.IsHexDigit(c) ? Convert.ToInt32(c.ToString(), 16) : -1;
                if (nDigit < 0 || nDigit >= nBase || ulResult > (ulong.MaxValue - (ulong)nDigit) / (ulong)nBase)
                    return;
                ulResult = ulResult * (ulong)nBase + (ulong)nDigit;
            }
            ulValue = ulResult;
            bError = false;
        }

        private char At(int nPos)
        {
            return nPos < _stText.Length ? _stText[nPos] : '\0';
        }

        private Token Next()
        {
            OpenCommentDepth = 0;
            OpenPragma = false;
            while (true)
            {
                int nStart = _nPos;
                if (nStart >= _stText.Length)
                    return new Token(TokenType.EndOfText, string.Empty, _stText.Length, LineOf(_stText.Length));
                char c = _stText[nStart];
                TokenType type;
                bool bReturn = true;
                if (_bVerbose && (c == '\n' || c == '\r'))
                {
                    _nPos += c == '\r' && At(nStart + 1) == '\n' ? 2 : 1;
                    type = TokenType.NewLine;
                }
                else if (char.IsWhiteSpace(c))
                {
                    while (_nPos < _stText.Length && char.IsWhiteSpace(_stText[_nPos])
                        && !(_bVerbose && (_stText[_nPos] == '\n' || _stText[_nPos] == '\r')))
                        _nPos++;
                    type = TokenType.Whitespace;
                    bReturn = _bWithWhitespaces;
                }
                else if (c == '(' && At(nStart + 1) == '*')
                {
                    OpenCommentDepth = SkipBlockComment(0);
                    type = TokenType.Comment;
                    bReturn = _bWithComments;
                }
                else if (c == '/' && At(nStart + 1) == '/')
                {
                    while (_nPos < _stText.Length && _stText[_nPos] != '\n' && _stText[_nPos] != '\r')
                        _nPos++;
                    type = TokenType.Comment;
                    bReturn = _bWithComments;
                }
                else if (c == '{')
                {
                    int nEnd = _stText.IndexOf('}', nStart);
                    _nPos = nEnd < 0 ? _stText.Length : nEnd + 1;
                    OpenPragma = nEnd < 0;
                    type = TokenType.Pragma;
                    bReturn = _bWithPragmas;
                }
                else if (c == '%')
                    type = ScanLocation();
                else if (char.IsLetter(c) || c == '_')
                    type = ScanWord();
                else if (char.IsDigit(c))
                    type = ScanNumber();
                else if (c == '\'' || c == '"')
                {
                    ScanString(c);
                    type = c == '\'' ? TokenType.Char : TokenType.WChar;
                }
                else
                {
                    string stSymbol = Array.Find(SYMBOLS, s => string.CompareOrdinal(_stText, nStart, s, 0, s.Length) == 0);
                    _nPos += stSymbol != null ? stSymbol.Length : 1;
                    type = TokenType.Operator;
                }
                if (bReturn)
                    return new Token(type, _stText.Substring(nStart, _nPos - nStart), nStart, LineOf(nStart));
            }
        }

        /// <summary>%IX0.0, %QB4, %MW2; %I* is an address left open.</summary>
        private TokenType ScanLocation()
        {
            _nPos++;
            if ("IQMiqm".IndexOf(At(_nPos)) < 0)
                return TokenType.Operator;
            _nPos++;
            if ("XBWDLxbwdl".IndexOf(At(_nPos)) >= 0 && (char.IsDigit(At(_nPos + 1)) || At(_nPos + 1) == '*'))
                _nPos++;
            if (At(_nPos) == '*')
            {
                _nPos++;
                return TokenType.Location;
            }
            if (!char.IsDigit(At(_nPos)))
                return TokenType.Error;
            while (char.IsDigit(At(_nPos)) || (At(_nPos) == '.' && char.IsDigit(At(_nPos + 1))))
                _nPos++;
            return TokenType.LocationOrDirectVariable;
        }

        /// <summary>(* ... *), nested ones inside, from the depth the scan starts at; an open comment runs to
        /// the end. The depth it is left open at (0: closed).</summary>
        internal int SkipBlockComment(int nDepth)
        {
            while (_nPos < _stText.Length)
            {
                if (_stText[_nPos] == '(' && At(_nPos + 1) == '*')
                {
                    nDepth++;
                    _nPos += 2;
                }
                else if (_stText[_nPos] == '*' && At(_nPos + 1) == ')')
                {
                    _nPos += 2;
                    if (--nDepth == 0)
                        return 0;
                }
                else
                    _nPos++;
            }
            return nDepth;
        }

        /// <summary>An identifier, a keyword, a boolean literal (TRUE, FALSE), or a typed literal (INT#5, T#1s, STRING#'a').</summary>
        private TokenType ScanWord()
        {
            int nStart = _nPos;
            while (_nPos < _stText.Length && (char.IsLetterOrDigit(_stText[_nPos]) || _stText[_nPos] == '_'))
                _nPos++;
            string stWord = _stText.Substring(nStart, _nPos - nStart);
            TokenType literal;
            if (At(_nPos) == '#' && LITERAL_PREFIXES.TryGetValue(stWord, out literal))
            {
                _nPos++;
                ScanLiteralBody(literal);
                return literal;
            }
            if (string.Equals(stWord, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(stWord, "FALSE", StringComparison.OrdinalIgnoreCase))
                return TokenType.BOOLEAN;
            if (IsKeyword(stWord) || (IL_OPERATORS.Contains(stWord) || BOX_OPERATORS.Contains(stWord)) && _stText.Trim() == stWord && stWord == stWord.ToUpperInvariant())
                return TokenType.Operator;
            return !AllowMultipleUnderlines && stWord.Contains("__") ? TokenType.Error : TokenType.Identifier;
        }

        private void ScanLiteralBody(TokenType literal)
        {
            switch (literal)
            {
                case TokenType.Char:
                case TokenType.WChar:
                    if (At(_nPos) == '\'' || At(_nPos) == '"')
                        ScanString(At(_nPos));
                    break;
                case TokenType.Integer:
                case TokenType.Real:
                    if (At(_nPos) == '+' || At(_nPos) == '-')
                        _nPos++;
                    if (char.IsDigit(At(_nPos)))
                        ScanNumber();
                    else
                        while (char.IsLetter(At(_nPos)))
                            _nPos++;
                    break;
                default:
                    // Durations (1d2h3m4s5ms, -1.5s), dates (2024-01-31), date and time (2024-01-31-12:00:00.5), times of day.
                    if (At(_nPos) == '-' || At(_nPos) == '+')
                        _nPos++;
                    while (char.IsLetterOrDigit(At(_nPos)) || At(_nPos) == '_' || At(_nPos) == ':'
                        || ((At(_nPos) == '.' || At(_nPos) == '-') && char.IsDigit(At(_nPos + 1))))
                        _nPos++;
                    break;
            }
        }

        /// <summary>123, 1_000, 16#FF, 2#1010, 1.5, 1.0E-3.</summary>
        private TokenType ScanNumber()
        {
            while (char.IsDigit(At(_nPos)) || At(_nPos) == '_')
                _nPos++;
            if (At(_nPos) == '#')
            {
                _nPos++;
                while (Uri.IsHexDigit(At(_nPos)) || At(_nPos) == '_')
                    _nPos++;
                return TokenType.Integer;
            }
            TokenType type = TokenType.Integer;
            if (At(_nPos) == '.' && char.IsDigit(At(_nPos + 1)))
            {
                _nPos++;
                while (char.IsDigit(At(_nPos)) || At(_nPos) == '_')
                    _nPos++;
                type = TokenType.Real;
            }
            if ((At(_nPos) == 'E' || At(_nPos) == 'e')
                && (char.IsDigit(At(_nPos + 1)) || ((At(_nPos + 1) == '+' || At(_nPos + 1) == '-') && char.IsDigit(At(_nPos + 2)))))
            {
                _nPos += 2;
                while (char.IsDigit(At(_nPos)))
                    _nPos++;
                type = TokenType.Real;
            }
            return type;
        }

        /// <summary>A string up to its closing quote; $ escapes the next character. An open string runs to the end.</summary>
        private void ScanString(char cQuote)
        {
            _nPos++;
            while (_nPos < _stText.Length)
            {
                char c = _stText[_nPos++];
                if (c == '$')
                    _nPos++;
                else if (c == cQuote)
                    return;
            }
            _nPos = _stText.Length;
        }
    }
}
