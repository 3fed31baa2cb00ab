// Part of the stand-in for the platform: the application composer's parser of declaration values: the
// parser arguments (the text as tokens), the value types that parse them (IDefType) and the
// instance path (a.b[1].c) that one of them gives.
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Composer
{
    public enum EMTokenType
    {
        Id,
        Op,
        Lit,
        Eoi,
        IDENTIFIER = Id,
        TT_ID = Id
    }

    /// <summary>Where a token is in the text.</summary>
    public interface ITokPos
    {
        int StartOffset { get; }
        int Line { get; }
        int Column { get; }
        int Length { get; }
    }

    public interface IMTokenId : IMToken
    {
        string Name { get; }
    }

    public interface IMTokenOp : IMToken
    {
        string Operator { get; }
    }

    public interface IMTokenLit : IMToken
    {
        TypeClass Class { get; }
        /// <summary>The literal's value (a string literal: its text without the quotes).</summary>
        object Value { get; }
    }

    public interface IMTokenIntLit : IMTokenLit
    {
    }

    public interface IMToken
    {
        EMTokenType TokenType { get; }
        string Text { get; }
        ITokPos Pos { get; }
    }

    public interface ITokenStream
    {
        bool HasToken { get; }
        IMToken Peek();
        void Consume();
        int CurrentLine { get; }
        int CurrentColumn { get; }
    }

    public interface IParserArgs
    {
        ITokenStream Tokens { get; }
        IList<IMsg> Messages { get; }
        CreateSourcePos CreateSourcePos { get; }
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
