// Part of the stand-in for the platform: a service data object written to an EtherCAT modular device at start-up.
namespace PELTELOR.ElreVia.EthercatModularDevice
{
    public interface ISDO : IDictionaryObject
    {
        bool IsCompleteAccess { get; set; }
        object Data { get; set; }
    }
}
