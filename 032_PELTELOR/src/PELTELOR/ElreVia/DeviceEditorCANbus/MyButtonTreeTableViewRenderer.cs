using PELTELOR.ElreVia.Controls.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Renders the cell text on a button
    /// </summary>
    internal class MyButtonTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        /// <summary>
        /// cached default renderering
        /// </summary>
        private static ITreeTableViewRenderer s_normalString = new MyButtonTreeTableViewRenderer(false);
        /// <summary>
        /// cached default renderering
        /// </summary>
        public static ITreeTableViewRenderer NormalString
        {
            get { return s_normalString; }
        }
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="bPathEllipses">true if a large string should be cut off using path ellipses</param>
        public MyButtonTreeTableViewRenderer(bool bPathEllipses)
            : base(bPathEllipses)
        {
        }
        /// <summary>
        /// We draw the string so...
        /// </summary>
        /// <param name="node">the node to draw</param>
        /// <param name="nColumnIndex">the column inside the node to draw</param>
        /// <param name="g">Here to draw</param>
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            // get the view and a valid string to draw
            TreeTableView tableView = node.View;
            if (tableView == null)
                throw new ArgumentException("The node is not associated with a view.");
            String stToDraw = ConvertToString(node.CellValues[nColumnIndex]);
            // A null string means there is no text, and then no button is drawn either.
            if (stToDraw == null)
                return;

            // get the format for that string
            StringFormat format = GetStringFormat(tableView, nColumnIndex);

            // get the inner bounds of the cell
            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Inner);
            // Shrink the inner cell by one pixel on every side so the button frame sits inside the
            // grid lines; a 50x20 cell at (10,5) becomes 48x18 at (11,6).
            bounds.X += 1;
            bounds.Width -= 2;
            bounds.Y += 1;
            bounds.Height -= 2;
            // A cell two pixels wide or high or less has no room left after the shrink, so nothing
            // is painted.
            if (bounds.Width <= 0)
                return;
            if (bounds.Height <= 0)
                return;

            // fill the background
            using (Brush br = GetBackColorBrush(node, nColumnIndex))
            {
                g.FillRectangle(br, bounds);
            }

            // The button face goes over the background and before the text, so the text stays on
            // top.
            ControlPaint.DrawButton(g, bounds, ButtonState.Normal);

            //draw the text with the fore color
            using (Brush br = GetForeColorBrush(node, nColumnIndex))
            {
                // The font is built per cell from the view font with the node's style and is
                // disposed right after drawing.
                using (Font font = new Font(tableView.Font, GetFontStyle(node, nColumnIndex)))
                {
                    g.DrawString(stToDraw, font, br, bounds, format);
                }
            }
        }
    }

    /// <summary>
    /// We use this editor for "editing" the icon in the tree ist just reacts on OneClickEdit. It just prevents hit sum internal controls
    /// </summary>
    internal class IconClickTreeTableViewEditor : ITreeTableViewEditor
    {
        static ITreeTableViewEditor s_icon = new IconClickTreeTableViewEditor();
        public static ITreeTableViewEditor Icon
        {
            get { return s_icon; }
        }

        /// <summary>
        /// Finishing the edit at once makes a click act like a button press. The returned box has
        /// no size and only carries the cell value in its Tag.
        /// </summary>
        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            // if true is passed here the use wont get this control. 
            // me dont want to show it because it is the firest char of the value(if editabel) and
            // is located at the first positon of the cell.
            bEditComplete = true;

            TextBox tb = new TextBox();

            tb.Bounds = Rectangle.Empty;
            tb.Tag = node.CellValues[nColumnIndex];
            return tb;
        }

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return true;
        }

        /// <summary>
        /// Returning true lets a single click start the edit, which then completes immediately.
        /// </summary>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            // we want some action here
            return true;
        }
    }

}
