// Part of the stand-in for the platform: a device editor whose tabs an editor can add to and select while it is open.
namespace PELTELOR.ElreVia.DeviceEditor
{
    public interface IEditorTabManager
    {
        /// <summary>Adds a tab for the editor's page of the name.</summary>
        void AddEditorTab(IBaseDeviceEditor editor, string stPageName);

        void SelectEditorTab(string stPageName);
    }
}
