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
        Execute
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
    }

    public interface ICrossReferenceNode
    {
        IAccessInfo AccessInfo { get; }
    }
}
