// Part of the stand-in for the platform: the application composer helpers for extensions (namespace
// ACH): the factory of parser arguments, which splits a text into identifier, operator and literal
// tokens for the composer's value types.
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace ACH
{
    public static class SF
    {
        public static IParserArgs CreateParserArgs(string stText)
        {
            return new ParserArgs(Tokenize(stText ?? ""));
        }

        /// <summary>The tokens of the text, the last one Eoi.</summary>
        public static List<IMToken> Tokenize(string st)
        {
            List<IMToken> tokens = new List<IMToken>();
            int i = 0;
            while (i < st.Length)
            {
                char c = st[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                int nStart = i;
                EMTokenType type;
                if (char.IsLetter(c) || c == '_')
                {
                    while (i < st.Length && (char.IsLetterOrDigit(st[i]) || st[i] == '_'))
                        i++;
                    type = EMTokenType.Id;
                }
                else if (char.IsDigit(c))
                {
                    while (i < st.Length && (char.IsLetterOrDigit(st[i]) || st[i] == '_' || st[i] == '#' || (st[i] == '.' && i + 1 < st.Length && char.IsDigit(st[i + 1]))))
                        i++;
                    type = EMTokenType.Lit;
                }
                else if (c == '\'' || c == '"')
                {
                    i = st.IndexOf(c, i + 1);
                    i = i < 0 ? st.Length : i + 1;
                    type = EMTokenType.Lit;
                }
                else
                {
                    i += i + 1 < st.Length && (st.Substring(i, 2) == ":=" || st.Substring(i, 2) == "<=" || st.Substring(i, 2) == ">=" || st.Substring(i, 2) == "<>" || st.Substring(i, 2) == "=>") ? 2 : 1;
                    type = EMTokenType.Op;
                }
                tokens.Add(Token.Create(type, st.Substring(nStart, i - nStart), nStart));
            }
            tokens.Add(Token.Create(EMTokenType.Eoi, "", st.Length));
            return tokens;
        }

        private class Token : IMToken, ITokPos
        {
            internal Token(EMTokenType type, string stText, int nOffset)
            {
                TokenType = type;
                Text = stText;
                StartOffset = nOffset;
            }

            /// <summary>The token of the type: identifiers, operators and literals as their kinds.</summary>
            internal static Token Create(EMTokenType type, string stText, int nOffset)
            {
                switch (type)
                {
                    case EMTokenType.Id: return new IdToken(stText, nOffset);
                    case EMTokenType.Op: return new OpToken(stText, nOffset);
                    case EMTokenType.Lit:
                        if (stText.Length > 0 && (stText[0] == '\'' || stText[0] == '"'))
                            return new LitToken(stText, nOffset, stText[0] == '"' ? TypeClass.WString : TypeClass.String,
                                stText.Substring(1, stText.Length > 1 && stText[stText.Length - 1] == stText[0] ? stText.Length - 2 : stText.Length - 1));
                        long lValue;
                        if (long.TryParse(stText, out lValue))
                            return new IntLitToken(stText, nOffset, lValue);
                        return new LitToken(stText, nOffset, TypeClass.AnyReal, stText);
                    default: return new Token(type, stText, nOffset);
                }
            }

            public EMTokenType TokenType { get; private set; }
            public string Text { get; private set; }
            public ITokPos Pos { get { return this; } }
            public int StartOffset { get; private set; }
            /// <summary>The parsed texts are single lines.</summary>
            public int Line { get { return 1; } }
            public int Column { get { return StartOffset + 1; } }
            public int Length { get { return Text.Length; } }
        }

        private class IdToken : Token, IMTokenId
        {
            internal IdToken(string stText, int nOffset) : base(EMTokenType.Id, stText, nOffset) { }
            public string Name { get { return Text; } }
        }

        private class OpToken : Token, IMTokenOp
        {
            internal OpToken(string stText, int nOffset) : base(EMTokenType.Op, stText, nOffset) { }
            public string Operator { get { return Text; } }
        }

        private class LitToken : Token, IMTokenLit
        {
            internal LitToken(string stText, int nOffset, TypeClass cls, object value) : base(EMTokenType.Lit, stText, nOffset)
            {
                Class = cls;
                Value = value;
            }
            public TypeClass Class { get; private set; }
            public object Value { get; private set; }
        }

        private class IntLitToken : LitToken, IMTokenIntLit
        {
            internal IntLitToken(string stText, int nOffset, long lValue) : base(stText, nOffset, TypeClass.AnyInt, lValue) { }
        }

        private class ParserArgs : IParserArgs, ITokenStream
        {
            private readonly List<IMToken> m_tokens;
            private int m_nNext;
            private readonly List<IMsg> m_msgs = new List<IMsg>();

            internal ParserArgs(List<IMToken> tokens)
            {
                m_tokens = tokens;
            }

            public ITokenStream Tokens { get { return this; } }

            public bool HasToken { get { return m_nNext < m_tokens.Count; } }

            public IMToken Peek()
            {
                return m_tokens[m_nNext];
            }

            public void Consume()
            {
                m_nNext++;
            }

            public int CurrentLine { get { return 1; } }

            public int CurrentColumn { get { return HasToken ? m_tokens[m_nNext].Pos.Column : 1; } }

            public IList<IMsg> Messages { get { return m_msgs; } }

            public CreateSourcePos CreateSourcePos { get { return (iLine, iCol, iLen) => new SourcePos(iLine, iCol, iLen); } }
        }

        private class SourcePos : ISourcePos
        {
            internal SourcePos(int iLine, int iCol, int iLen)
            {
                Line = iLine;
                Column = iCol;
                Length = iLen;
            }

            public int Line { get; private set; }
            public int Column { get; private set; }
            public int Length { get; private set; }
        }
    }
}
