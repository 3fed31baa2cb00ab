// Part of the stand-in for the platform: what the device trace manager ({4611170C-...}, part 153) answers without
// a connection to the device (IOfflineDeviceTraceManager; the visualization elements, 064, check trigger levels with it).
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core.Online
{
    public interface IOfflineDeviceTraceManager
    {
        bool IsTriggerLevelValid(string stTriggerLevel, TypeClass tcTrigger, Guid gdApp);
    }
}
