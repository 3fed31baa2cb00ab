/*
 * Chooses a CIP connector editor from the connector's module type code. GetMatch tells the host
 * whether this factory fits a connector, and Create builds the editor for that code.
 */
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
[TypeGuidAttribute("{B7F69865-4AA3-4470-BD49-5FC4AE616D93}")]
	public class CIPEditorFactory : IConnectorEditorFactory
	{
		#region IConnectorEditorFactory Members

		public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
		{
			// Codes 101 and 49 get the target editor, 100 and 48 the scanner editor, and 102 the
			// module editor. The connector role is not checked here, only in GetMatch.
			switch (connector.ModuleType)
			{
				case 101:
				case 49:
					return new CIPTargetEditorBase();
				case 100:
				case 48:
					return new CIPScannerEditorBase();
				case 102:
					return new CIPModulEditorBase();
				}
			// Any other code gives no editor.
			return null;
		}
		
		//return full match if connector says we should
		public int GetMatch(IDeviceObject deviceObject, IConnector connector)
		{
			// Both the code and the role must agree: 100 and 48 match only as Parent, while 101,
			// 102 and 49 match only as Child. For example, code 100 with the Child role returns
			// -1.
			if ((connector.ModuleType == 100 && connector.ConnectorRole == ConnectorRole.Parent) ||
				(connector.ModuleType == 101 && connector.ConnectorRole == ConnectorRole.Child) ||
				(connector.ModuleType == 102 && connector.ConnectorRole == ConnectorRole.Child) ||
				(connector.ModuleType == 48 && connector.ConnectorRole == ConnectorRole.Parent) ||
				(connector.ModuleType == 49 && connector.ConnectorRole == ConnectorRole.Child))
					return 100;
			return -1;
		}

		#endregion
	}
}
