// Part of the stand-in for the platform: the compiler's type information (ILanguageModelManager3.TypeInfo):
// the sizes in bytes of the elementary types, as the stand-in code adapter counts them.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal class ElementaryTypeInfo : ITypeInfo2
    {
        /// <summary>0 for a type class that isn't elementary.</summary>
        public int GetSize(TypeClass typeClass, IScope scope)
        {
            return CodeAdapter.TypeSize(typeClass);
        }
    }
}
