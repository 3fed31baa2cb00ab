// Part of the stand-in for the platform: the general settings of a trace object (part 086 TraceObject).
namespace PELTELOR.ElreVia.TraceObject
{
    public interface ITraceSettings
    {
        bool bAutoSave { get; set; }

        string stAutoSaveFileName { get; set; }

        int nRefreshDuration { get; set; }

        uint uiBufferPerVariable { get; set; }
    }

    public interface ITraceSettings2 : ITraceSettings
    {
        bool bHorizontalOrder { get; set; }

        bool bOverrideRTSBufferSize { get; set; }
    }
}
