using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCIP.Ctrl
{
	/// <summary>
	/// A group of controls on a CIP editor page that reads its values from a connector's host
	/// parameters and writes them back.
	/// </summary>
	public interface IControlGroup
	{
		void LoadParameter(IConnector con);
		void SaveParameter(IConnector con);
	}
}
