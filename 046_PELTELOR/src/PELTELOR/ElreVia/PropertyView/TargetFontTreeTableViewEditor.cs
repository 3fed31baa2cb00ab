/*
 * Edits a ColorFontView cell through TargetFontDialog, which is built from the target fonts and
 * optional colors given to the constructor. BeginEdit ends the in-place edit, shows the dialog
 * with the cell value, and on OK writes the dialog's ColorFontView to the model node. Both
 * BeginEdit and AcceptEdit return null, so no value passes through the accept path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PropertyView
{
    public class TargetFontTreeTableViewEditor : ITreeTableViewEditor
    {
        private IVisualTargetFonts _fonts;
        /// <summary>
        /// May be null, for example when the tag list in GenericPropertyViewEditor had a single
        /// entry or entry 1 was not a Color[].
        /// </summary>
        private Color[] _colors;

        public TargetFontTreeTableViewEditor(IVisualTargetFonts fonts, Color[] colors)
        {
            _fonts = fonts;
            _colors = colors;
        }

        #region ITreeTableViewEditor Members
        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
                throw new ArgumentNullException("node");


            TreeTableView view = node.View;
            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");

            // The dialog is created before the node checks and disposed when the using block
            // exits, including when a check throws.
            using (TargetFontDialog dlg = new TargetFontDialog(_fonts, _colors))
            {

            NodeIndexCellData fontNodeData = new NodeIndexCellData(node, nColumnIndex);
            if (fontNodeData != null)
            {
                TreeTableView view2 = fontNodeData.Node.View;
                if (view2 == null)
                    throw new ArgumentException("The node is not associated with a view.");
                
                ITreeTableNode modelNode = view2.GetModelNode(fontNodeData.Node);
                if (modelNode == null)
                    throw new ArgumentException("The node is not associated to a model node.");

                // The cell value is cast directly, so a value of another type throws
                // InvalidCastException.
                dlg.ColorFontView = (ColorFontView)fontNodeData.Node.CellValues[fontNodeData.ColumnIndex];

                fontNodeData.Node.EndEdit(fontNodeData.ColumnIndex, true);

                if (dlg.ShowDialog(view2) == DialogResult.OK)
                {
                    modelNode.SetValue(fontNodeData.ColumnIndex, dlg.ColorFontView);
                }
            }
            }
            return null;
        }



        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return null;
        }

        /// <summary>
        /// Returns true, so a single click opens the dialog.
        /// </summary>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return true;
        }

        #endregion
    }
}
