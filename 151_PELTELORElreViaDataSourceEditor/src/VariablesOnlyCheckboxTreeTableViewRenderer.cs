/*
 * Draws the inherited check box only on rows whose model node is a DataSourceItemNode wrapping an
 * IVariableDataSourceItem that has a MonitorByDefault attribute. All other rows are left blank.
 */
using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;
using PELTELOR.ElreVia.DataSourceObject;

namespace PELTELOR.ElreVia.DataSourceEditor
{
    public class VariablesOnlyCheckboxTreeTableViewRenderer : CheckBoxTreeTableViewRenderer
    {
        /// <summary>
        /// Hides the base class's Singleton, so callers get this subclass's shared instance.
        /// </summary>
        public new static VariablesOnlyCheckboxTreeTableViewRenderer Singleton = new VariablesOnlyCheckboxTreeTableViewRenderer();

        #region ITreeTableViewRenderer Member

        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node.View.GetModelNode(node) is DataSourceItemNode)
            {
                // draw the check box only for variable items that carry the monitor attribute
                IVariableDataSourceItem variableItem = ((DataSourceItemNode)node.View.GetModelNode(node)).Item as IVariableDataSourceItem;
                if (variableItem != null && variableItem.HasAttribute("MonitorByDefault"))
                    base.DrawCell(node, nColumnIndex, g);
            }
        }
        #endregion
    }
}
