// Part of the stand-in for the platform: the check box states of a cell that also shows the states of the rows
// below it (greyed where the rows below differ), and the renderer that draws them (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public enum SeveralCheckedStates
    {
        Unchecked,
        Checked,
        Grayed_ContainsChecked,
        Grayed_ContainsUnchecked
    }

    public class SeveralCheckedStatesTreeTableViewRenderer : ITreeTableViewRenderer
    {
        public static readonly SeveralCheckedStatesTreeTableViewRenderer CheckBox = new SeveralCheckedStatesTreeTableViewRenderer();

        private const int BOX_SIZE = 13;

        private static SeveralCheckedStates State(TreeTableViewNode node, int nColumnIndex)
        {
            object value = node.CellValues[nColumnIndex];
            return value is SeveralCheckedStates ? (SeveralCheckedStates)value : SeveralCheckedStates.Unchecked;
        }

        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return BOX_SIZE + 4;
        }

        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return new Rectangle(2, 1, BOX_SIZE, BOX_SIZE);
        }

        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            SeveralCheckedStates state = State(node, nColumnIndex);
            ButtonState buttonState = state == SeveralCheckedStates.Unchecked ? ButtonState.Normal
                : state == SeveralCheckedStates.Checked ? ButtonState.Checked
                : state == SeveralCheckedStates.Grayed_ContainsChecked ? ButtonState.Checked | ButtonState.Inactive : ButtonState.Inactive;
            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Content);
            ControlPaint.DrawCheckBox(g, bounds.X + 2, bounds.Y + (bounds.Height - BOX_SIZE) / 2, BOX_SIZE, BOX_SIZE, buttonState);
        }

        /// <summary>The value as text: "[x]", "[ ]", greyed "(x)" or "( )".</summary>
        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            switch (State(node, nColumnIndex))
            {
                case SeveralCheckedStates.Checked: return "[x]";
                case SeveralCheckedStates.Grayed_ContainsChecked: return "(x)";
                case SeveralCheckedStates.Grayed_ContainsUnchecked: return "( )";
                default: return "[ ]";
            }
        }
    }
}
