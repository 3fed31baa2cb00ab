// Part of the stand-in for the platform: the memory settings of an application that the compiler asks its provider to update.

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public interface IMemorySettings
    {
    }

    public interface IMemorySettingsProvider
    {
        void UpdateMemorySettings(IMemorySettings memorySettings);
    }
}
