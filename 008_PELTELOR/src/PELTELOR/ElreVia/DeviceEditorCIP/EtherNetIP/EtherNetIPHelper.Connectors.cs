using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
	public static partial class EtherNetIPHelper
	{
		/// <summary>
		/// A child connector is used when the device is plugged below a parent connector.
		/// </summary>
		internal static bool CheckChildConnectorUsed(IConnector connector)
		{
			if (connector == null || connector.ConnectorRole != ConnectorRole.Child)
				return false;
			IConnector9 con9 = connector as IConnector9;
			if (con9 == null)
				return false;
			using (IIoModuleIterator iterator = con9.CreateModuleIterator())
			{
				return iterator.MoveToParent() && iterator.Current.IsConnector;
			}
		}
	}
}
