// Part of the stand-in for the platform: the language model's classes of data types.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>
    /// The class of a data type. The parts name the classes in several spellings; the further
    /// spellings are aliases of the first names (same value). Stored with objects (the recipes of part
    /// 106), hence its TypeGuid.
    /// </summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{BB356EA8-C0C2-4912-AAA4-44D101FD6515}")]
    public enum TypeClass
    {
        Bool = 0,
        Bit = 1,
        Byte = 2,
        Word = 3,
        DWord = 4,
        LWord = 5,
        SInt = 6,
        Int = 7,
        DInt = 8,
        LInt = 9,
        USInt = 10,
        UInt = 11,
        UDInt = 12,
        ULInt = 13,
        Real = 14,
        LReal = 15,
        String = 16,
        WString = 17,
        Time = 18,
        Date = 19,
        DateAndTime = 20,
        TimeOfDay = 21,
        Pointer = 22,
        Reference = 23,
        Subrange = 24,
        Enum = 25,
        Array = 26,
        ParamsList = 27,
        Userdef = 28,
        Namespace = 29,
        Void = 30,
        LTime = 31,
        Bitstring = 32,
        Any = 33,
        None = 34,
        /// <summary>Not a type of its own: the class of the operand that the caller takes it from.</summary>
        DEFAULTCLASS = 35,
        /// <summary>A single byte character (a value in a device scan reply).</summary>
        CHAR = 36,
        /// <summary>A property (its accessors' value).</summary>
        Property = 37,

        // Further spellings used by the parts.
        UserDef = Userdef, BTL_DWORD = DWord, BTL_LWORD = LWord, BTL_DINT = DInt, BTL_LINT = LInt, BTL_UDINT = UDInt, BTL_ULINT = ULInt,
        BTL_TIME = Time, BTL_LTIME = LTime, BTL_REAL = Real, BTL_LREAL = LReal,
        BOOL = Bool, BIT = Bit, BYTE = Byte, WORD = Word, DWORD = DWord, LWORD = LWord,
        SINT = SInt, INT = Int, DINT = DInt, LINT = LInt, USINT = USInt, UINT = UInt, UDINT = UDInt, ULINT = ULInt,
        REAL = Real, LREAL = LReal, STRING = String, WSTRING = WString, TIME = Time, LTIME = LTime, DATE = Date,
        SubRange = Subrange, DT = DateAndTime, DATE_AND_TIME = DateAndTime, TOD = TimeOfDay, POINTER = Pointer, REFERENCE = Reference,
        ENUM = Enum, ARRAY = Array, VOID = Void, NONE = None, ANY = Any,
        Dword = DWord, Lword = LWord, UDint = UDInt, BitString = Bitstring,
        T_BOOL = Bool, T_BIT = Bit, T_BYTE = Byte, T_WORD = Word, T_DWORD = DWord, T_LWORD = LWord,
        T_SINT = SInt, T_INT = Int, T_DINT = DInt, T_LINT = LInt, T_USINT = USInt, T_UINT = UInt, T_UDINT = UDInt, T_ULINT = ULInt,
        T_REAL = Real, T_LREAL = LReal, T_STRING = String, T_WSTRING = WString, T_TIME = Time, T_LTIME = LTime,
        DATEANDTIME = DateAndTime, TIMEOFDAY = TimeOfDay,
        Lreal = LReal, BOOL8 = Bool, TYPE_DINT = DInt, TYPE_DWORD = DWord, TYPE_POINTER = Pointer, TYPE_REFERENCE = Reference,
        TYPE_USERDEF = Userdef, LTYPE = DInt, DXX = DInt, PXX = Pointer,
        T_DATE = Date, T_DATEANDTIME = DateAndTime, T_TIMEOFDAY = TimeOfDay, T_REFERENCE = Reference, T_ENUM = Enum,
        Double = LReal,
        U_DINT = UDInt,
        SINT8 = SInt, SINT16 = Int, SINT32 = DInt, UINT8 = USInt, UINT16 = UInt, UINT32 = UDInt, REAL32 = Real, REAL64 = LReal,
        eDWORD = DWord, eLWORD = LWord, eREAL = Real, eLREAL = LReal, eREFERENCE = Reference,
        T_BAD = bad, T_DT = DateAndTime, T_TOD = TimeOfDay, T_POINTER = Pointer, T_SUBRANGE = Subrange, T_ARRAY = Array, T_USERDEF = Userdef, T_VOID = Void,
        CLASS_BYTE = Byte, CLASS_PTR = Pointer, ANY_BIT = Bit, Discrete = Bit, UnknownType = None, bad = None,
        INT32 = DInt, TcInt64 = LInt, TcLTime = LTime, TcReal32 = Real, TcReal64 = LReal, TcString = String, TcTime = Time,
        TcUlint = ULInt, TcUint64 = LWord, TcWstring = WString, UNKNOWN = None, TcNotAValue = None,
        tcBIT = Bit, tcBOOL = Bool, tcBYTE = Byte, tcWORD = Word, tcDWORD = DWord, tcSINT = SInt, tcINT = Int, tcDINT = DInt,
        tcUSINT = USInt, tcUINT = UInt, tcUDINT = UDInt, tcDATE = Date, tcDT = DateAndTime, tcTOD = TimeOfDay, tcTIME = Time,
        tcENUM = Enum, tcREFERENCE = Reference,
        TYPE_CLASS_UINT_HEX = UInt, TYPE_CLASS_USINTEGER_HEX = UDInt, t_uint32 = UDInt, t_uint8 = USInt,
        c_real = Real, c_lreal = LReal, c_dword = DWord, c_null = None, T_CONST = None,
        Reserved_30 = Void,
        UInt16 = UInt, UInt32 = UDInt, UInt64 = ULInt, LDT = LInt,
        Dint = DInt, Sint = SInt, Usint = USInt, Uint = UInt, Udint = UDInt, Lint = LInt, Ulint = ULInt,
        Ltime = LTime, Wstring = WString, TIME_OF_DAY = TimeOfDay,
        // Classes that the MIPS back end names beside the elementary ones (it converts them as 32 bit values).
        WChar = 37, BCD = 38, UIntBCD = 39, StringPtr = 40, UniPtr = 41, Int32 = 42,
        // The spellings of the POU objects' signature dumper.
        _ARRAY = Array, _POINTER = Pointer, _USERDEFINED = Userdef, _REFERENCE = Reference,
        // Further spellings used by the online manager; a structure is a user-defined type (133 writes DT_STRUCT as TYPE_USERDEF).
        Struct = Userdef, STRUCT = Struct, Strukt = Struct, BoolType = Bool, POINTER_TO = Pointer, cString = String, cWString = WString,
        // The input assistant's classes: a union, the elementary (IEC) types as a group, and the POU kinds of an instance's type.
        Union = 44, TypIec = 45, FunctionBlock = 46, Program = 47,
        PLC_BLK_USERDEF = Userdef, UserDefined = Userdef, TypPou = Userdef, TypArray = Array,
        // The class of an event variable (the events that a task is triggered by).
        Event = 48, EVENT = Event,
        /// <summary>The class of a function block's instance (part 111 names it): a user-defined type.</summary>
        FB = Userdef,
        TC_NONE = None, TC_FLOAT = Real, TC_REAL = Real,
        /// <summary>The CAM editor's name of REAL.</summary>
        Float = Real,
        /// <summary>PLCopenXML's (part 002) name of a subrange.</summary>
        SUBRANGE = Subrange,
        /// <summary>The recipe manager's (part 106) groups of classes: any integer, any real, elementary data
        /// (strings, instances); a class that is not known yet, and the class of an unresolved reference.</summary>
        AnyInt = 49, AnyReal = 50, ClassElementaryData = 51, T_UNKNOWN = None, Error = 52,
        // The symbol configuration's (part 133) spellings; the length of an array given by a variable and an EtherCAT address
        // are classes of their own (of a base type).
        DT_BIT = Bit, DT_BOOL = Bool, DT_BYTE = Byte, DT_WORD = Word, DT_DWORD = DWord, DT_LWORD = LWord,
        DT_SINT = SInt, DT_INT = Int, DT_DINT = DInt, DT_LINT = LInt, DT_USINT = USInt, DT_UINT = UInt, DT_UDINT = UDInt, DT_ULINT = ULInt,
        DT_REAL = Real, DT_LREAL = LReal, DT_TIME = Time, DT_DATE = Date, DT_LTIME = LTime, DT_STRING = String, DT_WSTRING = WString,
        DT_DATE_AND_TIME = DateAndTime, DT_TOD = TimeOfDay, DT_STRUCT = Struct, DT_REFERENCE = Reference, DT_POINTER = Pointer,
        T_STRUCT = Struct, TypeReference = Reference, DT_ARRAY_LENGTH = 53, EtherCAT_Address = 54,
        // The trace editor's (part 143) spellings; an 8 bit BOOL of the trace manager and the group of all
        // numbers are classes of their own.
        tBool = Bool, tBit = Bit, tBool8 = 55, tString = String, tWString = WString, tArray = Array, tParamsList = ParamsList,
        tUserdef = Userdef, tNamespaceRef = Namespace, tDataAndTime = DateAndTime, tTimeOfDay = TimeOfDay,
        T_PROPERTY = Property, TYPE_CLASS_BOOL = Bool, ANY_INT = AnyInt, ANY_NUM = 56,
        // The CANopen device editor's (part 098) spellings; ERROR is no type.
        INT8 = SInt, INT16 = Int, INT64 = LInt, UINT64 = ULInt, USERDEF = Userdef, ERROR = None,
        // The J1939 editor's (part 062): no class yet, the byte of an address, the 64 bits of a name.
        unknown = None, ARR_DIMENSIONS = None, T_FSINT = USInt, T_MAXBIT = ULInt,
        // The data sources' (part 005) spellings: a POU as an item of a selection and the end of the classes.
        Structure = Struct, Enumeration = Enum, IecRef = Reference, LITSPEC_WSTRING = WString, POUItem = 57, MAX_ENUM = 58,
        // The CANopen bus editor's (part 032) spellings: a class not known yet; integers as a group (in DINT, UDINT);
        // the older *_TYPE names; an integer shown in hexadecimal (as a DWORD), any integer.
        Unknown = None, Integer = DInt, UnsignedInteger = UDInt, DINT_TYPE = DInt, INT_TYPE = Int, REAL_TYPE = Real, STRING_TYPE = String,
        T_HEX = DWord, T_ANYINT = AnyInt,
        // The alarm objects' (part 084) spelling of a structure.
        XSTRUCT = Struct,
        // The AS-i editor's (part 028) spellings.
        TYPECLASS_ANY = Any, TYPECLASS_STRING = String, TYPECLASS_BOOL = Bool,
        // Further members the visualization elements (part 064) use.
        NULL = 59,
        T_BITCONST = 60,
        ReferenceTo = 61,
        GENERIC_VARIABLE = 62,
        GENERIC_REFERENCE = 63,
        GENERIC_OBSERVER = 64,
        // Part 073's (visualization code generation) spellings.
        Any_num = ANY_NUM, Date_And_Time = DateAndTime, Time_Of_Day = TimeOfDay, TYPE_UDINT = UDInt,
        // Part 022's (generated visualization) spellings; the groups of dates and bit strings, the class of a
        // visualization parameter of a complex type.
        AnyNum = ANY_NUM, AnyDate = 65, AnyBit = 66, Type_All = Any, TypeNone = None, USint = USInt, VisuComplexParameter = 67,
    }
}
