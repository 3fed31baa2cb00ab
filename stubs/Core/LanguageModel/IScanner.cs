// Part of the stand-in for the platform: the scanner of IEC text, its tokens and the operators
// (keywords) it tells apart.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum TokenType
    {
        EndOfText,
        Operator
    }

    public enum Operator
    {
        UnknownOrEmpty,
        PROGRAM,
        FUNCTION_BLOCK,
        FUNCTION,
        TYPE,
        STRUCT,
        ENUM
    }

    public interface IToken
    {
        TokenType Type { get; }
    }

    public interface IScanner
    {
        /// <summary>Reads the next token into token and gives its type (EndOfText at the end).</summary>
        TokenType GetNext(ref IToken token);

        /// <summary>The operator of an operator token.</summary>
        Operator GetOperator(IToken token);
    }
}
