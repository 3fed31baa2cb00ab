// Part of the stand-in for the platform: the flags of a signature (a POU's or type's declaration).
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    [Flags]
    public enum SignatureFlag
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
        IsEnum = Enum
    }
}
