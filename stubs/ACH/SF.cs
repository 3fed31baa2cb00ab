// Part of the stand-in for the platform: the application composer helpers for extensions (namespace
// ACH): the factory of parser arguments, which splits a text into identifier, operator and literal
// tokens for the composer's value types.
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Composer;

namespace ACH
{
    public static class SF
    {
        public static IParserArgs CreateParserArgs(string stText)
        {
            return new ParserArgs(Tokenize(stText ?? ""));
        }

        private static List<IMToken> Tokenize(string st)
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
                tokens.Add(new Token(type, st.Substring(nStart, i - nStart)));
            }
            tokens.Add(new Token(EMTokenType.Eoi, ""));
            return tokens;
        }

        private class Token : IMToken
        {
            internal Token(EMTokenType type, string stText)
            {
                TokenType = type;
                Text = stText;
            }

            public EMTokenType TokenType { get; private set; }
            public string Text { get; private set; }
        }

        private class ParserArgs : IParserArgs, ITokenStream
        {
            private readonly List<IMToken> m_tokens;
            private int m_nNext;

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
        }
    }
}
