// Part of the stand-in for the platform: a cross reference that the compiler found (a use of a
// variable or POU) and how it is accessed there.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum AccessFlag
    {
        Read,
        Write,
        Modify,
        /// <summary>A call of the POU or method.</summary>
        Execute,
        /// <summary>A name that no declaration gives.</summary>
        NotDeclared,
        Logical,
        /// <summary>A use within a library.</summary>
        Library,
        /// <summary>The name of an event (of a function block), which a rename leaves as it is.</summary>
        Event,
        /// <summary>The declaration of the name, which a rename of references leaves as it is (part 117).</summary>
        Declaration,
        /// <summary>The symbol configuration's (part 133) entries: no access (a signature), read and write access.</summary>
        NotApplicable,
        ReadAndWrite
    }
}

// The cross references themselves are in the language model utilities' namespace, where the
// objects that rename at them (part 077) name them.
namespace PELTELOR.ElreVia.LanguageModelUtilities
{
    using PELTELOR.ElreVia.Core.LanguageModel;

    public interface IAccessInfo
    {
        AccessFlag Access { get; }

        /// <summary>Where the name stands (the object and the line id and offset in its text).</summary>
        ISourcePosition Position { get; }
    }

    public interface ICrossReferenceNode
    {
        IAccessInfo AccessInfo { get; }

        /// <summary>The name as it stands in the text.</summary>
        string Name { get; }

        int ProjectHandle { get; }

        /// <summary>The object that declares the name (Guid.Empty where none does).</summary>
        System.Guid ObjectGuid { get; }

        /// <summary>The object in whose text the name stands.</summary>
        System.Guid PositionGuid { get; }

        /// <summary>The id of the line in the object's text.</summary>
        long Position { get; }

        short PositionOffset { get; }

        int Length { get; }

        /// <summary>Whether this is the declaration of the name.</summary>
        bool IsDeclaration { get; }

        /// <summary>How the use matches the name that is looked for.</summary>
        CrossReferenceMatchType MatchType { get; }

        /// <summary>The declaration that the use names, null where it is not known.</summary>
        IIdentifierInfo IdentifierInfo { get; }

        /// <summary>The declaration that shadows the name at the use, null where none does.</summary>
        IIdentifierInfo ShadowConflictIdentifierInfo { get; }
    }
}
