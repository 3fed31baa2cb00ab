/*
 * Draws the cells of a tree-table view for customization entries, painting extra graphics on top
 * of what the base icon-label renderer has already drawn. One shared instance is exposed through a
 * static field, and the private constructor prevents other instances. For each cell it looks up
 * the model node behind the view node. Toolbar append rows get a gradient band, a grip of dots and
 * their text. Other cells with icon-label data get a shaded icon strip, and separator nodes get a
 * horizontal rule.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.PackageManagement
{
	internal class CustomizationTreeTableNodeRenderer : IconLabelTreeTableViewRenderer
	{
		internal static CustomizationTreeTableNodeRenderer Singleton = new CustomizationTreeTableNodeRenderer();

		#region konstruktion

		private CustomizationTreeTableNodeRenderer() : base(false)
		{
		}

		#endregion

		#region implementation

		public override void DrawCell(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			// The base drawing has to run first, because everything below is painted over it.
			base.DrawCell(node, nColumnIndex, g);

			IconLabelTreeTableViewCellData cellData = node.CellValues[nColumnIndex] as IconLabelTreeTableViewCellData;
			Rectangle rectBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.EntireCell);

			TreeTableView owner = node.View;
            // When there is no owner, the model stays null, so neither the toolbar branch nor the
            // separator branch matches; this is why owner.Font further down never sees a null
            // owner.
            var model = owner == null ? null : owner.GetModelNode(node);

            if (model is EmptyForAppendTreeTableNode && ((EmptyForAppendTreeTableNode)model).Toolbar)
            {
                Color colorBack, colorFocusRect;
                colorBack = Color.White;
                // The gradient runs vertically from white to the selection colour when the node is
                // selected, and to light gray otherwise.
                colorFocusRect = node.Selected ? ColorHelper.GetVSNetSelectionColor() : Color.LightGray;

                using (var gb = new LinearGradientBrush(new Point(0, rectBounds.Top), new Point(0, rectBounds.Bottom), colorBack, colorFocusRect))
                {
                    g.FillRectangle(gb, rectBounds);
                }

                g.DrawLine(Pens.DarkGray, rectBounds.Left, rectBounds.Top, rectBounds.Right, rectBounds.Top);

                // The white squares sit one pixel right of and below the dark ones, forming a
                // raised grip; with a height of 20, the dark squares start at Y+6, 9, 12 and 15
                // and the white ones at Y+7, 10, 13 and 16.
                g.FillRectangle(Brushes.White, rectBounds.X + 10, rectBounds.Y + rectBounds.Height / 2 - 3, 2, 2);
                g.FillRectangle(Brushes.White, rectBounds.X + 10, rectBounds.Y + rectBounds.Height / 2, 2, 2);
                g.FillRectangle(Brushes.White, rectBounds.X + 10, rectBounds.Y + rectBounds.Height / 2 + 3, 2, 2);
                g.FillRectangle(Brushes.White, rectBounds.X + 10, rectBounds.Y + rectBounds.Height / 2 + 6, 2, 2);

                g.FillRectangle(Brushes.DarkGray, rectBounds.X + 9, rectBounds.Y + rectBounds.Height / 2 - 4, 2, 2);
                g.FillRectangle(Brushes.DarkGray, rectBounds.X + 9, rectBounds.Y + rectBounds.Height / 2 - 1, 2, 2);
                g.FillRectangle(Brushes.DarkGray, rectBounds.X + 9, rectBounds.Y + rectBounds.Height / 2 + 2, 2, 2);
                g.FillRectangle(Brushes.DarkGray, rectBounds.X + 9, rectBounds.Y + rectBounds.Height / 2 + 5, 2, 2);

                string sText = ConvertToString(cellData);

                // The text starts past the grip, at the small icon width plus 6, which is 22
                // pixels with 16-pixel icons.
                rectBounds.X += SystemInformation.SmallIconSize.Width + 6;
                rectBounds.Width -= SystemInformation.SmallIconSize.Width + 6;

                StringFormat format = GetStringFormat(owner, nColumnIndex);

                g.DrawString(sText, owner.Font, Brushes.Black, rectBounds, format);
            }
			else if (cellData != null)
			{
                // The strip is drawn only when the cell is wider than the icon width plus 4, so
                // narrower cells keep just the base drawing.
                if (rectBounds.Width > SystemInformation.SmallIconSize.Width + 4)
                {
                    using (LinearGradientBrush lgBrush = new LinearGradientBrush(new Point(rectBounds.Left, 0), new Point(rectBounds.Left + SystemInformation.SmallIconSize.Width + 4, 0), Color.White, Color.LightGray))
                    {
                        g.FillRectangle(lgBrush, rectBounds.Left, rectBounds.Top, SystemInformation.SmallIconSize.Width + 4, rectBounds.Height);
                    }

                    if (cellData.Image != null)
                    {
                        g.DrawImageUnscaled(cellData.Image, rectBounds.Left + 2, rectBounds.Top + (rectBounds.Height - SystemInformation.SmallIconSize.Height) / 2, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height);
                    }

                    g.DrawLine(Pens.DarkGray, rectBounds.Left, rectBounds.Top, rectBounds.Left, rectBounds.Bottom);
                }
			}

			// This check is separate from the branches above, so the rule is added after either
			// one; it starts one pixel past the icon strip and ends one pixel inside the right
			// edge.
			if (model is SeparatorTreeTableNode)
			{
				g.DrawLine(Pens.DarkGray, 
						   rectBounds.Left + SystemInformation.SmallIconSize.Width + 5, 
						   rectBounds.Top + rectBounds.Height / 2,
						   rectBounds.Right - 1,
						   rectBounds.Top + rectBounds.Height/2); 
			} 
		}

		#endregion
	}
}
