/*
 * Plain record of six alarm-kind flags, each false until a caller sets it.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class AlarmStatus
    {
        public bool bDiagnostic;
        public bool bProcess;
        public bool bPullPlug;
        public bool bStatus;
        public bool bUpdate;
        public bool bManufacturerSpecific;
    }
}
