// Part of the stand-in for the platform: the factories of the FDT communication manager that make
// device descriptions from device type managers (the device repository imports their files anew).
namespace PELTELOR.ElreVia.FdtCommunicationManager
{
    public interface IFdtCreateDevDescFactory
    {
    }

    public interface IFdtCreateDevDescFactory2 : IFdtCreateDevDescFactory
    {
    }

    public interface IFdtCreateDevDescFactory3 : IFdtCreateDevDescFactory2
    {
    }
}
