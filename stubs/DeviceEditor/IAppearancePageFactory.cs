// Part of the stand-in for the platform: a factory that decides whether the device editor shows a page
// of a connector's editor (an appearance page such as the device information), with its match.
using System;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor
{
    public interface IAppearancePageFactory
    {
        /// <summary>The match (highest wins, -1 none); bShowEditor whether the page is shown.</summary>
        int ShowEditor(int nProjectHandle, Guid objectGuid, IConnector connector, IEditorPage page, out bool bShowEditor);
    }
}
