// Part of the stand-in for the platform: an object of the converted IEC code that copies itself with all its members
// (the missing ConvertedIECCode assembly), as far as part 082 calls it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public interface IDeeplyCloneable
    {
        object Clone(IGlobalContext globalContext);
    }
}
