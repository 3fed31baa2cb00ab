// Part of the stand-in for the platform: the scanner of IEC text, its tokens and the operators
// (keywords, and the operators of expressions) it tells apart.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum TokenType
    {
        EndOfText, NoToken = EndOfText,
        /// <summary>A keyword or the symbol of an operator or punctuation.</summary>
        Operator,
        Identifier,
        /// <summary>The visualization elements' (part 064) spelling.</summary>
        eIDENTIFIER = Identifier,
        /// <summary>Literals: integer (also typed, based, boolean), real, 'string', "wstring", T#/LTIME#, D#, DT#, TOD#.</summary>
        Integer,
        Real,
        Char,
        WChar,
        Duration,
        Date,
        DateAndTime,
        TimeOfDay,
        /// <summary>Only where the scanner was asked for them.</summary>
        Comment,
        Whitespace,
        Pragma,
        /// <summary>For Match only: an identifier that may name a POU (no keyword).</summary>
        POUName,

        /// <summary>A line break; only where the scanner is verbose.</summary>
        NewLine,
        /// <summary>A direct address (%IX0.0, %MW4).</summary>
        LocationOrDirectVariable,
        /// <summary>The EtherCAT editors' (part 157) name.</summary>
        DirectVariable = LocationOrDirectVariable,
        /// <summary>An address left open for the configuration (%I*, %Q*).</summary>
        Location,
        /// <summary>Text that is no token (e.g. an identifier with several underlines in a row).</summary>
        Error,
        /// <summary>The kinds of token that the IEC text editor prints apart (TRUE/FALSE, /// comments,
        /// LTIME# literals); the stand-in scanners give BOOLEAN, Comment and Duration for them.</summary>
        BOOLEAN,
        DOC_COMMENT,
        LTIME,
        /// <summary>For Match only: an identifier (the trace object's name).</summary>
        TEXT = Identifier,

        // Further spellings used by the parts. None: a line ends with no token open (line scanner).
        KeyWord = Operator, Keyword = Operator, EOF = EndOfText, TOKEN_EOF = EndOfText, T_DURATION_CONST = Duration,
        POUOPERATOR = Operator, OPERATOR = Operator, EXT = EndOfText, Eos = EndOfText, K_Identifier = Identifier, None = EndOfText,
        Letter = Identifier,
        Time = Duration, LTime = Duration, EOS = EndOfText, Id = Identifier, Symbol = Identifier,
        COMMENT = Comment, PRAGMA = Pragma, DATE = Date, DATE_AND_TIME = DateAndTime, DIRECT_VARIABLE = LocationOrDirectVariable,
        VARIABLE = Location, DOUBLE_BYTE_STRING = WChar, SINGLE_BYTE_STRING = Char, SGL_STRING = Char, DBL_STRING = WChar, DURATION = Duration, IDENTIFIER = Identifier,
        INTEGER = Integer, KEYWORD = Operator, REAL = Real, TIME_OF_DAY = TimeOfDay, NEW_LINE = NewLine, WHITESPACE = Whitespace, ERROR = Error,
        IntegerType = Integer, RealLiteral = Real, StringLiteral = Char, WStringLiteral = WChar, TimeLiteral = Duration, LTimeLiteral = Duration,
        TimeOfDayLiteral = TimeOfDay, DateAndTimeLiteral = DateAndTime, BoolLiteral = BOOLEAN,
        // The SoftMotion editor's (part 001) spellings of the literals.
        Boolean = BOOLEAN, String = Char, MultilineString = WChar, Bool = BOOLEAN, identifier = Identifier,
        // The network languages' spellings (part 111): the end of the text, literals, the ':=' operator.
        EndOfInput = EndOfText, EndOfStream = EndOfText, NoIdentifier = EndOfText, FloatLiteral = Real, Ident = Identifier,
        IntegerLiteral = Integer, WideStringLiteral = WChar, Assign = Operator, AssignOperator = Operator,
        // PLCopenXML's (part 002) spellings: keywords such as PERSISTENT, operators, SIZEOF, identifiers.
        Attribute = Operator, OperatorToken = Operator, BinaryOperator = Operator, sizeof_t = Operator, ID = Identifier,
        /// <summary>A comma of its own (the SFC qualifier parameters ask for it); the stand-in scanner gives
        /// Operator for it.</summary>
        Comma = 1000,
        /// <summary>The SFC editor's (part 118) names of what follows a transition's or an association's text that is
        /// one identifier: the end of the text.</summary>
        Colon = EndOfText,
        Semicolon = EndOfText,
        // The data sources' (part 005) spellings of the literals.
        CharString = Char, Wide_Char = WChar, Wide_Char_String = WChar, Date_And_Time = DateAndTime, True = BOOLEAN, False = BOOLEAN, BCD = Integer,
        // The CANopen bus editor's (part 032) spellings: TRUE/FALSE, a typed literal (INT#5; the stand-in scanner gives
        // Integer for it, so no token is of this kind but an erroneous one), '[' (an operator), the end of the text.
        BinLit = BOOLEAN, DatatypeLiteral = Error, LSQBracket = Operator, EOT = EndOfText,
        // The alarm objects' (part 084) spellings: no token read yet; the message placeholders (<name>), which the
        // stand-in scanner gives as no token of their own.
        Unknown = Error, MacroPlaceholder = 1003, PrototypePlaceholder = 1004,
        // The visualization's (part 073) names of the end of the text, a number and an identifier.
        End = EndOfText, Number = Integer, nl_Identifier = Identifier
    }

    /// <summary>The TypeGuid lets the archive store an operator (the call type of a network box).</summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{cf99c103-97c5-4cbd-a1cf-068cfea845cd}")]
    public enum Operator
    {
        UnknownOrEmpty,
        PROGRAM,
        FUNCTION_BLOCK,
        FUNCTION,
        TYPE,
        STRUCT,
        ENUM,

        // The operators of expressions and the further keywords; the code generators also pass their
        // own machine-level operators. Further names in a line are the spellings of the same operator
        // that the parts use.
        EQ, Equal = EQ, EQUAL = EQ, Equals = EQ, CompareEqual = EQ, EQEx = EQ, EqualTo = EQ,
        NE, NotEqual = NE, NOTEQUAL = NE, NEQ = NE, CompareNotEqual = NE, NEEx = NE, NotEqualTo = NE,
        LT, Less = LT, LESS = LT, Lower = LT, CompareLowerThan = LT, LTEx = LT,
        LE, LessEqual = LE, LESSEQUAL = LE, LowerEqual = LE, CompareLowerEqual = LE, LEEx = LE, LessThanOrEqualTo = LE,
        GT, Greater = GT, GREATER = GT, CompareGreaterThan = GT, GTEx = GT,
        GE, GreaterEqual = GE, GREATEREQUAL = GE, CompareGreaterEqual = GE, GEEx = GE, GreaterThanOrEqualTo = GE,
        ADD, Add = ADD, Plus = ADD, PLUS = ADD,
        SUB, Sub = SUB, Subtract = SUB, MINUS = SUB,
        MUL, Mul = MUL, Multiply = MUL, TIMES = MUL,
        DIV, Div = DIV, Divide = DIV, DIVIDE = DIV,
        MOD, Mod = MOD, Modulo = MOD,
        AND, And = AND, BitwiseAnd = AND, and = AND,
        OR, Or = OR, BitwiseOr = OR, or = OR,
        XOR, ExclusiveOr = XOR, BitwiseXor = XOR,
        ANDN, AndNot = ANDN, BitwiseAndNot = ANDN,
        ORN, OrNot = ORN,
        XORN, ExclusiveOrNot = XORN,
        NOT, Not = NOT, BitwiseNegate = NOT,
        NEG, Minus = NEG, negate = NEG,
        SHL, ShiftLeft = SHL, shl = SHL,
        SHR, ShiftRight = SHR, shr = SHR,
        ROL, RotateLeft = ROL, rol = ROL,
        ROR, RotateRight = ROR, ror = ROR,
        MIN, min = MIN,
        MAX, max = MAX,
        ABS, abs = ABS,
        SQRT, sqrt = SQRT,
        LIMIT, limit = LIMIT,
        SEL, Sel = SEL,
        MUX, Mux = MUX,
        EXPT, expt = EXPT,
        EXP, exp = EXP,
        LN, ln = LN,
        LOG, log = LOG,
        SIN, sin = SIN,
        COS, cos = COS,
        TAN, tan = TAN,
        ASIN, arcsin = ASIN,
        ACOS, arccos = ACOS,
        ATAN, arctan = ATAN,
        TRUNC,
        ATAN2,
        HYPOT,
        REM,
        INC,
        DEC,
        MULADD,
        ADDFRAC,
        SUBFRAC,
        MULFRAC,
        DIVFRAC,
        ADR, Address = ADR,
        AddToAddress,
        Dereference,
        Expression,
        Parentheses, Precedence = Parentheses,
        AndThen, ShortCircuitAND = AndThen,
        OrElse, ShortCircuitOR = OrElse,
        TestAndSet,
        AssignConditional,
        Successor,
        Ini,
        TIME, Time = TIME,
        LTIME,
        Tick,
        NextTime,
        GET_TIME,
        GET_LTIME,
        DivideReverse,
        SubtractReverse,
        ModuloReverse,
        MultiplyReverse,
        DivideUnsigned,
        IF,
        THEN,
        ELSE, Else = ELSE,
        ELSIF,
        END_IF,
        WHILE, While = WHILE, WhileDo = WHILE,
        END_WHILE, EndWhile = END_WHILE,
        REPEAT, Repeat = REPEAT,
        UNTIL, Until = UNTIL,
        END_REPEAT, EndRepeat = END_REPEAT,
        FOR, ForTo = FOR,
        TO,
        BY,
        DO,
        END_FOR, EndFor = END_FOR,
        CASE, Case = CASE,
        OF, Of = OF,
        CASE_ELSE,
        END_CASE, EndCase = END_CASE,
        END, End = END,
        EXIT,
        CONTINUE,
        RETURN,
        vbCall,
        ePlusAssign,
        METHOD,
        ACTION,
        PROPERTY,
        FPU_ADD,
        FPU_SUB,
        FPU_MUL,
        FPU_DIV,
        FPU_ABS,
        FPU_SQRT,
        FPU_TRUNC,
        FPU_MIN,
        FPU_MAX,
        FPU_LIMIT,
        FPU_EQ,
        FPU_NE,
        FPU_LT,
        FPU_LE,
        FPU_GT,
        FPU_GE,
        FPU_SIN,
        FPU_COS,
        FPU_TAN,
        FPU_ASIN,
        FPU_ACOS,
        FPU_ATAN,
        FPU_EXP,
        FPU_EXPT,
        FPU_LN,
        FPU_LOG,
        CMP_EQ,
        CMP_NE,
        CMP_LT,
        CMP_LE,
        CMP_GT,
        CMP_GE,
        EQ_,
        NE_,
        LT_,
        LE_,
        GT_,
        GE_,
        EQ_ASSIGN,
        NE_ASSIGN,
        LT_ASSIGN,
        LE_ASSIGN,
        GT_ASSIGN,
        GE_ASSIGN,
        IFEQUAL,
        IFNOTEQUAL,
        IFLESS,
        IFLESSEQUAL,
        IFGREATER,
        IFGREATEREQUAL,
        ADD_WITH_CARRY,
        SUB_WITH_CARRY,
        MUL_WITH_CARRY,
        DIV_WITH_CARRY,
        AND_WITH_CARRY, AND_C = AND_WITH_CARRY,
        OR_WITH_CARRY, OR_C = OR_WITH_CARRY,
        XOR_WITH_CARRY, XOR_C = XOR_WITH_CARRY,
        ADD_COND,
        SUB_RET,
        MUL_COND,
        DIV_COND,
        cadd,
        csub,
        cmul,
        cdiv,
        cmod,
        ceq,
        cne,
        clt,
        cle,
        cgt,
        cge,
        bcadd,
        bcsub,
        bcmul,
        bcdiv,
        bceq,
        bcne,
        bclt,
        bcle,
        bcgt,
        bcge,
        /// <summary>The type of an expression (its own operator, no code).</summary>
        @typeof,
        // Operators of the RX back end: checked arithmetic, bitwise forms beside the boolean ones,
        // comparisons that leave their result in a register, and its own jump sizes.
        AddWithCheck,
        SubWithCheck,
        MulWithCheck,
        DivWithCheck,
        BAnd,
        BOr,
        BXor,
        BNeg,
        EQWithCompare,
        NotEQWithCompare,
        LTWithCompare,
        LTOETWithCompare,
        GTWithCompare,
        GTOETWithCompare,
        Relocate,
        datetime_to_time,
        ShortJump,
        LongJump,
        ShortJSR,
        LongJSR,
        // Operators of the Cortex-M3 back end that its switches tell apart from the plain ones.
        AddEx, SubEx, MulEx, DivEx, EqEx, NeEx, LtEx, LeEx, GtEx, GeEx,
        AddUnsigned, SubUnsigned, MulUnsigned,
        Assign_Add, Assign_Sub, Assign_Mul, Assign_Div,
        BinaryAnd, BinaryOr, BinaryXor, BoolAnd, BoolOr, BoolXor, LAnd, LOr, LXor, COMPLEMENT, Neg,
        Cmp_Equal, Cmp_Equal_Not, Cmp_Less, Cmp_Less_Equal, Cmp_Greater, Cmp_Greater_Equal,
        Compare_Eq, Compare_Ne, Compare_Lt, Compare_Le, Compare_Gt, Compare_Ge,
        EQ2, NE2, LT2, LE2, GT2, GE2,
        SelE, SelNE, SelL, SelLE, SelG, SelGE,
        ADR_MATR_ELEMENT_OP, INITIAL_Op, Lea, MULTX, SUBTX, OVERLAPADD, CalcTaskTime, Call, FunctionCall, Swap,
        // Operators of the PowerPC and MIPS back ends. Beside each arithmetic and bitwise operator they
        // handle a second form of it in the same way (ADD_ASSIGN ... XOR_ASSIGN, and the comparisons
        // CMP_EQ ... CMP_GE); their pointer increment, time base read and bit address operators.
        ADD_ASSIGN,
        SUB_ASSIGN,
        MUL_ASSIGN,
        DIV_ASSIGN,
        AND_ASSIGN,
        OR_ASSIGN,
        XOR_ASSIGN,
        /// <summary>Adds to the 32 bit value kept in the two halfwords at the address (offsets 2 and 6, or 0 and 4).</summary>
        IncrementPointer,
        ReadTimeBase,
        HighWord,
        MOVE,
        MOVEREF,
        SIZEOF,
        INDEXOF,
        BITADR,
        // Operators of the TriCore back end that its switches tell apart from the plain ones: the
        // second forms of the arithmetic, the comparisons it sets registers on, array bound checks,
        // boolean and bit forms of the logic operators, and its own pointer and word operations.
        AddChangeOp1, SubChangeOp1, MulChangeOp1, DivChangeOp1,
        InPlaceAddition, InPlaceSubtraction, InPlaceMultiplication, InPlaceDivision,
        Load_equal, Load_notEqual, Same, NotSame, Smaller, Larger, NotSmaller, NotLarger, In, NotIn,
        CheckBoundsEQ, CheckBoundsNE, CheckBoundsLT, CheckBoundsLE, CheckBoundsGT, CheckBoundsGE,
        And_bit, And_bool, Or_bit, Or_bool, Xor_bit, Xor_bool, Not_bit,
        LoadFalse, Byte2WordCast, AddLow,
        // Operators of the SH back end that its switches tell apart from the plain ones: the logical
        // negation (beside the bitwise NOT) and a second form of LTIME.
        BoolNot, LTime2,
        // Operators of the C166 back end that its switches tell apart from the plain ones: the symbol
        // and boolean forms of the logic operators, the second form of MUL, and the string comparisons.
        XorSymbol, BoolxAndxBool, BoolxOrxBool, Times,
        StringEqual, StringNotEqual, StringLessThan, StringLessEqual, StringGreaterThan, StringGreaterEqual,
        // Operators of the C28x back end that its switches tell apart from the plain ones: the
        // comparisons with exchanged operands, unary plus and cast, its atomic add, the negation of
        // the accumulator, memset, the long time stamp, the jump (its text names labels) and the POU
        // type of a class, which is the TYPE keyword's operator (077 takes it as a declaration's keyword before its name).
        EqualReverse, NotEqualReverse, LessReverse, LessEqualReverse, GreaterReverse, GreaterEqualReverse,
        UnaryPlus, Cast, XADD, AccNot, MEMSET, GetLTimeStamp, Jump, Class = TYPE,
        // Keywords of declarations: the interface kind, the access specifiers and the variable sections.
        INTERFACE = Jump + 2, TRANSITION, PUBLIC, INTERNAL, PROTECTED, PRIVATE,
        VAR, VAR_INPUT, VAR_OUTPUT, VAR_IN_OUT, END_VAR,
        // An operator of the xPIC back end that its switches tell apart from the plain one: the second
        // form of MOD.
        Mod2,
        // Further keywords of declarations (POU headers, VAR blocks, TYPE) and the punctuation that the
        // parser reads; a keyword's operator has the keyword's name.
        NAMESPACE, END_STRUCT, END_TYPE, UNION, END_UNION, EXTENDS, IMPLEMENTS, VAR_GLOBAL, VAR_EXTERNAL, VAR_TEMP,
        VAR_STAT, VAR_INST, VAR_CONFIG, VAR_ACCESS, CONSTANT, RETAIN, PERSISTENT, AT, ABSTRACT, FINAL, ARRAY, POINTER,
        REFERENCE, REF_TO, COLON, COMMA, SEMICOLON, ASSIGN, LEFT_PAREN, RIGHT_PAREN, LEFT_BRACKET, RIGHT_BRACKET, DOT,
        CARET, OUTPUT_ASSIGN, RANGE,
        // Keywords that the input assistant filters (the further keywords of types and expressions, the
        // pragma-like operators of calls).
        UNICODESTRING, UNICODECHAR, X_POINTERTO, X_ANY, NULL, SUPER, NonStrict, PARAM, PARAMTYPE, T_EN, IS, T_ENO,
        // The elementary data types (the type list of the input assistant names them by their operators); their
        // numbers stay those they had when the POU kind of a variable group had one of its own before them.
        BOOL = T_ENO + 2, BYTE, WORD, DWORD, LWORD, SINT, USINT, INT, UINT, DINT, UDINT, LINT, ULINT, REAL, LREAL, STRING, WSTRING,
        DATE, TIME_OF_DAY, DATE_AND_TIME,
        // The further spellings of the operators above (aliases; they come last, so that no operator
        // counts on from an alias).
        FunctionBlockDeclaration = FUNCTION_BLOCK, FUNCITONBLOCK = FUNCTION_BLOCK, Function = FUNCTION,
        None = UnknownOrEmpty, NONE = UnknownOrEmpty, StructuredType = STRUCT, Xor = XOR, NotEQ = NE, LTOET = LE, GTOET = GE, Min = MIN, Max = MAX, Abs = ABS,
        ShiftL = SHL, ShiftR = SHR, Rol = ROL, Ror = ROR, Trunc = TRUNC, Limit = LIMIT,
        acos = ACOS, asin = ASIN, atan = ATAN, get_time = GET_TIME, get_ltime = GET_LTIME,
        Addition = ADD, Subtraction = SUB, Shl = SHL, Shr = SHR, Eq = EQ, Ne = NE, Lt = LT, Le = LE, Gt = GT, Ge = GE,
        Equal_Not = NE, Less_Equal = LE, Greater_Equal = GE, Sqrt = SQRT, Sin = SIN, Cos = COS, Tan = TAN,
        ASin = ASIN, ACos = ACOS, ATan = ATAN, Exp = EXP, Expt = EXPT, Ln = LN, Log = LOG, GetTIME = GET_TIME, GetLTIME = GET_LTIME,
        SubAssign = SUB_ASSIGN, AddAssign = ADD_ASSIGN, MulAssign = MUL_ASSIGN, DivAssign = DIV_ASSIGN, GreaterOrEqual = GE, LessOrEqual = LE,
        plus = ADD, minus = SUB, mul = MUL, div = DIV, mod = MOD, trunc = TRUNC, Truncate = TRUNC,
        ASTERISK = MUL, SLASH = DIV, T_Power = EXPT, LTime = LTIME, Acos = ACOS, Asin = ASIN, Atan = ATAN,
        bit_and = AND, bit_or = OR, bit_xor = XOR, bit_not = NOT,
        rel_eq = EQ, rel_ne = NE, rel_lt = LT, rel_le = LE, rel_gt = GT, rel_ge = GE,
        none = UnknownOrEmpty, UNKNOWN = UnknownOrEmpty, Nop = UnknownOrEmpty, MsgCtrl = TestAndSet, Increment = IncrementPointer,
        Add_Assign = ADD_ASSIGN, AddFunction = ADD_ASSIGN, plc_arith_plus = ADD_ASSIGN, T_Plus = ADD_ASSIGN,
        SubtractAssign = SUB_ASSIGN, Sub_Assign = SUB_ASSIGN, SubFunction = SUB_ASSIGN, plc_arith_minus = SUB_ASSIGN, T_Minus = SUB_ASSIGN,
        Mul_Assign = MUL_ASSIGN, MulFunction = MUL_ASSIGN, plc_arith_mul = MUL_ASSIGN, T_Mul = MUL_ASSIGN,
        DivFunction = DIV_ASSIGN, plc_arith_div = DIV_ASSIGN, T_Div = DIV_ASSIGN,
        AndAssign = AND_ASSIGN, And_Assign = AND_ASSIGN, log_and = AND_ASSIGN, ANDW = AND_ASSIGN,
        OrAssign = OR_ASSIGN, Or_Assign = OR_ASSIGN, log_or = OR_ASSIGN, ORW = OR_ASSIGN,
        XorAssign = XOR_ASSIGN, Xor_Assign = XOR_ASSIGN, log_xor = XOR_ASSIGN, XORW = XOR_ASSIGN,
        CompareEq = CMP_EQ, CmpEq = CMP_EQ, EqFunction = CMP_EQ, plc_arith_rel_eq = CMP_EQ, Equal2 = CMP_EQ,
        CompareNe = CMP_NE, CmpNe = CMP_NE, NeFunction = CMP_NE, plc_arith_rel_ne = CMP_NE, NotEqual2 = CMP_NE,
        CompareLt = CMP_LT, CmpLt = CMP_LT, LtFunction = CMP_LT, plc_arith_rel_lt = CMP_LT, Less2 = CMP_LT,
        CompareLe = CMP_LE, CmpLe = CMP_LE, LeFunction = CMP_LE, plc_arith_rel_le = CMP_LE, LessEqual2 = CMP_LE,
        CompareGt = CMP_GT, CmpGt = CMP_GT, GtFunction = CMP_GT, plc_arith_rel_gt = CMP_GT, Greater2 = CMP_GT,
        CompareGe = CMP_GE, CmpGe = CMP_GE, GeFunction = CMP_GE, plc_arith_rel_ge = CMP_GE, GreaterEqual2 = CMP_GE,
        // The TriCore back end's spellings.
        Multiplication = MUL, Division = DIV, XOr = XOR, NotLess = GE, NotGreater = LE, Total_sub = SUB,
        Load_lessOrEqual = LT, Load_greaterOrEqual = GE, CmpEqual = CMP_EQ, CmpNotEqual = CMP_NE,
        CmpLess = CMP_LT, CmpLessEqual = CMP_LE, CmpGreater = CMP_GT, CmpGreaterEqual = CMP_GE,
        Left = SHL, Right = SHR, Power = EXPT, CurTime = GET_TIME, CurLTime = GET_LTIME, Ltime = LTIME,
        // The SH back end's spellings.
        Multiplies = MUL, Divides = DIV, Binary_And = AND, Binary_Or = OR, Shiftl = SHL, Shiftr = SHR, Rotl = ROL, Rotr = ROR,
        Add2 = ADD_ASSIGN, Subtract2 = SUB_ASSIGN, Multiplies2 = MUL_ASSIGN, Divides2 = DIV_ASSIGN,
        Binary_And_EQ = AND_ASSIGN, Binary_Or_EQ = OR_ASSIGN, Xor_EQ = XOR_ASSIGN,
        // The Blackfin back end's spellings.
        eq = EQ, noteq = NE, lt = LT, lt_equal = LE, gt = GT, gt_equal = GE,
        boolAND = AND, boolOR = OR, boolXOR = XOR, L_TIME = LTIME, truncate = TRUNC,
        // The C166 back end's spellings (a function block's signature has the POU type BuildMetaClassEx).
        GreaterThan = GT, LessThan = LT, UnaryNot = NOT, BuildMetaClassEx = FUNCTION_BLOCK,
        // The C28x back end's spellings (its CPU takes a reversed operation as the second form).
        PlusReverse = ADD_ASSIGN, MinusReverse = SUB_ASSIGN, DivReverse = DivideReverse,
        Eq_Compare = EqualReverse, Ne_Compare = NotEqualReverse, Lt_Compare = LessReverse,
        Le_Compare = LessEqualReverse, Gt_Compare = GreaterReverse, Ge_Compare = GreaterEqualReverse,
        AND_THEN = AndThen, OR_ELSE = OrElse, Inc = INC, Method = METHOD, Invalid = UnknownOrEmpty,
        GetTimer = GET_TIME, GetLTimer = GET_LTIME,
        // The xPIC back end's spellings.
        Unequal = NE, Minimise = MIN, Maximise = MAX, SizeOf = SIZEOF, ExpT = EXPT, XAdd = XADD,
        ArcTan = ATAN, ArcSin = ASIN, ArcCos = ACOS, TimeOf = TIME, LTimeOf = LTIME, LTimeOf2 = LTime2,
        Sub2 = SUB_ASSIGN, Mul2 = MUL_ASSIGN, Div2 = DIV_ASSIGN, And2 = AND_ASSIGN, Or2 = OR_ASSIGN, Xor2 = XOR_ASSIGN,
        Unequal2 = CMP_NE, LessOrEqual2 = CMP_LE, GreaterThan2 = CMP_GT, GreaterOrEqual2 = CMP_GE,
        // The POU kinds of a declaration header and of a signature (POUType), the access specifiers and the
        // variable sections, as the POU objects spell them. A function block's signature is its declaration;
        // the sub-POU kind with a return value (POU_ACTION) is the method.
        Program = PROGRAM, ProName = PROGRAM, FunctionBlock = FUNCTION_BLOCK, FbName = FUNCTION_BLOCK,
        Declaration = FUNCTION_BLOCK, FunName = FUNCTION, POU_FUNCTION = FUNCTION, Interface = INTERFACE,
        IfName = INTERFACE, Action = ACTION, POU_ACTION = METHOD, Property = PROPERTY, Transition = TRANSITION,
        Public = PUBLIC, Internal = INTERNAL, Protected = PROTECTED, Private = PRIVATE, Undefined = UnknownOrEmpty,
        POUVAR_INPUT = VAR_INPUT, POUVAR_OUTPUT = VAR_OUTPUT, POUVAR_IN_OUT = VAR_IN_OUT, POUVAR_END = END_VAR,
        // The further spellings of the declaration keywords and the punctuation (a property's keyword is
        // also spelled SbLeftParenthesis; the data unit that a DUT EXTENDS is a structure).
        FB = FUNCTION_BLOCK, OP_PROPERTY = PROPERTY, SbLeftParenthesis = PROPERTY, Namespace = NAMESPACE, DataUnit = STRUCT,
        Var = VAR, VarIn = VAR_INPUT, VarOut = VAR_OUTPUT, VarInOut = VAR_IN_OUT, VarGlobal = VAR_GLOBAL,
        VarExternal = VAR_EXTERNAL, TempVar = VAR_TEMP, VarEnd = END_VAR, Constant = CONSTANT, Retain = RETAIN,
        Persistent = PERSISTENT, VarAt = AT, Abstract = ABSTRACT, Unknown = UnknownOrEmpty,
        Struct = STRUCT, VarConfig = VAR_CONFIG, VarAccess = VAR_ACCESS,
        ST_Public = PUBLIC, ReservedPublic = PUBLIC, OP_PROPERTY_PUBLIC = PUBLIC,
        ST_Private = PRIVATE, ReservedPrivate = PRIVATE, OP_PROPERTY_PRIVATE = PRIVATE,
        ST_Protected = PROTECTED, ReservedProtected = PROTECTED, OP_PROPERTY_PROTECTED = PROTECTED,
        ST_Internal = INTERNAL, ReservedInternal = INTERNAL, OP_PROPERTY_INTERNAL = INTERNAL,
        Colon = COLON, OP_COLON = COLON, Comma = COMMA, Semicolon = SEMICOLON, ColonEqual = ASSIGN,
        // The kinds of POU and the address operators that the online manager reads (a global variable list's
        // signature is of the one kind VAR_GLOBAL, whatever name a part gives it).
        Implementation = 10000, GlobalVariableList = VAR_GLOBAL, VariableBlock = GlobalVariableList, OpContents = 10002, OpComponent = 10003, OpArrayRef = 10004,
        OpAddress = ADR, OpDeref = Dereference, OpCall = Call,
        Nothing = UnknownOrEmpty,
        // The input assistant's spellings.
        REFERENCETO = REF_TO, X_POINTER = POINTER, X_ARRAY = ARRAY, CALL = Call, GlobalVarList = GlobalVariableList, Structure = STRUCT,
        // The 64 bit data types that auto declare offers only where the target has them; the kinds of a signature it tells apart.
        BTL_LWORD = 10006, BTL_LINT = 10007, BTL_ULINT = 10008, BTL_LREAL = 10009, BTL_LTIME = LTIME, UserDUT = TYPE, GVAR = GlobalVariableList,
        // The cross reference view's names of the index brackets and the member access, and the kind of
        // POU that a compiler directive is (no object of the stand-in is one).
        Subscript = LEFT_BRACKET, Selection = RIGHT_BRACKET, OpenBrace = LEFT_BRACKET, CloseBrace = RIGHT_BRACKET, QualifiedAccess = DOT, Directive = 10010,
        // The network languages' calls, assignments and IL operators (part 111).
        MethodCall = 10011, MemberCall, New, Name, FBCall, PropAccess, ProgramCall, InstanceCall, Inline, Assignment, OutputAssignment,
        AssignParameter, Set, Reset, JumpIfFalse, Instance, ExternalFunctionCall, Conv, CallEnd, CallAction, CALLCND,
        Return = RETURN, Ret = RETURN, Jmp = Jump, LimitValue = LIMIT, SelectValue = SEL, Empty = UnknownOrEmpty,
        // The library manager editor's kinds of bodies of a signature, and a visualization's output variables.
        FBBody = 10100, MethodBody, ProgramBody, ClassBody, InterfaceBody, Output = VAR_OUTPUT,
        Type = TYPE, Global = GlobalVariableList, EnumType = ENUM, xEnumeration = ENUM,
        // The kinds of signatures that the breakpoints (part 061) pass over or look into.
        sNONE = UnknownOrEmpty, sInamespace = NAMESPACE, sITASK = 10200, sICONFIGURATION, sICASE, sIEXIT, ActionContainer,
        // The unit conversion's (part 011) name of the address operator.
        AddressOf = ADR,
        // PLCopenXML (part 002): the call types of network boxes as its export and import name them,
        // the timing and variable-declaration operators of boxes, the S= and R= assignments.
        Builtin = InstanceCall, FunctionBlockInstance = InstanceCall, FbCall2 = ACTION, Super = 10300, SuperCall = Super,
        POUProgram = PROGRAM, POUFunctionBlock = FUNCTION_BLOCK, POUFunction = FUNCTION, POUAction = ACTION,
        OpInitializedTiming = 10301, OpFidVariableDecl = 10302, BecomesSet = Set, BecomesReset = Reset,
        // The operators of typed expressions (the compile utilities' ParseAndTypifyExpression; part 126
        // writes them): on integers (and other numbers) and on BOOL operands.
        INT_ADD = 10400, INT_SUB, INT_MULT, INT_DIV, INT_MOD, INT_EXPT, INT_LT, INT_GT, INT_LE, INT_GE, INT_EQ, INT_NE,
        INT_AND, INT_OR, INT_XOR, INT_MIN, INT_MAX, INT_ROL, INT_ROR, INT_SHL, INT_SHR,
        BOOL_ADD, BOOL_SUB, BOOL_MULT, BOOL_DIV, BOOL_MOD, BOOL_AND, BOOL_OR, BOOL_XOR, BOOL_EQ, BOOL_NE, BOOL_GE, BOOL_GT, BOOL_LE, BOOL_LT,
        // The symbol configuration's (part 133) kinds of signatures: a union, a program's instance.
        Union = 10500,
        /// <summary>The symbol configuration editor's (part 024) names of the input and output sections.</summary>
        VarInput = VAR_INPUT, VarOutput = VAR_OUTPUT,
        /// <summary>A signature that is an instance of its own (a global variable list's).</summary>
        Program_Instance = VAR_GLOBAL,
        // The data sources' (part 005) names: SIZEOF, the defined() operator, the kinds of POUs, a local offset.
        Sizeof = SIZEOF, DEFINED = 10600, Prog = PROGRAM, PouProgram = PROGRAM, PouFunctionBlock = FUNCTION_BLOCK, CommonFB = FUNCTION_BLOCK, LocalOffset = 10601,
        // Further members the visualization elements (part 064) use.
        VarInput_Const = 10602,
        VarInputOutput = 10603,
        INPUT_CONFIG = 10604,
        VarOutputRetain = 10605,
        VarKeyWord = 10606,
        MULT = 10607,
        Input = 10608,
        InOutDialog = 10609,
        InOut = 10610,
        FUNCTIONBLOCK = FUNCTION_BLOCK,
        ConstVariables = 10612,
        // Further spellings and members the visualization code generation (part 073) uses.
        Equality = EQ, Inequality = NE, NOT_EQUAL = NE, NotEquals = NE, Assign = ASSIGN, BitAnd = AND, BitOr = OR,
        OpLogicalOr = OR, AdrOf = ADR, ADDRESS = ADR, LogNot = BoolNot, LOGICALNOT = BoolNot, Decrement = DEC, Shl1 = SHL,
        TypeOf = @typeof, NoOp = UnknownOrEmpty, GVL = GlobalVariableList, Variable = VAR, Local = VAR, VarLocal = VAR,
        IN_PARAM = Input, IN_OUT_PARAM = InOut, Inout = InOut, InputOutput = InOut, DeclInout = InOut,
        AssignRef = 10613, MultiAssign = 10614, Conditional = 10615, Exists = 10616, ConditionalCompilation = 10617,
        LiteralIdentifier = 10618, VisuInterfaceParameter = 10619, VisuInterfaceParameterInOut = 10620,
        InOutAsPointer = 10621, VariableConst = 10622, VAR_INIT_CONST = 10623, InitDecl = 10624, Ende = 10625,
        // Further spellings and members the element repository (part 122) uses.
        POUMethod = METHOD, POUProperty = PROPERTY, POUStruct = STRUCT, POUFBType = FUNCTION_BLOCK, Enum = ENUM, GlobalVar = VAR_GLOBAL,
        ReturnVar = 10626, Extended = 10627,
        // Further spellings and members the generated visualization (part 022) uses.
        Dereferencing = Dereference, VarTemp = VAR_TEMP, Period = 10628, LBracket = 10629, RBracket = 10630, ArrayIndex = 10631,
    }

    public interface IToken
    {
        TokenType Type { get; }

        /// <summary>Where the token starts in the scanned text.</summary>
        int SourceOffset { get; }

        /// <summary>The generated visualization's (part 022) name of SourceOffset.</summary>
        int PositionOffset { get; }

        /// <summary>The length of the token's text.</summary>
        int Length { get; }

        /// <summary>The line (0 the first) in which the token starts.</summary>
        int SourceLine { get; }

        /// <summary>The position of the token (its offset in the scanned text).</summary>
        long Position { get; }
    }

    /// <summary>
    /// The parts call GetNext in two forms, with ref and with out; one interface can't hold both,
    /// so the out form is here and IScanner extends it.
    /// </summary>
    public interface IScannerBase
    {
        /// <summary>Reads the next token and gives its type (EndOfText at the end).</summary>
        TokenType GetNext(out IToken token);
    }

    public interface IScanner : IScannerBase
    {
        /// <summary>Reads the next token into token and gives its type (EndOfText at the end).</summary>
        TokenType GetNext(ref IToken token);

        /// <summary>The operator of an operator token.</summary>
        Operator GetOperator(IToken token);

        /// <summary>Scans the text from its start.</summary>
        void Initialize(string stText);

        /// <summary>The length of the token of the type that the next token is, -1 where it isn't one (then
        /// the position stays); with bWholeText the text must hold nothing more.</summary>
        int Match(TokenType type, bool bWholeText, out IToken token);

        /// <summary>The parts of a direct variable token (%QB2.3: OutputVar, Byte, 2 and 3); bIncomplete where
        /// the address ends in '*' or has no number.</summary>
        void GetDirectVariable(IToken token, out DirectVariableLocation location, out DirectVariableSize size, out int[] parts, out bool bIncomplete);

        /// <summary>The milliseconds of a duration token; bError where its text can't be read.</summary>
        void GetDuration(IToken token, ref uint unnDuration, ref bool bError);

        /// <summary>The types of a conversion's name (X_TO_Y, also BCD_TO_X and X_TO_BCD) as operators;
        /// they stay as they are where the token is no conversion.</summary>
        void GetConversion(IToken token, ref Operator opOrigType, ref Operator opTargetType);

        /// <summary>The nanoseconds of a duration token (units d, h, m, s, ms, us, ns); bError where its text can't be read.</summary>
        void GetLDuration(IToken token, ref ulong ulnDuration, ref bool bError);

        /// <summary>The value of a real token (TYPE# read); bError where its text can't be read.</summary>
        void GetReal(IToken token, ref double dValue, ref Operator op, ref bool bError);

        /// <summary>The value of an integer token (TYPE#, base# and sign read): its magnitude, and bNegative for a
        /// minus sign; bError where its text can't be read or is too large.</summary>
        void GetInteger(IToken token, ref ulong ulValue, ref bool bNegative, ref Operator op, ref bool bError);

        /// <summary>The value of a boolean literal token (TRUE, FALSE, BOOL#1, BOOL#0).</summary>
        bool GetBoolean(IToken token);

        /// <summary>Whether GetNext gives whitespace tokens.</summary>
        bool IncludeWhitespaces { get; set; }

        /// <summary>The keyword or symbol of the operator (PUBLIC, END_VAR, :=); empty where it has none.</summary>
        string GetOperatorText(Operator op);

        /// <summary>The text of the operator; with bShort the short spelling where it has one (TOD for TIME_OF_DAY).</summary>
        string GetOperatorText(Operator op, bool bShort);

        /// <summary>The elementary data types (BOOL, INT, TIME, ...).</summary>
        Operator[] GetDataTypes();

        /// <summary>The keywords of the language that are no data types.</summary>
        Operator[] GetKeywords(IECLanguage language);

        /// <summary>The operators of the language (arithmetic, comparison, logic).</summary>
        Operator[] GetOperators(IECLanguage language);

        /// <summary>The type conversions (INT_TO_REAL, ...).</summary>
        string[] GetConversionOperators();

        /// <summary>The token's text as it stands in the scanned text.</summary>
        string GetTokenText(IToken token);

        /// <summary>The name of an identifier token.</summary>
        string GetIdentifier(IToken token);

        /// <summary>What a pragma token holds between its braces.</summary>
        string GetPragma(IToken token);

        /// <summary>The value of a 'string' token ($ escapes resolved).</summary>
        string GetSingleByteString(IToken token);

        /// <summary>The value of a "wstring" token ($ escapes resolved, $hhhh a character code).</summary>
        string GetDoubleByteString(IToken token);

        /// <summary>The next token read is this one again.</summary>
        void SetPosition(IToken token);

        /// <summary>Where the next token is read.</summary>
        int SourceOffset { get; }

        /// <summary>Whether identifiers may hold several underlines in a row (implicit variables); else
        /// such a word is an Error token.</summary>
        bool AllowMultipleUnderlines { get; set; }
    }

    public interface IScanner2 : IScanner { }

    public interface IScanner3 : IScanner2
    {
        /// <summary>Whether identifiers may hold letters beyond ASCII.</summary>
        bool SupportUnicodeIdentifiers { get; set; }
    }
}
