/*
 * Four-column read-only tree-table model of communication DTMs, refilled from CommDtmInfo arrays
 * with one DtmNode root row per DTM and its channels beneath it.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.FdtIntegration
{
	public class DtmTreeTableModel : AbstractTreeTableModel
	{
		#region Methoden
		internal DtmTreeTableModel()
			: base()
		{
			// Column order matches DtmNode.GetValue indices 0 to 3; ChannelNode fills only columns
			// 0 and 1.
			UnderlyingModel.AddColumn(Strings.CommDeviceName, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Strings.CommDtmName, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Strings.Vendor, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Strings.Version, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		}

		#region private Methoden
		internal void Refill(CommDtmInfo[] infos)
		{
			// Clears the previous rows first, so repeated calls replace rather than append; infos
			// must not be null.
			UnderlyingModel.ClearRootNodes();
			foreach (CommDtmInfo info in infos)
			{
				UnderlyingModel.AddRootNode(new DtmNode(info));
			}
		}
		#endregion
		#endregion
	}
}
