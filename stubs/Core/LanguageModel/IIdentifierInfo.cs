// Part of the stand-in for the platform: what the precompile context knows about an identifier, and
// the sizes of the data types (ILanguageModelManager3.TypeInfo).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IIdentifierInfo
    {
        IType Type { get; }
    }

    public interface ITypeInfo
    {
    }

    public interface ITypeInfo2 : ITypeInfo
    {
        /// <summary>The size in bytes of a value of the type class.</summary>
        int GetSize(TypeClass typeClass, IScope scope);
    }
}
