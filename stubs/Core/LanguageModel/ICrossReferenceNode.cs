// Part of the stand-in for the platform: a cross reference that the compiler found (a use of a
// variable or POU) and how it is accessed there.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum AccessFlag
    {
        Read,
        Write,
        Modify
    }

    public interface IAccessInfo
    {
        AccessFlag Access { get; }
    }

    public interface ICrossReferenceNode
    {
        IAccessInfo AccessInfo { get; }
    }
}
