/*
 * Edits a GradientView cell through a modal dialog opened from BeginEdit. BeginEdit copies the
 * cell's gradient, ends the in-place edit and shows GradientEditorDialog. On OK it returns a panel
 * whose Tag carries the dialog's gradient and sets bEditComplete; AcceptEdit returns that Tag as
 * the new value. On cancel BeginEdit returns null and the cell is left unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PropertyView
{
    public class GradientEditor : ITreeTableViewEditor
    {
        #region Properties
        /// <summary>
        /// Cell value captured by the latest BeginEdit; the dialog works on a copy of it.
        /// </summary>
        private GradientView gradient;
        #endregion

        #region Methods
        public GradientEditor()
        {
        }
        #endregion

        #region ITreeTableViewEditor Members
        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            TreeTableView view = node.View;
            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");

            NodeIndexCellData gradientNodeData = new NodeIndexCellData(node, nColumnIndex);
            // The cell value is cast directly, so a value of another type throws
            // InvalidCastException here.
            gradient = (GradientView)node.CellValues[nColumnIndex];

            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.CompleteCell);
            Panel panel = new Panel();
            TextBox nodeTextbox = new TextBox();
            panel.Bounds = bounds;
            nodeTextbox.Size = new Size(0, 0);
            panel.Controls.Add(nodeTextbox);

            if (gradientNodeData != null)
            {
                // Copies every field into a new GradientView, so the dialog never changes the
                // object the cell holds.
                GradientView gradient2 = new GradientView(gradient.Color_1, gradient.Color_2, gradient.Angle, gradient.Center, gradient.GradientType, gradient.UseTwoColors, gradient.Brightness, gradient.Color_Brightness, gradient.NamedColors);
                GradientEditorDialog editor = new GradientEditorDialog(gradient2);
                TreeTableView view2 = gradientNodeData.Node.View;
                if (view2 == null)
                    throw new ArgumentException("The node is not associated with a view.");

                ITreeTableNode modelNode = view.GetModelNode(gradientNodeData.Node);
                if (modelNode == null)
                    throw new ArgumentException("The node is not associated to a model node.");

                // Ends the in-place edit before the modal dialog opens; the new value comes back
                // only through the returned panel.
                gradientNodeData.Node.EndEdit(gradientNodeData.ColumnIndex, true);
                try
                {
                    if (editor.ShowDialog() == DialogResult.OK)
                    {
                        // The chosen gradient travels on the panel's Tag, which AcceptEdit hands
                        // back.
                        panel.Tag = editor.Gradient;
                    }
                    else
                        return null;
                }
                finally
                {
                    // Runs for OK and cancel alike, including the early return, so the dialog is
                    // always disposed.
                    editor.Dispose();
                }
            }
            bEditComplete = true;
            return panel;
        }

        #region ConvertToString
        /// <summary>
        /// Returns null for a null value or when the value's converter cannot produce a string.
        /// </summary>
        protected virtual string ConvertToString(object value)
        {
            if (value != null)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(value);
                if (converter != null && converter.CanConvertTo(typeof(string)))
                {
                    return converter.ConvertToString(value);
                }
            }
            return null;
        }
        #endregion

        #region ConvertFromString
        /// <summary>
        /// Returns null for null text or when the type's converter cannot read strings.
        /// </summary>
        protected virtual object ConvertFromString(string stText, Type type)
        {
            if (stText != null)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                if (converter != null && converter.CanConvertFrom(typeof(string)))
                {
                    return converter.ConvertFromString(stText);
                }
            }
            return null;
        }
        #endregion

        #region AcceptEdit
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            // A null control or a panel without a Tag yields null.
            if (control != null && control.Tag != null)
            {
                return control.Tag;
            }
            return null;
        }
        #endregion

        #region OneClickEdit
        /// <summary>
        /// Returns true, so a single click opens the dialog.
        /// </summary>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return true;
        }
        #endregion

        #endregion
    }
}
