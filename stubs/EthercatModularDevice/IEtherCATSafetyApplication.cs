// Part of the stand-in for the platform: the safety application of an EtherCAT safety logic (EL6900),
// which names the logical I/Os it uses.
using System;

namespace PELTELOR.ElreVia.EthercatModularDevice
{
    public interface IEtherCATSafetyApplication
    {
        Guid[] GetLogicalIOs();
    }
}
