// Part of the stand-in for the platform: the frame of the device editor (the editor view of a device
// object), which commands tell apart from the POU editors.
namespace PELTELOR.ElreVia.DeviceEditor
{
    public interface IDeviceEditorFrame
    {
    }
}
