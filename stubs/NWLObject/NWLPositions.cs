// Part of the stand-in for the platform: the kinds of position within a network item that the
// network editors and the compiler messages name (an item id combined with one of these, as part
// 111's NWLElementPosition combines them: a multiple of 2^44).
namespace PELTELOR.ElreVia.NWLObject
{
    public enum OperandPosition : long
    {
        opp_text = 0,
        opp_comment = 7L << 44,
        // The places of an operand in a box that the LD import (part 002) tells apart.
        None = -1L,
        BoxInput = 1L << 50,
        BoxOutput = 2L << 50,
        BoxInstance = 3L << 50
    }

    public enum NetworkPosition : long
    {
        network_title = 1L << 44,
        network_label = 2L << 44,
        network_comment = 7L << 44
    }

    public enum BoxPosition : long
    {
        box_type = 6L << 44
    }

    public enum ILPosition : long
    {
        il_text = 0
    }

    public static class NWLConstants
    {
        /// <summary>The content of a network's label.</summary>
        public const long eDomainLabel_Content = 2L << 44;

        /// <summary>The wire into an input.</summary>
        public const long eDomainWire = 15L << 44;
    }

    /// <summary>An item of a network that is a split point (an operand in the network's item list).</summary>
    public interface ISplitPoint
    {
    }

    /// <summary>An input of a box (a box tree).</summary>
    public interface IInput
    {
    }

    /// <summary>A box that merges the branches of a mux.</summary>
    public interface IBoxTreeMerger
    {
        IBoxTree[] InputItemList { get; }
    }
}
