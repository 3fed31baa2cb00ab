/*
 * Claims the "DeviceInformation" appearance page for connectors of either IO-Link device module
 * type, returning 1000 with bShowEditor set to true.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorIOLink
{
	/// <summary>
	/// Overrides the V3 device information page for IO-Link devices
	/// </summary>
	[TypeGuid("{0D5B5EA8-A8B3-4123-BB39-B82EBE39F15B}")]
	public class DeviceInformation : IAppearancePageFactory
	{
		public int ShowEditor(int nProjectHandle, System.Guid objectGuid, IConnector connector, IEditorPage page, out bool bShowEditor)
		{
			bShowEditor = false;
			if (page is IEditorPageAppearance && ((page as IEditorPageAppearance).PageIdentifier == "DeviceInformation"))
			{
				if ((connector.ModuleType == Constants.CT_IOLINK_DEVICE_101) || (connector.ModuleType == Constants.CT_IOLINK_DEVICE_11))
				{
					bShowEditor = true;
					return 1000;
				}
			}
			// Any other page or module type returns -1, with bShowEditor still false from the
			// first statement.
			return -1;
		}
	}
}
