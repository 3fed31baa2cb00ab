// Part of the stand-in for the platform: the object factory of a generated (converted) assembly
// (the missing ConvertedIECCode assembly), as far as the visualization parts name it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public interface IGeneratedAssemblyObjectFactory
    {
    }
}
