// Part of the stand-in for the platform: the renderer that draws a cell's icon (IconLabelTreeTableViewCellData.Image)
// before its label, and the text box editor of such cells (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class IconLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        /// <summary>Draws the icon and the label in the regular style.</summary>
        public static new readonly IconLabelTreeTableViewRenderer NormalString = new IconLabelTreeTableViewRenderer(false);

        public IconLabelTreeTableViewRenderer(bool bMultiLine)
            : base(bMultiLine)
        {
        }

        private static Image GetImage(TreeTableViewNode node, int nColumnIndex)
        {
            IconLabelTreeTableViewCellData data = node.CellValues[nColumnIndex] as IconLabelTreeTableViewCellData;
            return data != null ? data.Image : null;
        }

        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            Image image = GetImage(node, nColumnIndex);
            return base.GetPreferredWidth(node, nColumnIndex, g) + (image != null ? image.Width + 2 : 0);
        }

        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            Image image = GetImage(node, nColumnIndex);
            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Content);
            if (image != null)
            {
                g.DrawImage(image, bounds.X + 1, bounds.Y + (bounds.Height - image.Height) / 2, image.Width, image.Height);
                bounds.X += image.Width + 2;
                bounds.Width -= image.Width + 2;
            }
            using (Font font = CreateFont(node, nColumnIndex))
            using (Brush brush = GetForeColorBrush(node, nColumnIndex))
                g.DrawString(GetStringRepresentation(node, nColumnIndex), font, brush, bounds, GetStringFormat(node.View, nColumnIndex));
        }
    }

    /// <summary>Edits the label of an icon cell in a text box; the edited value is the cell's data with the new label
    /// (and the cell's icon).</summary>
    public class IconTextBoxTreeTableViewEditor : TextBoxTreeTableViewEditor
    {
        public static new readonly IconTextBoxTreeTableViewEditor TextBox = new IconTextBoxTreeTableViewEditor();

        public override Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            Control control = base.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
            control.Tag = node.CellValues[nColumnIndex] as IconLabelTreeTableViewCellData;
            return control;
        }

        public override object AcceptEdit(TreeTableViewNode node, Control control)
        {
            IconLabelTreeTableViewCellData data = control.Tag as IconLabelTreeTableViewCellData;
            return new IconLabelTreeTableViewCellData(data != null ? data.Image : null, control.Text);
        }
    }
}
