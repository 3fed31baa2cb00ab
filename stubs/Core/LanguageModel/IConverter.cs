// Part of the stand-in for the platform: the language model's converters between values and IEC
// literals (ILanguageModelManager.GetConverterFromIEC/GetConverterToIEC).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>How a converter writes integers: decimal (Decimal, Full) or 16#... (Hexadecimal).</summary>
    public enum DisplayMode
    {
        Decimal,
        Hexadecimal,
        Full,
        /// <summary>Characters as characters (the monitor's display of counters and state bits).</summary>
        Character,
        /// <summary>As Decimal, with strings as single byte strings (part 098).</summary>
        ASCII = Decimal, HEX = Hexadecimal,
        /// <summary>As Decimal (part 062 writes names and numbers of parameters with it).</summary>
        DisplayName = Decimal,
        /// <summary>As Decimal (the display that older versions gave).</summary>
        eCompatible = Decimal,
        /// <summary>The online options' display modes: as the type gives it, hexadecimal.</summary>
        Default = Decimal, Hex = Hexadecimal,
        /// <summary>As Decimal (part 032 reads values of imported DTM parameters with it).</summary>
        Import = Decimal,
        /// <summary>As Decimal, as scripts read values.</summary>
        ExtendedRightJustified = Decimal,
        /// <summary>As Decimal: the stand-in converter gives values as their type gives them.</summary>
        HexOtherwiseOriginal = Decimal,
        /// <summary>As Decimal (the trace editor's, part 143, name).</summary>
        Normal = Decimal,
        /// <summary>As the controller writes it (the data sources, part 005).</summary>
        Plc = Decimal,
        /// <summary>The CANopen bus editor's (part 032) names: as the compiler writes it, for display, as the root language; hexadecimal also for reals.</summary>
        Internal = Decimal, Displayable = Decimal, RootLanguage = Decimal, HEX_FLOAT = Hexadecimal,
        /// <summary>The AS-i editor's (part 028) name of Decimal.</summary>
        DecValue = Decimal,
        /// <summary>The EtherCAT editors' (part 157) names: enumeration values by their visible name, keywords as written; as Decimal.</summary>
        VisibleName = Decimal, Keyword = Decimal,
        /// <summary>The visualization's (part 073) names: as the compiler writes it, the short form; as Decimal.</summary>
        Intern = Decimal, short_ = Decimal,
        /// <summary>Part 022's name: as structured text writes it; as Decimal.</summary>
        DISPLAY_ST = Decimal
    }

    public interface IConverterFromIEC
    {
        /// <summary>
        /// The value of an IEC literal and its type class. Integers, bits and booleans come as the
        /// type's .NET integer (DINT int, UINT ushort, BOOL bool; an untyped integer is DINT, or LINT
        /// or ULINT where it doesn't fit), reals as double (REAL# float), strings as string, TIME as
        /// uint milliseconds, LTIME as ulong nanoseconds, DATE and DT as uint seconds since
        /// 1970-01-01, TOD as uint milliseconds since midnight. A text that is no literal, or a value
        /// out of its type's range, throws a FormatException.
        /// </summary>
        void GetLiteralValue(string stLiteral, ref object value, ref TypeClass typeClass);

        /// <summary>As GetLiteralValue, the value of a number given as double.</summary>
        void GetReal(string stLiteral, ref object value, ref TypeClass typeClass);

        /// <summary>As GetLiteralValue for an integer literal; any other literal throws a FormatException.</summary>
        void GetInteger(string stLiteral, ref object value, ref TypeClass typeClass);

        /// <summary>The value of a BOOL literal (TRUE, FALSE, BOOL#1 ...); any other literal throws a FormatException.</summary>
        bool GetBoolean(string stLiteral);

        /// <summary>The text of a STRING literal ('...', with $ escapes); any other literal throws a FormatException.</summary>
        string GetSingleByteString(string stLiteral);

        /// <summary>The text of a WSTRING literal ("...", with $ escapes); any other literal throws a FormatException.</summary>
        string GetDoubleByteString(string stLiteral);

        /// <summary>The milliseconds of a TIME or LTIME literal (the T# may be left out); any other literal throws a FormatException.</summary>
        long GetDuration(string stLiteral);
    }

    public interface IConverterToIEC
    {
        /// <summary>The IEC literal of the value as the type class gives it (the value in the form GetLiteralValue gives).</summary>
        string GetLiteralText(object value, TypeClass typeClass);

        /// <summary>The value of the type class as a decimal integer (a real value without its fraction).</summary>
        string GetInteger(object value, TypeClass typeClass);

        /// <summary>The IEC literal of the floating point value as the type class (REAL, LREAL) gives it.</summary>
        string GetReal(double dValue, TypeClass typeClass);

        /// <summary>The IEC literal of a BOOL value.</summary>
        string GetBoolean(bool bValue);

        /// <summary>The STRING literal ('...', with $ escapes) of the text.</summary>
        string GetSingleByteString(string stText);

        /// <summary>As GetSingleByteString(stText); without bWithQuotes the escaped text without the quotes.</summary>
        string GetSingleByteString(string stText, bool bWithQuotes);

        /// <summary>The WSTRING literal ("...", with $ escapes) of the text; without bWithQuotes the escaped text without the quotes.</summary>
        string GetDoubleByteString(string stText, bool bWithQuotes);
    }

    public interface IConverterToIEC3 : IConverterToIEC
    {
        string GetBoolean(bool bValue);

        /// <summary>The IEC literal of the floating point value as the type class (REAL, LREAL) gives it.</summary>
        string GetReal(double dValue, TypeClass typeClass);
    }
}
