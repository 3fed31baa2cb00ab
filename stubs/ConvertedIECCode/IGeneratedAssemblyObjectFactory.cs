// Part of the stand-in for the platform: the object factory of a generated (converted) assembly
// (the missing ConvertedIECCode assembly), as far as the visualization parts name it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public interface IGeneratedAssemblyObjectFactory
    {
        /// <summary>An instance of the named type of the converted code.</summary>
        IGenericSetterProvider CreateInstance(string stTypeName, IGlobalContext globalContext);

        /// <summary>A new array of the generated type of the name, with nLength elements.</summary>
        System.Array CreateArray(string stTypeName, int nLength, IGlobalContext globalContext);
    }
}
