// Part of the stand-in for the platform: an object of the converted IEC code whose variables can be reset
// (the missing ConvertedIECCode assembly), as far as the visualization parts name it.
namespace PELTELOR.ElreVia.ConvertedIECCode
{
    public interface IVariableResetter
    {
        /// <summary>Sets the object's variables back to their initial values.</summary>
        void ResetVariables(IGlobalContext globalContext);
    }
}
