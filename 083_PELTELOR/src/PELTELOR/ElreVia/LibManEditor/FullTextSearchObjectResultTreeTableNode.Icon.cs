using System.Drawing;

namespace PELTELOR.ElreVia.LibManEditor {
	internal partial class FullTextSearchObjectResultTreeTableNode {
		/// <summary>The library browser tells no object types, so every found object shows the sheet icon.</summary>
		private Icon GetIcon() {
			return ICON_EMPTYSHEET;
		}
	}
}
