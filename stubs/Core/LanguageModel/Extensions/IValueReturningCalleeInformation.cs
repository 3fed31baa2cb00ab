// Part of the stand-in for the platform: the language model's extension information about a callee that returns a value, whose finalization an extension adds,
// as far as the IEC code converter's contracts (part 074) name it.
namespace PELTELOR.ElreVia.Core.LanguageModel.Extensions
{
    public interface IValueReturningCalleeInformation
    {
    }
}
