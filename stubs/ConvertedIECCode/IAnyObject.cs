// Part of the stand-in for the platform: the base of every object of the converted IEC code
// (the missing ConvertedIECCode assembly), as far as the visualization parts name it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public interface IAnyObject
    {
    }
}
