// Part of the stand-in for the platform: a cell of a tree table view (its row and column), as the editors
// that open a dialog from a button in the cell keep it (PELTELOR.ElreVia.Controls.Controls).
namespace PELTELOR.ElreVia.Controls.Controls
{
    public class NodeIndexCellData
    {
        public NodeIndexCellData(TreeTableViewNode node, int nColumnIndex)
        {
            Node = node;
            ColumnIndex = nColumnIndex;
        }

        public TreeTableViewNode Node { get; private set; }

        public int ColumnIndex { get; private set; }
    }
}
