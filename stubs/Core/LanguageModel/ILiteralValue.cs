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

        // The data sources' (part 005) getters: the value and whether the literal has one of the kind.
        bool GetBoolV(out bool bSuccess);
        double GetFloat(out bool bSuccess);
        long GetSignedLong(out bool bSuccess);

        /// <summary>The value of an integral or bit string literal as an int; bSuccess false where it is none or does not fit.</summary>
        int GetInt(out bool bSuccess);
        ulong GetUnsignedLong(out bool bSuccess);
        string GetString(out bool bSuccess);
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
        DecimalLiteral = SignedInteger, HexLiteral = UnsignedInteger, RealLiteral = Float, StringLiteral = String,
        // The data sources' (part 005) spellings.
        literalBool = Bool, literalSigned = SignedInteger, literalUnsigned = UnsignedInteger, literalFloat = Float, literalString = String,
        // Further members the visualization elements (part 064) use.
        // (an integral literal is a signed one, a bit string literal such as 16#FF an unsigned one)
        cUNSIGNED = UnsignedInteger,
        cSTRING = String,
        cINTEGER = SignedInteger,
        cDOUBLE = Float,
        cBOOL = Bool,
        Integral = SignedInteger,
        BitString = UnsignedInteger,
        // Part 073's (web visualization) spellings.
        SIGNED_INT = SignedInteger, UNSIGNED_INT = UnsignedInteger,
        // Part 073's (code generation) spellings.
        // Part 082's spellings.
        Integer = SignedInteger, SIGNED_LONG = SignedInteger, UNSIGNED_LONG = UnsignedInteger,
        Int = SignedInteger, UDInt = UnsignedInteger, Real = Float, RKT_INTEGER = SignedInteger, RKT_BIT = UnsignedInteger,
    }
}
