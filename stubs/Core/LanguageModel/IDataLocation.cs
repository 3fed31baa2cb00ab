// Part of the stand-in for the platform: where a variable lies: in a data area at an address, or relative to the POU's frame.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IDataLocation
    {
        ushort Area { get; }
        int Offset { get; }
        /// <summary>Whether Offset is relative to the frame rather than an address of the area.</summary>
        bool IsRelativ { get; }

        /// <summary>Whether the location is a bit (of the byte at Offset).</summary>
        bool IsBitLocation { get; }

        /// <summary>The bit of a bit location.</summary>
        byte BitNr { get; }

        /// <summary>Whether the other location is the same place.</summary>
        bool IsEqual(IDataLocation location);
    }
}
