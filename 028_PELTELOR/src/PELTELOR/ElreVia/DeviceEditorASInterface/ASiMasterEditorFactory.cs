using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorASInterface
{
	/// <summary>
	/// Makes the editor of the master configuration and status pages for an AS-i master connector.
	/// </summary>
	[TypeGuid("{1e9e928c-7edb-4f41-aae5-7e2e3c774034}")]
	public class ASiMasterEditorFactory : IConnectorEditorFactory
	{
		public int GetMatch(IDeviceObject deviceObject, IConnector connector)
		{
			if (connector.ModuleType == ASiModuleType.MASTER)
				return 100;
			return -1;
		}

		public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
		{
			if (connector.ModuleType == ASiModuleType.MASTER)
				return new ASiMasterEditor();
			return null;
		}
	}
}
