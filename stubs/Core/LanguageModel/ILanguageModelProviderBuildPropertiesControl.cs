// Part of the stand-in for the platform: which of the build properties a language model provider offers.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface ILanguageModelProviderBuildPropertiesControl
    {
        bool ShowPropertiesDialog { get; }

        bool ExcludeFromBuildEnabled { get; }

        bool ExternalEnabled { get; }

        bool EnableSystemCallEnabled { get; }

        bool LinkAlwaysEnabled { get; }

        bool CompilerDefinesEnabled { get; }
    }
}
