// Part of the stand-in for the platform: the interface ITraceMgrPacket of the visualization parts (064 and the
// parts built on it name it; no part defines it), as far as they use it.
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITraceMgrPacket
    {
        string TriggerVariable { get; set; }

        TriggerEdge TriggerEdge { get; set; }

        string TriggerLevel { get; set; }

        uint PostTriggerSamples { get; set; }

        PacketFlags PacketFlags { get; set; }

        string PacketName { get; set; }

        string Comment { get; set; }

        string Condition { get; set; }

        string TaskName { get; set; }

        uint BufferEntries { get; set; }

        uint BufferPerVariable { get; set; }

        uint EveryNCycles { get; set; }

        IAppearanceSettings Appearance { get; set; }

        ITraceMgrVariable[] Variables { get; set; }

        void AddVariable(ITraceMgrVariable variable);

        void RemoveVariable(ITraceMgrVariable variable);
    }
}
