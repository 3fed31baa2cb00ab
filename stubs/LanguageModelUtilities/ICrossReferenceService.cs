// Part of the stand-in for the platform: the cross reference service's relations between
// signatures (a method and the methods that override or implement it).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
    [Flags]
    public enum SignatureRelationFlags
    {
        None = 0,
        DerivedImplemented = 0x01,
        OverriddenImplemented = 0x02,
        InterfaceImplemented = 0x04,
        UseOriginalNames = 0x08,
        ExcludeImplicitlyDeclaredDotNetInterfaceMembers = 0x10,
        ExcludeBaseMethods = 0x20,
        ExcludeDotNetEventHelpers = 0x40,
        ExcludeValueTypeMethods = 0x80
    }

    public interface IRelatedSignature
    {
        ISignature Signature { get; }

        /// <summary>How the signature is related.</summary>
        SignatureRelationFlags Reason { get; }
    }

    public interface ICrossReferenceService
    {
        IList<IRelatedSignature> GetRelatedSignatures(ISignature signature, SignatureRelationFlags flags);
    }
}
