// Part of the stand-in for the platform: the interface IAddressInfo2 of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IAddressInfo2 : IAddressInfo
    {
        /// <summary>The signature and the variable in it that the address is based on.</summary>
        int SignatureID { get; }

        int VariableID { get; }
    }
}
