using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
	/// <summary>
	/// The base of the in-place value editors of the parameter tree (numeric, string, time, time span,
	/// read-only). An editor leaves the edited value in its Tag (null: cancelled) and gives the focus
	/// back to its parent when done.
	/// </summary>
	public class BaseViewEditor : UserControl
	{
	}
}
