// Part of the stand-in for the platform: the direction of an EtherCAT modular device's PDO.
namespace PELTELOR.ElreVia.EthercatModularDevice
{
    public enum EthercatPDOType
    {
        INPUT,
        OUTPUT,
        // The spellings of part 157: the slave's inputs are the PDOs it receives (RxPDO).
        Input = INPUT, Output = OUTPUT, RPDO = INPUT, TPDO = OUTPUT
    }
}
