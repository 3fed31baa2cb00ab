// Part of the stand-in for the platform: the renderer of a category row's label, in bold
// (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class CategoryLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        public static readonly CategoryLabelTreeTableViewRenderer CategoryString = new CategoryLabelTreeTableViewRenderer();

        public CategoryLabelTreeTableViewRenderer()
            : base(false)
        {
        }

        protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
        {
            return FontStyle.Bold;
        }
    }
}
