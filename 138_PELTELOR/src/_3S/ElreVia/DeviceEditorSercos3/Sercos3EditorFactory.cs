/*
 * Claims the module connectors of Sercos III slaves for the module editor and leaves every other
 * connector to other factories.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
    /// <summary>Gives the module connectors of Sercos III slaves their module editor.</summary>
    [TypeGuid("{7E0C3A52-8B1D-4F6A-9C2E-13800000A001}")]
    public class Sercos3EditorFactory : IConnectorEditorFactory
    {
        /// <summary>
        /// Returns 100 for the module type; -1 declines the connector.
        /// </summary>
        public int GetMatch(IDeviceObject deviceObject, IConnector connector)
        {
            if (connector.ModuleType == Sercos3Constants.SERCOSMODULE_TYPE)
                return 100;
            return -1;
        }

        /// <summary>
        /// Checks the type again, so a call without a positive match yields null; paramFilter is
        /// not used.
        /// </summary>
        public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
        {
            if (connector.ModuleType == Sercos3Constants.SERCOSMODULE_TYPE)
                return new Sercos3ModulEditorBase();
            return null;
        }
    }
}
