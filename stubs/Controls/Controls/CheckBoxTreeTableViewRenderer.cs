// Part of the stand-in for the platform: the renderer that draws a boolean cell value as a check box,
// and the editor that toggles it with one click (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class CheckBoxTreeTableViewRenderer : ITreeTableViewRenderer
    {
        public static readonly CheckBoxTreeTableViewRenderer CheckBox = new CheckBoxTreeTableViewRenderer();

        private const int BOX_SIZE = 13;

        private static bool IsChecked(TreeTableViewNode node, int nColumnIndex)
        {
            object value = node.CellValues[nColumnIndex];
            return value is bool && (bool)value;
        }

        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return BOX_SIZE + 4;
        }

        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return new Rectangle(2, 1, BOX_SIZE, BOX_SIZE);
        }

        public virtual void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Content);
            // A centred column has the box in its middle.
            if (node.View.Model != null && nColumnIndex < node.View.Model.ColumnCount && node.View.Model.GetColumnAlignment(nColumnIndex) == HorizontalAlignment.Center)
                bounds.X += (bounds.Width - BOX_SIZE) / 2 - 2;
            ControlPaint.DrawCheckBox(g, bounds.X + 2, bounds.Y + (bounds.Height - BOX_SIZE) / 2, BOX_SIZE, BOX_SIZE, IsChecked(node, nColumnIndex) ? ButtonState.Checked : ButtonState.Normal);
        }

        /// <summary>The value as text (the stand-in's view shows cells as text): "[x]" or "[ ]".</summary>
        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            return IsChecked(node, nColumnIndex) ? "[x]" : "[ ]";
        }
    }

    public class CheckBoxTreeTableViewEditor : ITreeTableViewEditor
    {
        public static readonly CheckBoxTreeTableViewEditor CheckBox = new CheckBoxTreeTableViewEditor();

        /// <summary>The edit is the toggle: complete at once.</summary>
        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            object value = node.CellValues[nColumnIndex];
            CheckBox checkBox = new CheckBox();
            checkBox.Checked = !(value is bool && (bool)value);
            bEditComplete = true;
            return checkBox;
        }

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return ((CheckBox)control).Checked;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return true;
        }
    }
}
