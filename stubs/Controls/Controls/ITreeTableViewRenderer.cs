// Part of the stand-in for the platform: draws the cells of a tree table view column and the
// editor that edits them (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public interface ITreeTableViewRenderer
    {
        int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g);
        Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g);
        void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g);
        string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex);
    }

    /// <summary>A renderer whose cells may show a tooltip.</summary>
    public interface ITreeTableViewRenderer2 : ITreeTableViewRenderer
    {
        bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex);
    }

    public interface ITreeTableViewEditor
    {
        Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete);
        object AcceptEdit(TreeTableViewNode node, Control control);
        bool OneClickEdit(TreeTableViewNode node, int nColumnIndex);
    }

    /// <summary>An editor whose control keeps a text position (selection start and length combined).</summary>
    public interface ITreeTableViewEditor2 : ITreeTableViewEditor
    {
        void SetPositionOffset(long lPositionOffset, Control control);
        long GetPositionOffset(Control control);
    }
}
