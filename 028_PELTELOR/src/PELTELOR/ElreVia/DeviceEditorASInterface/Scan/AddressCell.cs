using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Scan
{
	/// <summary>The address of a scanned slave, in bold where a new address was entered.</summary>
	internal class AddressCellRenderer : LabelTreeTableViewRenderer
	{
		internal AddressCellRenderer()
			: base(false)
		{
		}

		protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
		{
			ASiSlaveNode slave = node != null && node.View != null ? node.View.GetModelNode(node) as ASiSlaveNode : null;
			return slave != null && slave.NewAddress != slave.Config.Address ? FontStyle.Bold : FontStyle.Regular;
		}
	}

	/// <summary>
	/// Edits the new address of a scanned slave: an address (1 to 31, "B" for a B slave) that no other scanned
	/// slave has; another text shows its error and keeps the address.
	/// </summary>
	internal class AddressCellEditor : TextBoxTreeTableViewEditor
	{
		private readonly ScanDialogController _controller;

		internal AddressCellEditor(ScanDialogController controller)
		{
			_controller = controller;
		}

		public override object AcceptEdit(TreeTableViewNode node, Control control)
		{
			ASiSlaveNode slave = node.View.GetModelNode(node) as ASiSlaveNode;
			byte address;
			if (!ASiAddressParser.TryParse(control.Text, out address))
			{
				SystemInstances.Engine.MessageService.Error(Strings.ErrorInvalidAddress);
				return null;
			}
			if (slave != null && _controller.AddressManager.IsUsed(address, slave.Config))
			{
				SystemInstances.Engine.MessageService.Error(Strings.ErrorDuplicateAddress);
				return null;
			}
			return address;
		}
	}
}
