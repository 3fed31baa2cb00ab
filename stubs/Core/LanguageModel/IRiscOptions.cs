// Part of the stand-in for the platform: the make options (MakeFlags) that a RISC back end hands out.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IRiscOptions
    {
        /// <summary>Big-endian byte order of the target.</summary>
        bool MotorolaByteOrder { get; }
    }
}
