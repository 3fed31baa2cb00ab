// Part of the stand-in for the platform: an object of the converted IEC code whose members are set by name
// (the missing ConvertedIECCode assembly), as far as the visualization parts name it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public interface IGenericSetterProvider
    {
        /// <summary>Sets the member at the path to the value.</summary>
        void SetValueGeneric(string stPath, object value);
    }
}
