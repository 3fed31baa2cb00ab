// Part of the stand-in for the platform: the tree table model that views derive their models from
// (columns and root nodes, as in TreeTableModel).
namespace PELTELOR.ElreVia.Controls.Controls
{
    public class DefaultTreeTableModel : TreeTableModel
    {
    }
}
