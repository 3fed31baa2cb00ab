// Part of the stand-in for the platform: the renderer that draws a cell's text over several lines.
namespace PELTELOR.ElreVia.Controls.Controls
{
    public class MultilineTextTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        public static readonly MultilineTextTreeTableViewRenderer MultilineString = new MultilineTextTreeTableViewRenderer();

        public MultilineTextTreeTableViewRenderer()
            : base(true)
        {
        }
    }
}
