// Part of the stand-in for the platform: an object of the converted IEC code whose members are read by name
// (the missing ConvertedIECCode assembly), as far as the visualization parts name it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public interface IGenericGetterProvider
    {
        /// <summary>The value of the member at the path (boxed as the member's type).</summary>
        object GetValueGeneric(string stPath);
    }
}
