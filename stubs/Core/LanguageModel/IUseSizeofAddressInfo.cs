// Part of the stand-in for the platform: an address info whose size the compiler takes with SIZEOF (part 005's serializable address infos).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IUseSizeofAddressInfo : IAddressInfo
    {
    }
}
