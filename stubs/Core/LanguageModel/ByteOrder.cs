// Part of the stand-in for the platform: the byte order of a target's code generator.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum ByteOrder
    {
        Intel,
        Motorola,
        IntelByteOrder = Intel,
        MotorolaByteOrder = Motorola,
        LittleEndian = Intel,
        BigEndian = Motorola,
        /// <summary>Part 028's scanner names them by the first byte.</summary>
        MsbFirst = Motorola,
        LsbFirst = Intel,
        /// <summary>The EtherCAT editors' (part 157): the target's own, Intel.</summary>
        Default = Intel
    }
}
