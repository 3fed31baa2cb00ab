// Part of the stand-in for the platform: the interfaces a function block implements. The stand-in
// compiler keeps no IMPLEMENTS lists of its signatures, so it finds none.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        public ISignature[] GetInterfaceSignatures(ISignature2 signature)
        {
            return new ISignature2[0];
        }
    }
}
