/*
 * A dictionary entry whose members are simple sub-objects held in SubObjectList.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public interface IODStructuredObject : IODObject
    {
        IODSubObjectList SubObjectList { get; }
    }
}
