/*
 * Common contract for object dictionary entries: a name, a read-only index, type, flags and owner,
 * and export into an IniFile.
 */
using PELTELOR.ElreVia.IniFiles;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public interface IODObject
    {
        string ParameterName { get; set; }
        uint Index { get; }
        ObjectTypes ObjectType { get; set; }
        ObjectFlags ObjFlags { get; set; }
        ObjectOwner Owner { get; set; }
        void Export(IniFile iniFile);
    }
}
