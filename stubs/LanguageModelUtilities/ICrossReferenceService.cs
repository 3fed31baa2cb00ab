// Part of the stand-in for the platform: the cross reference service's relations between
// signatures (a method and the methods that override or implement it).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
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

    public enum CrossRefSearchType
    {
        AllReferences,
        Declarations,
        /// <summary>Flags of the symbol configuration's (part 133) searches: of data types (signatures), of
        /// variables (the program's error list).</summary>
        Datatype = 0x10,
        ProgErrList = 0x20
    }

    public enum CrossRefOccurence
    {
        All,
        First,
        /// <summary>Where the name is declared (the symbol configuration's entries, part 133).</summary>
        Declaration = 0x10
    }

    public enum CrossReferenceMatchType
    {
        ExactMatch,
        PartialMatch,
        /// <summary>How a found use matches the renamed name (flags): by its plain name, by a name that
        /// needs the namespace, or shadowed by another declaration (part 111 renames by them).</summary>
        Simple = 4,
        Extended = 8,
        Shadow = 16,
        /// <summary>The SFC object's names of the same flags (part 117): the plain name, a part of a qualified
        /// name, a shadowing declaration.</summary>
        Full = Simple, NamePart = Extended, ShadowConflict = Shadow,
        /// <summary>The whole content of an entry is the name (the symbol configuration's entries, part 133).</summary>
        ExactContent = 32
    }

    public interface ICrossReferenceService
    {
        IList<IRelatedSignature> GetRelatedSignatures(ISignature signature, SignatureRelationFlags flags);

        /// <summary>The uses of the name in the texts of the objects of the project of guidObject.</summary>
        IList<ICrossReferenceNode> GetCrossReferenceNodesWithinProject(string stName, string stScope, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType);

        /// <summary>The uses within the object guidSignature (a POU with its methods, actions, ...).</summary>
        IList<ICrossReferenceNode> GetCrossReferenceNodesWithinSignature(string stName, string stScope, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidSignature);

        /// <summary>The uses within the objects below the application guidApplication.</summary>
        IList<ICrossReferenceNode> GetCrossReferenceNodesWithinApplication(string stName, string stScope, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidApplication);

        IList<ICrossReferenceNode> GetCrossReferenceNodesWithinProject(Regex regex, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType);

        IList<ICrossReferenceNode> GetCrossReferenceNodesWithinSignature(Regex regex, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidSignature);

        IList<ICrossReferenceNode> GetCrossReferenceNodesWithinApplication(Regex regex, Guid guidObject, CrossRefSearchType type, CrossRefOccurence occurence, CrossReferenceMatchType matchType, Guid guidApplication);

        /// <summary>A position in the object (its line id, offset and length; no offset: 0).</summary>
        ISourcePosition CreateSourcePosition(int nProjectHandle, Guid objectGuid, long nPosition, short? nPositionOffset, short nLength);

        /// <summary>The access at the position of the object (below its parent).</summary>
        IAccessInfo CreateAccessInfo(ISourcePosition position, AccessFlag access, Guid parentObjectGuid, Guid objectGuid);

        /// <summary>A cross reference of the name that another provider than the compiler found.</summary>
        ICrossReferenceNode CreateNode(string stName, IAccessInfo accessInfo, CrossRefSearchType searchType, CrossRefOccurence occurence, CrossReferenceMatchType matchType);
    }
}
