// Part of the stand-in for the platform: the memory settings of an application that the compiler asks its provider to update.

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public interface IMemorySettings
    {
        /// <summary>A new data area (added to the application with AddArea).</summary>
        IArea CreateArea(DataSegmentFlags flags, KindOfArea kind, int nSize, int nStartAddress, int nHierarchy);

        void AddArea(IArea area);
    }

    public interface IMemorySettings2 : IMemorySettings
    {
        /// <summary>A new data area that grows to at most nMaxSize bytes.</summary>
        IArea CreateArea(DataSegmentFlags flags, KindOfArea kind, int nSize, int nStartAddress, int nHierarchy, int nMaxSize);
    }

    public interface IMemorySettingsProvider
    {
        void UpdateMemorySettings(IMemorySettings memorySettings);
    }
}
