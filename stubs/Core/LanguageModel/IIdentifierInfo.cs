// Part of the stand-in for the platform: what the precompile context knows about an identifier, and
// the sizes of the data types (ILanguageModelManager3.TypeInfo).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IIdentifierInfo
    {
        IType Type { get; }

        /// <summary>The name as it was declared.</summary>
        string Name { get; }

        string Comment { get; }

        /// <summary>The variable that the identifier names, null where it names a signature.</summary>
        IVariable Variable { get; }

        /// <summary>The signature that declares the variable, or that the identifier names.</summary>
        ISignature Signature { get; }

        /// <summary>Whether the identifier names a variable or a signature.</summary>
        IdentifierInfoFlags Flags { get; }
    }

    [System.Flags]
    public enum IdentifierInfoFlags
    {
        None = 0,
        Variable = 1,
        Signature = 2
    }

    public interface IIdentifierInfo2 : IIdentifierInfo
    {
        /// <summary>The signature of the POU that holds the identifier.</summary>
        ISignature ContainingSignature { get; }
    }

    /// <summary>What FindSubelements lists of an access path's members.</summary>
    [System.Flags]
    public enum FindSubelementsFlags
    {
        None = 0,
        IncludeVariables = 1,
        IncludeFunctionBlocks = 2,
        /// <summary>The values of an enumeration type.</summary>
        FindEnumerationItem = 4,
        /// <summary>The members by their full access paths.</summary>
        FullName = 8,
        /// <summary>All kinds of members.</summary>
        SearchAll = IncludeVariables | IncludeFunctionBlocks | FindEnumerationItem,
        /// <summary>Also the members of the base interfaces; also implicit members; not the placeholders of OO objects.</summary>
        IncludeBaseInterfaces = 16,
        Implicit = 32,
        ExcludeOnlyOOPlaceholder = 64,
        Variables = IncludeVariables,
        // Further members the visualization elements (part 064) use.
        RaiseErrNoField = 0x80,
        IncludeLocals = 0x100,
        IncludeGlobal = 0x200,
    }

    public interface ITypeInfo
    {
        bool IsBoolean(TypeClass typeClass);
        bool IsReal(TypeClass typeClass);
        bool IsString(TypeClass typeClass);
        /// <summary>A signed integer class.</summary>
        bool IsSigned(TypeClass typeClass);
        /// <summary>An integer class, signed or not (the bit strings included).</summary>
        bool IsInteger(TypeClass typeClass);
    }

    public interface ITypeInfo2 : ITypeInfo
    {
        /// <summary>The size in bytes of a value of the type class.</summary>
        int GetSize(TypeClass typeClass, IScope scope);
    }

    public interface ITypeInfo3 : ITypeInfo2
    {
        /// <summary>An integer or real class.</summary>
        bool IsNumber(TypeClass typeClass);
    }
}
