/*
 * Edits an IFontDescription cell with a panel that holds a FontPicker over the supplied named
 * fonts and a "..." button for an explicit font. BeginEdit preselects the picker with the cell's
 * current description. AcceptEdit returns the picker's named selection if there is one, else its
 * explicit one. The button handler instead ends the edit and writes an ExplicitFontDescription
 * from a FontDialog straight to the model node.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PropertyView
{
    public class NamedFontEditor : ITreeTableViewEditor
    {
        /// <summary>
        /// Named fonts offered by each picker this editor creates.
        /// </summary>
        private IEnumerable<INamedFontDescription> _namedFonts;

        public NamedFontEditor(IEnumerable<INamedFontDescription> namedFonts)
        {
            _namedFonts = namedFonts;
        }

        #region ITreeTableViewEditor Members


        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
                throw new ArgumentNullException("node");


            TreeTableView view = node.View;
            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");

            NodeIndexCellData fontNodeData = new NodeIndexCellData(node, nColumnIndex);

            // The cell value is cast directly, so a value that is not an IFontDescription throws
            // InvalidCastException here.
            IFontDescription fontDescription = (IFontDescription)node.CellValues[nColumnIndex];
            HorizontalAlignment alignment = view.Columns[nColumnIndex].TextAlign;

            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.CompleteCell);
            Panel panel = new Panel();
            FontPicker fontPicker = new FontPicker(_namedFonts);
            Button fontButton = new Button();

            panel.Bounds = bounds;

            string stText = "...";
            // Button width scales with the view font: a 9-point font gives 27 pixels.
            int nButtonWidth = (int)(view.Font.SizeInPoints * 3.0f);
            fontButton.FlatStyle = FlatStyle.Standard;
            fontButton.Text = stText;
            fontButton.Size = new Size(nButtonWidth, bounds.Height);
            fontButton.Location = new Point(bounds.Width - nButtonWidth, 0);
            fontButton.Font = view.Font;
            fontButton.Tag = fontNodeData;
            fontButton.Click += OnFontButtonClick;

            fontPicker.Location = Point.Empty;
            // The picker fills the width left of the button: a 150-pixel cell with a 27-pixel
            // button leaves 123.
            fontPicker.Size = new Size(bounds.Width - fontButton.Width, bounds.Height);

            // Named descriptions go to NamedFontSelection; any other description goes to
            // ExplicitFontSelection.
            if (fontDescription is INamedFontDescription)
            {
                fontPicker.NamedFontSelection = (INamedFontDescription)fontDescription;
            }
            else
                fontPicker.ExplicitFontSelection = fontDescription;

            panel.Controls.Add(fontPicker);
            panel.Controls.Add(fontButton);

            return panel;
        }


        #region Event Handling

        private void OnFontButtonClick(object sender, EventArgs e)
        {
            Button fontButton = sender as Button;

            using (FontDialog fontDialog = new FontDialog())
            {
                fontDialog.ShowEffects = true;

                // The Tag set in BeginEdit carries the node and column; a button without it shows
                // no dialog.
                NodeIndexCellData fontNodeData = fontButton.Tag as NodeIndexCellData;
                if (fontNodeData != null)
                {
                    TreeTableView view = fontNodeData.Node.View;
                    if (view == null)
                        throw new ArgumentException("The node is not associated with a view.");

                    ITreeTableNode modelNode = view.GetModelNode(fontNodeData.Node);
                    if (modelNode == null)
                        throw new ArgumentException("The node is not associated to a model node.");

                    // The as-cast yields null for a value that is not an IFontDescription, and
                    // building the initial font below then throws NullReferenceException.
                    IFontDescription fontDescription = fontNodeData.Node.CellValues[fontNodeData.ColumnIndex] as IFontDescription;

                    fontNodeData.Node.EndEdit(fontNodeData.ColumnIndex, true);
                    // The stored size is taken as pixels. The initial font is disposed when this
                    // block ends.
                    using (Font initialFont = new Font(fontDescription.Name, (float)fontDescription.Size, fontDescription.Style, GraphicsUnit.Pixel))
                    {
                        fontDialog.Font = initialFont;

                        if (HighDpiHelper.ShowDialog(fontDialog, view) == DialogResult.OK)
                        {
                            // Any accepted dialog result becomes an explicit description, even
                            // when the cell held a named font.
                            IFontDescription description = new ExplicitFontDescription(fontDialog.Font, fontDialog.Color);
                            modelNode.SetValue(fontNodeData.ColumnIndex, description);
                        }
                    }

                }
            }
        }
        #endregion

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            // Expects the panel from BeginEdit, whose first child is the picker; any other control
            // yields null.
            if (control.Controls.Count > 0)
            {
                FontPicker fontPicker = control.Controls[0] as FontPicker;
                if (fontPicker != null)
                {
                    INamedFontDescription fontDescription = fontPicker.NamedFontSelection;
                    if (fontDescription != null)
                        return fontDescription;
                    else
                        return fontPicker.ExplicitFontSelection;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false, so a single click does not start editing this cell.
        /// </summary>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        #endregion
    }
}
