// Part of the stand-in for the platform: a variable of a signature of the language model.

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public interface IVariable
    {
        string Name { get; }

        /// <summary>The name as it was written.</summary>
        string OrgName { get; }

        IType Type { get; }

        /// <summary>The compiled type as the declaration writes it (before aliases are resolved); null where
        /// the type is not compiled (the stand-in compiles no declarations).</summary>
        ICompiledType OriginalType { get; }

        /// <summary>The direct address (AT %...), null where there is none.</summary>
        object Address { get; }

        /// <summary>The initial value, null where there is none.</summary>
        IExpression Initial { get; }

        bool HasAttribute(string stAttribute);

        string GetAttributeValue(string stAttribute);

        /// <summary>The compiled type of the variable.</summary>
        ICompiledType CompiledType { get; }

        /// <summary>Where the variable lies in its POU's frame or data area.</summary>
        IDataLocation DataLocation { get; }

        /// <summary>The comment written with the declaration, null where there is none.</summary>
        string Comment { get; }

        bool GetFlag(VarFlag flag);

        bool HasFlag(VarFlag flag);

        /// <summary>Where the variable is declared, null where that isn't known.</summary>
        ISourcePosition2 SourcePosition { get; }

        /// <summary>The names of the variable's attributes.</summary>
        string[] Attributes { get; }
    }

    /// <summary>The section a variable is declared in.</summary>
    public enum VarFlag
    {
        INPUT,
        OUTPUT,
        IN_OUT,
        /// <summary>A constant (VAR CONSTANT).</summary>
        IsConstant,
        /// <summary>The declaration gives an initial value.</summary>
        IsValueInited,
        /// <summary>The sections and qualifiers that the IEC text editor's tooltips name.</summary>
        Global,
        Temp,
        Persistent,
        Retain,
        RetainAndPersistent,
        /// <summary>The sections and kinds that the input assistant tells apart.</summary>
        Local, Static, External, Return_Value, ExitVariable, Alias, Enum, File,
        /// <summary>The sections that auto declare tells apart besides.</summary>
        VAR_CONFIG, VAR_ACCESS,
        /// <summary>A variable that the SFC chart declares implicitly (a step or transition flag).</summary>
        AutomatImplicit,
        /// <summary>A value of an enumeration type.</summary>
        IsEnumConstant,
        /// <summary>The section of a global variable list that a structured language model builds (unit conversions, part 011).</summary>
        DUT,
        // Further spellings (last, so that no flag counts on from an alias).
        Input = INPUT, Output = OUTPUT, InOut = IN_OUT, Constant = IsConstant,
        VarInput = INPUT, VarOutput = OUTPUT, VarInOut = IN_OUT, In_Out = IN_OUT,
        VAR_INPUT = INPUT, VAR_OUTPUT = OUTPUT, VAR_IN_OUT = IN_OUT, VAR_GLOBAL = Global, VAR_CONSTANT = IsConstant, CONSTANT = IsConstant,
        VAR_PERSISTENT = Persistent, VAR_RETAIN = Retain, RETURN = Return_Value,
        // The library manager editor's names.
        INOUT = IN_OUT, STATIC = Static, EXTERNAL = External, RETAIN = Retain, PERSISTENT = Persistent,
        VF_INPUT = INPUT, VF_OUTPUT = OUTPUT, VF_INOUT = IN_OUT, VF_CONSTANT = IsConstant, Lib = Global,
        VF_RESERVED = 1000, HF_NODEDIT = 1001,
        // PLCopenXML's (part 002) names of the sections.
        INPUT_OUTPUT = IN_OUT, LOCAL = Local, VAR_TEMP = Temp, GLOBAL = Global, VAR_IN_OUT_TMP = 1002,
        // The symbol configuration's (part 133) names: a variable of a function, an init declaration of a field, the task
        // information, a variable reached from outside the application, a property without an implementation.
        Const = IsConstant, GlobalExternal = External, StaticVar = Static,
        FunctionLocal = 1003, VariableAndFieldinitdecl = 1004, TaskInfo = 1005, ExternalAccess = 1006, NotImplementedProp = 1007,
        /// <summary>A variable that the compiler declares for itself (the trace editor, part 143, leaves them out).</summary>
        COMPILERINTERNAL = 1008,
        // The data sources' (part 005) flags of generated declarations.
        NonSaveable = 1009, StructMemberVar = 1010, VirtualFunctionAble = 1011, TaskSupervisedExternal = 1012, RetainAlways = 1013,
        POUAccess = 1014, MethodLocal = 1015, Literal = 1016, Implicit = 1017, DULocal = 1018, DUExternalLocal = 1019,
        AnonymousUnion = 1020, None = 1021,
        /// <summary>A variable that may be written only in its initialization (the alarm editors', part 099, name).</summary>
        VARFLAG_INITONLY = 1022,
        // Further members the visualization elements (part 064) use.
        UnicodeIdentifier = 1023,
        InputOrInOut = 1024,
        ENUM = 1025,
        /// <summary>A variable declared in a library (the visualization checker, part 073, names it).</summary>
        LIBRARY = 1026,
        /// <summary>The members of a structure (the visualization's code generation, part 073, declares its structures with it).</summary>
        Struct = 1027,
        // Further members the element repository (part 122) reads.
        Extended = 1028,
        EditorGenerated = 1029,
    }

    public interface IVariable2 : IVariable
    {
        bool GetFlag(VarFlag flag);

        void AddAttribute(string stName, string stValue);
    }

    public interface IVariable3 : IVariable2
    {
        /// <summary>The input assignments of an instance's declaration (FB(in := value)), null where there are none.</summary>
        IAssignmentExpression[] InputAssignments { get; }
    }
}
