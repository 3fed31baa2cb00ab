/*
 * Checkbox renderer that draws the enable box only on parameter-group rows.
 */
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    /// <summary>
    /// Renders a checkbox inside a given area.
    /// </summary>
    public class PGOnlyCheckboxTreeTableViewRenderer : CheckBoxTreeTableViewRenderer
    {
        public static PGOnlyCheckboxTreeTableViewRenderer Singleton = new PGOnlyCheckboxTreeTableViewRenderer();

        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            // Signal rows draw nothing in this column, which hides their fixed false value.
            if (node.View.GetModelNode(node) as ConfigPGNode != null)
                base.DrawCell(node, nColumnIndex, g);
        }
    }
}
