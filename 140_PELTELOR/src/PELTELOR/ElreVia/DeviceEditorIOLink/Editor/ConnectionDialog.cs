/*
 * Builds a three-column list of the connections in the loaded IODD's physical layer that apply to
 * one product. Each connection gets one row for its type and symbol, followed by one row for each
 * wire present. The %s in the title text is replaced by the product id.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
	/// <summary>
	/// The connection diagram of a device variant: for each connection of the physical layer that
	/// names the product, its type, symbol and wires (colour, function, name).
	/// </summary>
	public class ConnectionDialog : Form
	{
		public ConnectionDialog(IOLinkEditorEnvironment environment, string productId)
		{
			Text = Strings.ConnectionDiagramFor.Replace("%s", productId);
			Width = 480;
			Height = 320;
			ListView list = new ListView();
			list.Dock = DockStyle.Fill;
			list.View = View.Details;
			list.Columns.Add(Strings.ConnectionType, 140);
			list.Columns.Add(Strings.Name, 120);
			list.Columns.Add(Strings.Value, 200);
			IODDTools ioddTools = environment.IODDTools;
			foreach (IODD_generic.ConnectionT connection in ioddTools.IODD.CommNetworkProfile.TransportLayers.PhysicalLayer.Connection)
			{
				// A connection with no ProductRef applies to every product. One with ProductRefs
				// is shown only if one of them matches: for example, refs A and B with productId C
				// is skipped.
				if (connection.ProductRef.Count > 0 && !connection.ProductRef.Exists(p => p.ProductId == productId))
					continue;
				string type = connection.Type == IODD_generic.ConnectionType.Cable ? Strings.Cable : connection.Type.ToString();
				list.Items.Add(new ListViewItem(new string[] { type, "", connection.ConnectionSymbol ?? "" }));
				IODD_generic.WireT[] wires = { connection.Wire1, connection.Wire2, connection.Wire3, connection.Wire4, connection.Wire5, connection.Wire6, connection.Wire7, connection.Wire8, connection.Wire9 };
				// Index i is kept even when a wire is missing, so after an absent Wire3 the next
				// row is still labelled Wire4.
				for (int i = 0; i < wires.Length; i++)
				{
					if (wires[i] == null)
						continue;
					string name = wires[i].Name != null ? ioddTools.GetTextActualLang(wires[i].Name.TextId) : "";
					list.Items.Add(new ListViewItem(new string[] { "", "Wire" + (i + 1), wires[i].Color + " " + wires[i].Function + " " + name }));
				}
			}
			Controls.Add(list);
		}
	}
}
