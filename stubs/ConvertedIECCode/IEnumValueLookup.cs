// Part of the stand-in for the platform: the lookup of the enumeration values of the converted IEC code
// (the missing ConvertedIECCode assembly), as far as the visualization parts name it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public interface IEnumValueLookup
    {
        /// <summary>The value of the enumeration's member on the runtime (the converted IEC code's value).</summary>
        object GetEnumValue(string stEnumName, string stValueName);
    }
}
