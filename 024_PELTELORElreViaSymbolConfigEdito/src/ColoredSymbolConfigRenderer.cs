/*
 * Draws and measures the name cell of the symbol configuration tree from a SymbolConfigSymbolData
 * value: an optional check box image, then the node icon, then the name in the node's color. For
 * bold entries the name is split at its last backslash, so the path prefix uses the view's regular
 * font and the last segment uses bold. GetPreferredWidth measures the same pieces with the same
 * shared StringFormat that DrawCell uses, so column sizing follows the drawn text. GetEditableArea
 * returns the cell minus the icon and check box strip.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
    internal class ColoredSymbolConfigRenderer : ITreeTableViewRenderer
    {
        /// <summary>
        /// The class has no per-instance state, so one shared instance serves every column that
        /// uses it.
        /// </summary>
        internal static ColoredSymbolConfigRenderer Singleton = new ColoredSymbolConfigRenderer();

        /// <summary>
        /// Measuring and drawing share this format: no wrapping, trailing spaces counted in widths,
        /// '&amp;' shown literally rather than as a mnemonic, text vertically centered, and an
        /// ellipsis when the cell is too narrow.
        /// </summary>
        private static readonly StringFormat STRING_FORMAT = new StringFormat(StringFormat.GenericDefault)
        {
            FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.MeasureTrailingSpaces,
            HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None,

            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter,
        };

        #region ITreeTableViewRenderer Members

        public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (g == null)
                throw new ArgumentNullException("g");

            TreeTableView view = node.View;
            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");

            // The name column is expected to hold a SymbolConfigSymbolData, which is what the
            // variable node's GetValue returns for that column.
            SymbolConfigSymbolData data = node.CellValues[nColumnIndex] as SymbolConfigSymbolData;
            // The width adds up as icon plus 6, then the regular prefix, the bold rest and the
            // check box. For example, a 16 px icon, a 40 px prefix, a 50 px rest and a 13 px box
            // give 125.
            int nXPos = data.Icon.Width + 6;
            // Only bold names are split. For "A\B\C" the index is 3, so "A\B\" is measured in the
            // regular font and "C" in bold. A non-bold name, or a bold name with no backslash,
            // gets -1 and is measured whole in bold.
            int nLastBackslashPos = data.Bold ? data.Name.LastIndexOf('\\') : -1;
            if (nLastBackslashPos >= 0)
            {
                string sPrefix = data.Name.Substring(0, nLastBackslashPos + 1);
                nXPos += (int)g.MeasureString(sPrefix, view.Font, -1, STRING_FORMAT).Width;
            }
            // The bold font is built from the view font and disposed as soon as the measuring is
            // done.
            using (Font boldFont = new Font(view.Font, FontStyle.Bold))
            {
                string sRest;
                if (nLastBackslashPos >= 0)
                    sRest = data.Name.Substring(nLastBackslashPos + 1);
                else
                    sRest = data.Name;
                nXPos += (int)g.MeasureString(sRest, boldFont, -1, STRING_FORMAT).Width;
            }
            // Every check state is given the width of the checked image here.
            if (data.CheckBoxPresent)
                nXPos += Common.Checkbox_Checked.Width;
            return nXPos;
        }

        public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            SymbolConfigSymbolData data = node.CellValues[nColumnIndex] as SymbolConfigSymbolData;
            // The area starts after the icon plus 4 px and, when there is a check box, after its
            // width as well, which leaves only the text region for editing.
            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Whole);
            bounds.X += data.Icon.Width + 4;
            bounds.Width -= data.Icon.Width + 4;

            if (data.CheckBoxPresent)
            {
                bounds.X += Common.Checkbox_Checked.Width;
                bounds.Width -= Common.Checkbox_Checked.Width;
            }
            return bounds;
        }


        public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (g == null)
                throw new ArgumentNullException("g");

            TreeTableView view = node.View;
            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");

            SymbolConfigSymbolData data = node.CellValues[nColumnIndex] as SymbolConfigSymbolData;
            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Whole);
            // A cell whose value is not a SymbolConfigSymbolData draws nothing.
            if (data != null)
            {
                //Draw the checkbox, if any
                if (data.CheckBoxPresent)
                {
                    Image checkImage = Common.ImageForCheckState(data.Checkstate, data.CheckBoxEnabled);
                    // The check box image is drawn unscaled at the left edge and vertically
                    // centered. The bounds then move past it so that the icon starts after it.
                    Rectangle rcIcon = new Rectangle(bounds.Left, bounds.Top + (bounds.Height - checkImage.Height) / 2, checkImage.Width, checkImage.Height);
                    g.DrawImageUnscaled(checkImage, rcIcon);
                    bounds.X += checkImage.Width;
                    bounds.Width -= checkImage.Width;
                }
                //Draw the icon
                Rectangle rcIcon2 = new Rectangle(bounds.Left + 3,
                                           bounds.Top + (bounds.Height - data.Icon.Height) / 2,
                                           data.Icon.Width, data.Icon.Height);
                g.DrawIcon(data.Icon, rcIcon2);
                // The icon is drawn 3 px in, so advancing by its width plus 6 leaves a 3 px gap
                // before the text.
                bounds.X += data.Icon.Width + 6;
                bounds.Width -= data.Icon.Width + 6;

                //Draw the Text
                using (Brush textBrush = new SolidBrush(data.Color))
                {
                    // For a non-bold name the index is its last character, so the whole name
                    // becomes the prefix in the regular font and the bold step is skipped. An
                    // empty non-bold name gives -1, and nothing is drawn.
                    int nLastBackslashPos = data.Bold ? data.Name.LastIndexOf('\\') : data.Name.Length - 1;
                    if (nLastBackslashPos >= 0)
                    {
                        string sPrefix = data.Name.Substring(0, nLastBackslashPos + 1);
                        g.DrawString(sPrefix, view.Font, textBrush, bounds, STRING_FORMAT);
                        // The bounds move by the measured prefix width so that the bold remainder
                        // starts where the prefix ended.
                        int nXPos = (int)g.MeasureString(sPrefix, view.Font, -1, STRING_FORMAT).Width;
                        bounds.X += nXPos;
                        bounds.Width -= nXPos;
                    }
                    if (data.Bold)
                    {
                        using (Font boldFont = new Font(view.Font, FontStyle.Bold))
                        {
                            string sRest;
                            if (nLastBackslashPos >= 0)
                                sRest = data.Name.Substring(nLastBackslashPos + 1);
                            else
                                sRest = data.Name;
                            g.DrawString(sRest, boldFont, textBrush, bounds, STRING_FORMAT);
                        }
                    }
                }
            }
        }

        public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            SymbolConfigSymbolData data = node.CellValues[nColumnIndex] as SymbolConfigSymbolData;
            // Cells that do not hold symbol data give an empty string; otherwise the full, unsplit
            // name is returned.
            if (data == null)
                return string.Empty;
            else
                return data.Name;
        }
        #endregion
    }
}
