// Part of the stand-in for the platform: the client of the device's alarm manager service created by GUID (the missing
// VisuInterfaceExtensions assembly); part 082 names it and implements it in its alarm files.
namespace PELTELOR.ElreVia.VisuInterfaceExtensions.AlarmTable
{
    public interface IAlarmManagerServiceClient2
    {
    }
}
