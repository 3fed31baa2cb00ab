// Part of the stand-in for the platform: a body that adds attributes (pragmas) to its POU's signature.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ISignatureAttribute
    {
        /// <summary>The pragmas, null for none.</summary>
        string SignatureAttributes { get; }
    }
}
