/*
 * Shows a watched expression of the step's instance as text in the parameter font and color,
 * scaled like the parent cell and cut to the cell width, with the full expression as tooltip.
 */
using System.Drawing;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// A variable of the step's instance watched online, shown by its expression.
    /// </summary>
    class MSEOnlineWatchVarCell : MSETextCell, IMSEOnlineWatchVarCell
    {
        public string m_sExpression;
        public Font m_WatchFont;

        public MSEOnlineWatchVarCell(string stExpression, ISequenceStep mS, IMSECell Pa, Point SetLocation)
            : base(mS, Pa)
        {
            // The expression also serves as the cell's name, which AdaptTextBounds fits and shows.
            this.m_sExpression = stExpression;
            this.m_sName = stExpression;
            // Sized as the parameter font size times the parent's scale, in pixels; this cell
            // disposes it after the base.
            this.m_WatchFont = new Font(MSECellConstants.FontParameter.FontFamily, MSECellConstants.FontParameter.Size * m_Parent.Scale, MSECellConstants.FontParameter.Style, GraphicsUnit.Pixel);
            this.AdaptTextBounds(SetLocation);
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && this.m_WatchFont != null)
                this.m_WatchFont.Dispose();
        }

        /// <summary>
        /// Returns the stored expression, which starts as the constructor argument; the public
        /// field can still change it.
        /// </summary>
        public string Expression
        {
            get { return this.m_sExpression; }
        }

        protected override void DrawText(Graphics G, string str)
        {
            using (Brush b = new SolidBrush(MSECellConstants.ColorParameter))
            {
                G.DrawString(str, this.m_WatchFont, b, this.AbsoluteBounds);
            }
        }

        public override void AdaptTextBounds(Point SetLocation)
        {
            this.m_sToolTipText = this.m_sName;
            // Fitted like the instance name: to the width Scaled(iTilesWidth - 3), then one pixel
            // is added to the measured height and width.
            this.m_sText = MSEH.FitString(this.m_sName, this.m_Parent.Scaled(MSECellConstants.iTilesWidth - 3), this.m_WatchFont, out this.m_Size, this.m_Parent.Printing);
            this.m_Size.Height = this.m_Size.Height + 1;
            this.m_Size.Width = this.m_Size.Width + 1;
            this.Location = new Point(SetLocation.X, SetLocation.Y);
            this.Bounds = new Rectangle(this.Location.X, this.Location.Y, base.DisplayRectangle.Width, base.DisplayRectangle.Height);
        }
    }
}
