// Part of the stand-in for the platform: an object of an EtherCAT modular device's object dictionary.
namespace PELTELOR.ElreVia.EthercatModularDevice
{
    public interface IDictionaryObject
    {
        uint Index { get; set; }
        ushort SubIndex { get; set; }
        EthercatType Type { get; set; }
        uint BitSize { get; set; }
        string Name { get; set; }
    }
}
