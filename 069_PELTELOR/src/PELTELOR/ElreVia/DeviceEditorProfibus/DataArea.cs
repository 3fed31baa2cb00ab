/*
 * Plain record of one data area: related configuration id, direction, length, name, an untyped
 * list of data types, consistency and two permission flags.
 */
namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class DataArea
    {
        public long lRelatedConfigIdentifier;
        public bool bIoDirection;
        public long lLength;
        public string stName = "";
        public System.Collections.ArrayList alDataTypes = new System.Collections.ArrayList();
        public long lConsistency;
        public bool bPublisherAllowed;
        public bool bDpMasterAllowed;
    }
}
