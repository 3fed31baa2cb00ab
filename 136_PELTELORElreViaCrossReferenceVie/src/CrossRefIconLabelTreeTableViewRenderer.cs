using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.CrossReferenceView
{
    /// <summary>
    /// Draws the POU cell of a cross reference with its icon; the row that was shown last (the
    /// start of next and previous) in bold.
    /// </summary>
    internal class CrossRefIconLabelTreeTableViewRenderer : IconLabelTreeTableViewRenderer
    {
        public static new readonly CrossRefIconLabelTreeTableViewRenderer NormalString = new CrossRefIconLabelTreeTableViewRenderer();

        public CrossRefIconLabelTreeTableViewRenderer()
            : base(false)
        {
        }

        protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
        {
            CrossRefNode crn = node != null && node.View != null ? node.View.GetModelNode(node) as CrossRefNode : null;
            return crn != null && crn.Activated ? FontStyle.Bold : base.GetFontStyle(node, nColumnIndex);
        }
    }
}
