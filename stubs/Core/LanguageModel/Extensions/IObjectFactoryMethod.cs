// Part of the stand-in for the platform: the language model's extension information about a factory method that an extension adds to the generated object factory,
// as far as the IEC code converter's contracts (part 074) name it.
namespace PELTELOR.ElreVia.Core.LanguageModel.Extensions
{
    public interface IObjectFactoryMethod
    {
    }
}
