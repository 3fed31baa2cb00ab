using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Config
{
    partial class ConfigManager
    {
        /// <summary>
        /// A child connector is in use when its device hangs below a parent connector (the module
        /// iterator finds a connector above it).
        /// </summary>
        internal static bool CheckChildConnectorUsed(IConnector connector)
        {
            if (connector == null || connector.ConnectorRole != ConnectorRole.Child)
                return false;
            IConnector5 con5 = connector as IConnector5;
            if (con5 == null)
                return false;
            using (IIoModuleIterator iterator = con5.CreateModuleIterator())
            {
                return iterator.MoveToParent() && iterator.Current.IsConnector;
            }
        }
    }
}
