// Part of the stand-in for the platform: the application composer helpers for extensions (namespace
// ACH): the factory of value types; the instance path type reads "a.b[1, i].c" up to the end of
// the text.
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Composer;

namespace ACH
{
    public static class TF
    {
        public static IDefType GetDefTypeInstancePath()
        {
            return new InstancePathType();
        }

        private class InstancePathType : IDefType
        {
            public string DisplayName { get { return "instance path"; } }

            public bool Parse(IParserArgs args, out object val)
            {
                val = null;
                List<string> names = new List<string>();
                List<string> indices = new List<string>();
                ITokenStream tokens = args.Tokens;
                while (true)
                {
                    if (!tokens.HasToken || tokens.Peek().TokenType != EMTokenType.Id)
                        return false;
                    names.Add(tokens.Peek().Text);
                    tokens.Consume();
                    StringBuilder sbIndex = new StringBuilder();
                    if (tokens.Peek().TokenType == EMTokenType.Op && tokens.Peek().Text == "[")
                    {
                        tokens.Consume();
                        while (!(tokens.Peek().TokenType == EMTokenType.Op && tokens.Peek().Text == "]"))
                        {
                            if (tokens.Peek().TokenType == EMTokenType.Eoi)
                                return false;
                            sbIndex.Append(tokens.Peek().Text);
                            tokens.Consume();
                        }
                        tokens.Consume();
                    }
                    indices.Add(sbIndex.ToString());
                    if (tokens.Peek().TokenType == EMTokenType.Eoi)
                        break;
                    if (!(tokens.Peek().TokenType == EMTokenType.Op && tokens.Peek().Text == "."))
                        return false;
                    tokens.Consume();
                }
                val = new InstanceAccess(names, indices);
                return true;
            }
        }

        private class InstanceAccess : IInstanceAccess
        {
            internal InstanceAccess(IList<string> names, IList<string> indices)
            {
                Names = names;
                Indices = indices;
            }

            public IList<string> Names { get; private set; }
            public IList<string> Indices { get; private set; }
        }
    }
}
