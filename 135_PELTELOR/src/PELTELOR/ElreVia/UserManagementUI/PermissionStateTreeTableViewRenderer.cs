using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using static PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// The renderer for UserManagement implementing <see cref="ITreeTableViewRenderer"/>.
	/// </summary>
	internal class PermissionStateTreeTableViewRenderer : ITreeTableViewRenderer
	{
		/// <summary>
		/// Loaded once per type. Resources are located relative to GroupPermissionTreeTableNode.
		/// </summary>
		private static readonly Icon ICON_GRANTED = Engine.ResourceManager.GetIcon(typeof(GroupPermissionTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.GrantPermissionSmall.ico");
		private static readonly Icon ICON_DENIED  = Engine.ResourceManager.GetIcon(typeof(GroupPermissionTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.DenyPermissionSmall.ico");
		private static readonly Icon ICON_CLEAREDGRANTED  = Engine.ResourceManager.GetIcon(typeof(GroupPermissionTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.GrantPermissionBWSmall.ico");
		private static readonly Icon ICON_CLEAREDDENIED  = Engine.ResourceManager.GetIcon(typeof(GroupPermissionTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.DenyPermissionBWSmall.ico");
		private static readonly Icon ICON_NONE    = Engine.ResourceManager.GetIcon(typeof(GroupPermissionTreeTableNode), "PELTELOR.ElreVia.UserManagementUI.Resources.EmptySmall.ico");

		#region Class PermissionStateTreeTableViewRenderer Implementation of ITreeTableViewRenderer

		/// <summary>
		/// Gets the ideal width for the specified node and the specified column index.
		/// </summary>
		/// <param name="node">The node that should be used to determine the ideal width.</param>
		/// <param name="nColumnIndex">The column that should be used to determine the ideal width.</param>
		/// <param name="g">The graphics object to be used for drawing, in case the ideal width must be calculated by measuring the string.</param>
		/// <returns>The width in pixels available for rendering the string.</returns>
		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			// Fixed by icon size, not cell content: a 16 px icon gives 20 px.
			return ICON_GRANTED.Width+4;
		}

		/// <summary>
		/// Gets the area where the editor should be placed for the specified node and the specified column index.
		/// </summary>
		/// <param name="node">The node for which editing is to be done.</param>
		/// <param name="nColumnIndex">The column for which editing is to be done.</param>
		/// <param name="g">The graphics object to be used for drawing, in case the area for editing must be calculated by measuring the string.</param>
		/// <returns>The area for the edit control.</returns>
		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if(node == null)
				throw new ArgumentNullException("node");

			return node.GetBounds(nColumnIndex, CellBoundsPortion.ButtonBounds);
		}

		/// <summary>
		/// Draws the content of the specified node.
		/// </summary>
		/// <param name="node">The node that should be drawn.</param>
		/// <param name="nColumnIndex">The column that should be drawn.</param>
		/// <param name="g">The graphics object to be used for drawing.</param>
		public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if(node == null)
				throw new ArgumentNullException("node");

			if(g == null)
				throw new ArgumentNullException("g");

			TreeTableView view = node.View;
			if(view == null)
				throw new ArgumentException("The node is not associated with a view.");
			
			// The cell value must be a boxed Int32; anything else throws here.
			int i = (Int32)node.CellValues[nColumnIndex];

			Rectangle rectButton = node.GetBounds(nColumnIndex, CellBoundsPortion.ButtonBounds);

			Icon icon;
			// -1 (no user management) and any unknown value draw the empty icon.
			switch(i)
			{
					case (int)TernaryPermissionState.Granted:
					icon = ICON_GRANTED;
					break;
					case (int)TernaryPermissionState.Denied:
					icon = ICON_DENIED;
					break;
					case (int)TernaryPermissionState.NotSpecifiedClearedGranted:
					icon = ICON_CLEAREDGRANTED;
					break;
					case (int)TernaryPermissionState.NotSpecifiedClearedDenied:
					icon = ICON_CLEAREDDENIED;
					break;
					default:
					icon = ICON_NONE;
					break;
			}

			g.FillRectangle(Brushes.Transparent, rectButton);
			// Centred with integer division: a 24x19 button and a 16x16 icon give offsets 4 and 1.
			g.DrawIcon(
				icon,
				rectButton.X+(rectButton.Width-icon.Width)/2,
				rectButton.Y+(rectButton.Height-icon.Height)/2
				);
		}

		/// <summary>
		/// Gets the string representation of the specified node and the specified column.
		/// </summary>
		/// <param name="node">The node that should be used to determine the string.</param>
		/// <param name="nColumnIndex">The column that should be used to determine the string.</param>
		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			if(node == null)
				throw new ArgumentNullException("node");

			// Yields the raw number, such as "2", not a localized label.
			return node.CellValues[nColumnIndex].ToString();
		}
		#endregion

	
	}
}
