// Part of the stand-in for the platform: the direction of an EtherCAT modular device's PDO.
namespace PELTELOR.ElreVia.EthercatModularDevice
{
    public enum EthercatPDOType
    {
        INPUT,
        OUTPUT
    }
}
