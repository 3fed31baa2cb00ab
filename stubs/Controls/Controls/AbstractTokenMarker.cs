// Part of the stand-in for the platform: the token marker of the syntax editor SynEdControl for
// IEC 61131-3 text (structured text and declarations). It splits a line into the kinds of token
// that have a syntax style; a derived marker may add boxes after identifiers (and after an array element's index).
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public abstract class AbstractTokenMarker
    {
        public const int BOOLEAN = 2;
        public const int DATE = 3;
        public const int DATE_AND_TIME = 4;
        public const int DURATION = 5;
        public const int TIME_OF_DAY = 6;
        public const int DOUBLE_BYTE_STRING = 7;
        public const int SINGLE_BYTE_STRING = 8;
        public const int INTEGER = 9;
        public const int REAL = 10;
        public const int COMMENT = 11;
        public const int DOC_COMMENT = 12;
        public const int PRAGMA = 13;
        public const int DIRECT_VARIABLE = 14;
        public const int IDENTIFIER = 15;
        public const int OPERATOR = 16;
        public const int KEYWORD = 17;
        public const int ERROR = 18;

        private const int STATE_NORMAL = 0;
        private const int STATE_COMMENT = 1;
        private const int STATE_C_COMMENT = 2;
        private const int STATE_PRAGMA = 3;

        private static readonly HashSet<string> KEYWORDS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "IF", "THEN", "ELSIF", "ELSE", "END_IF", "CASE", "OF", "END_CASE", "FOR", "TO", "BY", "DO", "END_FOR",
            "WHILE", "END_WHILE", "REPEAT", "UNTIL", "END_REPEAT", "EXIT", "CONTINUE", "RETURN", "JMP",
            "VAR", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_GLOBAL", "VAR_EXTERNAL", "VAR_TEMP", "VAR_STAT",
            "VAR_INST", "VAR_CONFIG", "VAR_ACCESS", "END_VAR", "CONSTANT", "RETAIN", "PERSISTENT", "AT",
            "PROGRAM", "END_PROGRAM", "FUNCTION", "END_FUNCTION", "FUNCTION_BLOCK", "END_FUNCTION_BLOCK",
            "METHOD", "END_METHOD", "PROPERTY", "END_PROPERTY", "ACTION", "END_ACTION", "INTERFACE", "END_INTERFACE",
            "TYPE", "END_TYPE", "STRUCT", "END_STRUCT", "UNION", "END_UNION", "ARRAY", "POINTER", "REFERENCE",
            "EXTENDS", "IMPLEMENTS", "THIS", "SUPER", "ABSTRACT", "FINAL", "PUBLIC", "PRIVATE", "PROTECTED", "INTERNAL",
            "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "USINT", "INT", "UINT", "DINT", "UDINT", "LINT", "ULINT",
            "REAL", "LREAL", "STRING", "WSTRING", "TIME", "LTIME", "DATE", "TIME_OF_DAY", "TOD", "DATE_AND_TIME", "DT",
            "ANY", "ANY_NUM", "ANY_INT", "ANY_REAL", "ANY_BIT", "ANY_STRING", "ANY_DATE", "__NEW", "__DELETE", "__QUERYINTERFACE"
        };

        private static readonly HashSet<string> OPERATOR_WORDS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AND", "OR", "XOR", "NOT", "MOD", "AND_THEN", "OR_ELSE", "ADR", "SIZEOF", "BITADR", "REF", "INDEXOF"
        };

        /// <summary>The tokens of a line; nState carries what is open at the line end (a comment, a pragma) to the next line.</summary>
        public virtual Token MarkTokens(string stLine, int nLine, ref int nState)
        {
            List<Chunk> chunks = new List<Chunk>();
            int i = 0;
            while (i < stLine.Length)
            {
                int nStart = i;
                int nId;
                char c = stLine[i];
                if (nState == STATE_COMMENT || nState == STATE_C_COMMENT)
                {
                    string stEnd = nState == STATE_COMMENT ? "*)" : "*/";
                    int nEnd = stLine.IndexOf(stEnd, i, StringComparison.Ordinal);
                    i = nEnd < 0 ? stLine.Length : nEnd + 2;
                    if (nEnd >= 0)
                        nState = STATE_NORMAL;
                    nId = COMMENT;
                }
                else if (nState == STATE_PRAGMA)
                {
                    int nEnd = stLine.IndexOf('}', i);
                    i = nEnd < 0 ? stLine.Length : nEnd + 1;
                    if (nEnd >= 0)
                        nState = STATE_NORMAL;
                    nId = PRAGMA;
                }
                else if (char.IsWhiteSpace(c))
                {
                    while (i < stLine.Length && char.IsWhiteSpace(stLine[i]))
                        i++;
                    nId = Token.WHITESPACE;
                }
                else if (string.CompareOrdinal(stLine, i, "//", 0, 2) == 0)
                {
                    nId = string.CompareOrdinal(stLine, i, "///", 0, 3) == 0 ? DOC_COMMENT : COMMENT;
                    i = stLine.Length;
                }
                else if (string.CompareOrdinal(stLine, i, "(*", 0, 2) == 0 || string.CompareOrdinal(stLine, i, "/*", 0, 2) == 0)
                {
                    int nEnd = stLine.IndexOf(c == '(' ? "*)" : "*/", i + 2, StringComparison.Ordinal);
                    nState = nEnd >= 0 ? STATE_NORMAL : c == '(' ? STATE_COMMENT : STATE_C_COMMENT;
                    i = nEnd < 0 ? stLine.Length : nEnd + 2;
                    nId = COMMENT;
                }
                else if (c == '{')
                {
                    int nEnd = stLine.IndexOf('}', i + 1);
                    nState = nEnd >= 0 ? STATE_NORMAL : STATE_PRAGMA;
                    i = nEnd < 0 ? stLine.Length : nEnd + 1;
                    nId = PRAGMA;
                }
                else if (c == '\'' || c == '"')
                {
                    i++;
                    while (i < stLine.Length && stLine[i] != c)
                        i += stLine[i] == '$' ? 2 : 1;
                    i = Math.Min(i + 1, stLine.Length);
                    nId = c == '\'' ? SINGLE_BYTE_STRING : DOUBLE_BYTE_STRING;
                }
                else if (c == '%')
                {
                    i++;
                    while (i < stLine.Length && (char.IsLetterOrDigit(stLine[i]) || stLine[i] == '.' || stLine[i] == '*'))
                        i++;
                    nId = DIRECT_VARIABLE;
                }
                else if (char.IsDigit(c))
                {
                    nId = INTEGER;
                    while (i < stLine.Length && (char.IsLetterOrDigit(stLine[i]) || stLine[i] == '_' || stLine[i] == '#'
                        || (stLine[i] == '.' && i + 1 < stLine.Length && char.IsDigit(stLine[i + 1]))
                        || ((stLine[i] == '+' || stLine[i] == '-') && (stLine[i - 1] == 'E' || stLine[i - 1] == 'e') && nId == REAL)))
                    {
                        if (stLine[i] == '.')
                            nId = REAL;
                        i++;
                    }
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < stLine.Length && (char.IsLetterOrDigit(stLine[i]) || stLine[i] == '_'))
                        i++;
                    string stWord = stLine.Substring(nStart, i - nStart);
                    nId = WordKind(stWord);
                    if (i < stLine.Length && stLine[i] == '#')
                    {
                        int nLiteral = LiteralKind(stWord);
                        if (nLiteral != 0)
                        {
                            i++;
                            while (i < stLine.Length && (char.IsLetterOrDigit(stLine[i]) || "_:.-".IndexOf(stLine[i]) >= 0))
                                i++;
                            nId = nLiteral;
                        }
                    }
                }
                else
                {
                    i++;
                    if (i < stLine.Length && (stLine.Substring(nStart, 2) == ":=" || stLine.Substring(nStart, 2) == "=>"
                        || stLine.Substring(nStart, 2) == "<=" || stLine.Substring(nStart, 2) == ">=" || stLine.Substring(nStart, 2) == "<>"))
                        i++;
                    nId = ":=+-*/<>=()[];,.^&#".IndexOf(c) >= 0 ? OPERATOR : ERROR;
                }
                Chunk chunk = new Chunk(nId, nStart, i - nStart);
                if (nId == IDENTIFIER || (nId == OPERATOR && c == ']'))
                    chunk.InlineTextBox = GetInlineTextBox(nLine, nStart, i - nStart);
                chunks.Add(chunk);
            }
            for (int n = 0; n + 1 < chunks.Count; n++)
                chunks[n].Next = chunks[n + 1];
            return chunks.Count > 0 ? chunks[0] : new Chunk(Token.NULL, 0, 0);
        }

        private static int WordKind(string stWord)
        {
            if (string.Equals(stWord, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(stWord, "FALSE", StringComparison.OrdinalIgnoreCase))
                return BOOLEAN;
            if (OPERATOR_WORDS.Contains(stWord))
                return OPERATOR;
            if (KEYWORDS.Contains(stWord))
                return KEYWORD;
            return IDENTIFIER;
        }

        /// <summary>The kind of a typed literal by its prefix (T#1s, D#2020-1-1, ...), or 0.</summary>
        private static int LiteralKind(string stPrefix)
        {
            switch (stPrefix.ToUpperInvariant())
            {
                case "T": case "TIME": case "LT": case "LTIME":
                    return DURATION;
                case "D": case "DATE":
                    return DATE;
                case "DT": case "DATE_AND_TIME":
                    return DATE_AND_TIME;
                case "TOD": case "TIME_OF_DAY":
                    return TIME_OF_DAY;
                default:
                    return 0;
            }
        }

        /// <summary>The box drawn after an identifier (or the bracket that closes an index) of the line (nOffset from the
        /// line start), or null.</summary>
        protected virtual IInlineTextBox GetInlineTextBox(int nLine, int nOffset, int nLength)
        {
            return null;
        }
    }
}
