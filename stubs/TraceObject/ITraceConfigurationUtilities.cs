// Part of the stand-in for the platform: the trace configuration helpers that the trace editor
// (part 143, TraceConfigurationUtilities) gives the visualization's trace element (parts 064/073/082).
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TraceObject
{
    public interface ITraceConfigurationUtilities
    {
        double BufferDurationMicros(uint uiSamples, uint uiEveryNth, ulong ulTaskCycleTimeMicros);

        string ConvertToIEC(object o, TypeClass tc);

        float ConvertFromIEC(string stValue, out bool bError);

        uint RecRTSBufferSize(ulong ulTaskCycleTimeMicros, uint uiEveryNth, ulong ulRefreshDurationMicros, uint uiMaxVarSize, bool bTraceManager);

        ulong TaskCycleTimeMicros(ITaskObject to);

        string LTimeToStr(double dT, double dTickDist);

        string TimeToStr(double dT, double dTickDist);

        string ValueToStr(double dT, double dTickDist);

        bool ParseDuration(string st_, bool bMicroSeconds, out double d);

        bool ParseIECToDouble(string stValue, out double d);

        Color ChangeLuminance(Color col, double dFactor);
    }
}
