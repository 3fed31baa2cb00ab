/*
 * Chooses the Profinet IO editor for a connector from its role and module type number. GetMatch
 * answers 100 for six role and type pairs and -1 for anything else, and Create builds the editor
 * for the same pair. Only the slave editor receives the connector, which it uses to find its
 * master's settings.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ProfinetIO.Config;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ProfinetIO
{
	// --------------------------------------------------------------------------
	[TypeGuid("{8FB9A56D-F7CA-4bcb-9C91-A9F5BFD1DD05}")]
	internal class DevicePNIOEditorFactory : IConnectorEditorFactory
	{		
		#region IConnectorEditorFactory Members

		/// <summary>
		/// The parent role is paired with the master and device types, and the child role with
		/// slave, module, submodule and device module; any other pair returns null. The connector
		/// is read directly here, so it must not be null.
		/// </summary>
		public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
		{
			//Masterconnector
			if (connector.ConnectorRole == ConnectorRole.Parent && connector.ModuleType == ModuleTypeIds.PNIOMaster)
				return new PNIOMasterConnectorEditor();
			//Slaveconnector
			if (connector.ConnectorRole == ConnectorRole.Child && connector.ModuleType == ModuleTypeIds.PNIOSlave)
				return new PNIOSlaveConnectorEditor(connector);

			//Moduleconnector
			if (connector.ConnectorRole == ConnectorRole.Child && connector.ModuleType == ModuleTypeIds.PNIOModule)
				return new PNIOModuleConnectorEditor();

			if (connector.ConnectorRole == ConnectorRole.Child && connector.ModuleType == ModuleTypeIds.PNIOSubmodule)
				return new PNIOSubmoduleConnectorEditor();

			if (connector.ConnectorRole == ConnectorRole.Parent && connector.ModuleType == ModuleTypeIds.PNIODevice)
				return new PNIODeviceConnectorEditor();

			if (connector.ConnectorRole == ConnectorRole.Child && connector.ModuleType == ModuleTypeIds.PNIODeviceModule)
				return new PNIODeviceModuleConnectorEditor();

			return null;
		}

		/// <summary>
		/// Lists the same six pairs as Create. A pair added to only one of the two would make them
		/// disagree, for example a match of 100 followed by a null editor.
		/// </summary>
		public int GetMatch(IDeviceObject deviceObject, IConnector connector)
		{
      // A null device object or a null connector gives -1.
      if (deviceObject != null && connector != null)
			{
        //Masterconnector
				if (connector.ConnectorRole == ConnectorRole.Parent && connector.ModuleType ==	ModuleTypeIds.PNIOMaster)
					return 100;
				//Slaveconnector
				if (connector.ConnectorRole == ConnectorRole.Child && connector.ModuleType == ModuleTypeIds.PNIOSlave)
					return 100;

				//Moduleconnector
				if (connector.ConnectorRole == ConnectorRole.Child && connector.ModuleType == ModuleTypeIds.PNIOModule)
					return 100;

				//Submoduleconnector
				if (connector.ConnectorRole == ConnectorRole.Child && connector.ModuleType == ModuleTypeIds.PNIOSubmodule)
					return 100;
				
				if (connector.ConnectorRole == ConnectorRole.Parent && connector.ModuleType == ModuleTypeIds.PNIODevice)
					return 100;

				if (connector.ConnectorRole == ConnectorRole.Child && connector.ModuleType == ModuleTypeIds.PNIODeviceModule)
					return 100;
			}

      return -1;
		}
		#endregion
	}
}
