using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorCIP.Ctrl
{
	/// <summary>
	/// The tree table view of the CIP pages and dialogs.
	/// </summary>
	public class ExtendedTreeTableView : TreeTableView
	{
	}
}
