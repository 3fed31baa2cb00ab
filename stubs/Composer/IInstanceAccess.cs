// Part of the stand-in for the platform: the application composer's parser of declaration values: the
// parser arguments (the text as tokens), the value types that parse them (IDefType) and the
// instance path (a.b[1].c) that one of them gives.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Composer
{
    public enum EMTokenType
    {
        Id,
        Op,
        Lit,
        Eoi
    }

    public interface IMToken
    {
        EMTokenType TokenType { get; }
        string Text { get; }
    }

    public interface ITokenStream
    {
        bool HasToken { get; }
        IMToken Peek();
        void Consume();
    }

    public interface IParserArgs
    {
        ITokenStream Tokens { get; }
    }

    /// <summary>A type of declaration value: parses the arguments' tokens into its value.</summary>
    public interface IDefType
    {
        string DisplayName { get; }
        bool Parse(IParserArgs args, out object val);
    }

    /// <summary>An instance path: the names from the first, each with its indices as written ("" for none).</summary>
    public interface IInstanceAccess
    {
        IList<string> Names { get; }
        IList<string> Indices { get; }
    }
}
