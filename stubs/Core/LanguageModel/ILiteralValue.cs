// Part of the stand-in for the platform: the value of a literal.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ILiteralValue
    {
        KindOfLiteral KindOf { get; }
        bool Bool { get; }
        long SignedLong { get; }
        ulong UnsignedLong { get; }
        double Float { get; }
        string String { get; }
    }

    /// <summary>The kinds of literal values. The further spellings are aliases of the first names.</summary>
    public enum KindOfLiteral
    {
        Bool,
        SignedInteger,
        UnsignedInteger,
        Float,
        String,
        TimeLiteral,

        Boolean = Bool, eBool = Bool,
        Signed = SignedInteger, eSigned = SignedInteger,
        Unsigned = UnsignedInteger, eUnsigned = UnsignedInteger, AnyUnsigned = UnsignedInteger,
        eFloat = Float,
        Long = SignedInteger, ULong = UnsignedInteger,
        BOOL = Bool, SIGNED = SignedInteger, UNSIGNED = UnsignedInteger, FLOAT = Float, STRING = String,
        DecimalLiteral = SignedInteger, HexLiteral = UnsignedInteger, RealLiteral = Float, StringLiteral = String
    }
}
