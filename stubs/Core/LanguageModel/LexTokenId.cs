// Part of the stand-in for the platform: the lexer's ids of the tokens that a scanner gives, where
// they differ from the plain token types (comments, documentation comments, attribute pragmas).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum LexTokenId
    {
        EOF = TokenType.EndOfText,
        NormalComment = TokenType.Comment,
        Attribute = TokenType.Pragma,
        /// <summary>A documentation comment; the stand-in's scanner gives all comments as Comment.</summary>
        MultiLineComment = 0x100
    }
}
