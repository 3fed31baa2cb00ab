// Part of the stand-in for the platform: a compiled type that tells whether it is assignable to another.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ICompiledType2 : ICompiledType
    {
        /// <summary>Whether a value of this type can be assigned to the other type without a cast.</summary>
        bool IsCompatible(ICompiledType2 ctDest, IScope scope);

        /// <summary>As IsCompatible for a destination type of any kind.</summary>
        bool IsCompatible(ICompiledType ctDest, IScope scope);
    }
}
