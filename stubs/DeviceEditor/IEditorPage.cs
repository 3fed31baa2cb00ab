// Part of the stand-in for the platform: a page of the device editor (a tab of the editor of a device
// object) and how it shows itself (identifier, online mode, visibility).
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditor
{
    public interface IEditorPage
    {
        string PageName { get; }

        Icon Icon { get; }

        Control Control { get; }
    }

    public interface IEditorPage2 : IEditorPage { }

    public interface IEditorPage3 : IEditorPage2 { }

    public interface IEditorPageAppearance
    {
        /// <summary>A name that tells the page apart from the other pages of the editor.</summary>
        string PageIdentifier { get; }
    }

    public interface IEditorPageAppearance2 : IEditorPageAppearance
    {
        /// <summary>Whether the page stays usable while the device is logged in.</summary>
        bool HasOnlineMode { get; }
    }

    public interface IEditorPageAppearance3 : IEditorPageAppearance2 { }

    /// <summary>A page that is told when its tab is shown or hidden.</summary>
    public interface IVisibleEditor
    {
        bool IsHidden { get; set; }
    }

    /// <summary>A device editor page with positions (find results, cross references).</summary>
    public interface IBaseDeviceEditor { }

    public interface IBaseDeviceEditor2 : IBaseDeviceEditor
    {
        /// <summary>Shows the position (an offset of an embedded object's position) in the editor; the page that shows it, or null.</summary>
        IEditorPage Select(long lPosition, int nOffset, int nLength);
    }
}
