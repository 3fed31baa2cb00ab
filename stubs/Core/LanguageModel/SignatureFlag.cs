// Part of the stand-in for the platform: the flags of a signature (a POU's or type's declaration).
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    [Flags]
    public enum SignatureFlag : long
    {
        None = 0,
        /// <summary>The POU may be called again while it runs; callers save their scratch registers.</summary>
        ReentranceSafe = 0x01,
        /// <summary>The POU is implemented outside (a C function).</summary>
        External = 0x02,
        /// <summary>The POU is a C++ method; callers keep the register holding its object.</summary>
        eCppMethod = 0x04,
        /// <summary>The declaration is of an enumeration.</summary>
        Enum = 0x08,
        /// <summary>The declaration is of a type alias.</summary>
        Type = 0x10,
        /// <summary>The declaration is of a union.</summary>
        Union = 0x20,
        /// <summary>Code that the compiler inserts implicitly (inlined).</summary>
        InlineImplicit = 0x40,
        /// <summary>The POU is called as system code: the caller saves its registers around the call (C28x).</summary>
        UsesRetAddress = 0x80,
        // The flags that the input assistant reads.
        Alias = 0x100, ControlPoint = 0x200, GeneratedAlwaysFalse = 0x400, Implemented = 0x800, Internal = 0x1000,
        IsParaList = 0x2000, IsTopLevel = 0x4000, Library = 0x8000, Local = 0x10000, MethodIsImplementingInterface = 0x20000,
        MethodIsInherited = 0x40000, Private = 0x80000, PropertyCall = 0x100000, Retain = 0x200000, VarGroup = 0x400000,
        IsEnum = Enum, Enumeration = Enum, TypeEnumeration = Enum, TypeAlias = Type,
        // The library manager editor's names: kinds of signatures, access and the reasons to hide one.
        ENUM = Enum, UNION = Union, ALIAS = Alias, INTERNAL = Internal, PRIVATE = Private,
        STRUCTURE = 0x800000, FINAL = 0x1000000, PROTECTED = 0x2000000, Function = 0x4000000, FunctionBlock = 0x8000000,
        HF_AMETHOD = 0x10000000, HF_APROPERTY = 0x20000000, HF_DATATYPE = 0x40000000, HF_PROPERTY = 0x80000000L,
        HF_NODEDITFB = 0x100000000L, HF_IMETHOD = 0x200000000L, HF_STRUCT = 0x400000000L,
        // The symbol configuration's (part 133) flags: a reference type, a hidden signature, a built-in one.
        Reference = 0x800000000L, Hidden = 0x1000000000L, Built_in = 0x2000000000L,
        // The data sources' (part 005) flags: declared as text, made by the user, all, a reference member, the data server's.
        NONE = None, TextualDeclaration = 0x4000000000L, ManuallyCreated = 0x8000000000L, AllSignatures = 0x10000000000L,
        RefMemberFlag = 0x20000000000L, DataServer = 0x40000000000L,
        // The visualization elements' (part 064) flag: a type whose instances are only initialized (no member is assigned later).
        INITONLY = 0x80000000000L,
        // The alarm editors' (part 099) name of an enumeration.
        SIG_FLAG_IS_ENUM_POU = Enum,
        // Part 073's flags of its generated signatures (generated code, always linked, unloaded with the
        // application) and of an anonymous local variable type.
        Generated = 0x100000000000L, LinkAlways = 0x200000000000L, Unload = 0x400000000000L,
        LocalVarType_IsAnonymous = 0x800000000000L,
        SuperGlobal = 0x1000000000000L,
        /// <summary>A generic signature (the element repository, part 122, reads it).</summary>
        Generic = 0x2000000000000L
    }
}
