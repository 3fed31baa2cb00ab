using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>Which end of a built segment or branch a neighbour touches.</summary>
    internal enum TouchDirection
    {
        Head,
        Tail
    }

    /// <summary>The local ids of the neighbours at the ends of a built part of the chart.</summary>
    internal interface ITouch
    {
        void Set(TouchDirection touchDirection, ulong id);
        LDictionary<TouchDirection, ulong> Touches { get; }
        void Remove(TouchDirection touchDirection);
    }

    /// <summary>A built part of the chart (segment, branch, action block) and where it touches others.</summary>
    internal interface ISFCTouchedContainer
    {
        ISFCItem SFCItem { get; }
        ITouch Touch { get; }
    }
}
