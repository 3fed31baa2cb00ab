// Part of the stand-in for the platform: the frame of the device editor (the editor view of a device
// object), which commands tell apart from the POU editors.
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor
{
    public interface IDeviceEditorFrame : PELTELOR.ElreVia.Core.Views.IView
    {
        /// <summary>The editor's device object (to modify: taken for change), null where there is none.</summary>
        IDeviceObject GetDeviceObject(bool bToModify);

        /// <summary>The editor of the frame's object.</summary>
        IEditor Editor { get; }

        /// <summary>After an application of the device logged in or out.</summary>
        event System.EventHandler OnlineStateChanged;
    }
}
