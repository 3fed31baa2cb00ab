// Part of the stand-in for the platform: the global context that every call of the converted IEC code carries
// (the missing ConvertedIECCode assembly), as far as the visualization parts name it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public interface IGlobalContext
    {
    }
}
