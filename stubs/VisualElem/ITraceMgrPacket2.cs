// Part of the stand-in for the platform: the interface ITraceMgrPacket2 of the visualization parts (064 and the
// parts built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITraceMgrPacket2 : ITraceMgrPacket
    {
        int RefreshDuration { get; set; }

        bool OverrideRTSBufferSize { get; set; }

        uint BufferPerVariable { get; set; }

        uint AdditionalRuntimeBufferForNMilliseconds { get; set; }
    }
}
