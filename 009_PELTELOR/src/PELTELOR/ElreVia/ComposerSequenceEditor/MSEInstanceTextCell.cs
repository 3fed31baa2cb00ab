/*
 * Draws a step's instance name in its own scaled text font, cut to the cell width with the full
 * name as tooltip, and offers an edit box holding the name only when built as editable.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// The instance name at the top of a step cell; edited in place it renames the instance.
    /// </summary>
    class MSEInstanceTextCell : MSETextCell
    {
        public Font m_TextFont;
        bool m_bEditable;

        public MSEInstanceTextCell(string stInstanceName, ISequenceStep mS, IMSECell Pa, Point SetLocation, bool bEditable)
            : base(mS, Pa)
        {
            this.m_sName = stInstanceName;
            this.m_bEditable = bEditable;
            // Only an editable name reacts to hovering.
            this.m_bHoverable = bEditable;
            // The size is the base text size times the parent's scale, in pixels, so a scale of 2
            // doubles it; the cell owns this font and disposes it.
            this.m_TextFont = new Font(MSECellConstants.FontText.FontFamily, MSECellConstants.FontText.Size * m_Parent.Scale, MSECellConstants.FontText.Style, GraphicsUnit.Pixel);
            this.AdaptTextBounds(SetLocation);
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && this.m_TextFont != null)
                this.m_TextFont.Dispose();
        }

        protected override void DrawText(Graphics G, string str)
        {
            using (Brush b = new SolidBrush(MSECellConstants.ColorText))
            {
                G.DrawString(str, this.m_TextFont, b, this.AbsoluteBounds);
            }
        }

        public override void AdaptTextBounds(Point SetLocation)
        {
            this.m_sToolTipText = this.m_sName;
            // FitString fits the name to the parent's scaled width of iTilesWidth - 3 and returns
            // the measured size, which then grows by one pixel each way.
            this.m_sText = MSEH.FitString(this.m_sName, this.m_Parent.Scaled(MSECellConstants.iTilesWidth - 3), this.m_TextFont, out this.m_Size, this.m_Parent.Printing);
            this.m_Size.Width = this.m_Size.Width + 1;
            this.m_Size.Height = this.m_Size.Height + 1;
            this.Location = new Point(SetLocation.X, SetLocation.Y);
            this.Bounds = new Rectangle(this.Location.X, this.Location.Y, base.DisplayRectangle.Width, base.DisplayRectangle.Height);
        }

        public override bool InstanciateEditInputBox(out Control InputBox)
        {
            // A non-editable cell returns false and a null box, so MSEGfxControl opens no edit box
            // for it.
            InputBox = m_bEditable ? CreateTextBox(m_TextFont, MSECellConstants.ColorText, m_sName) : null;
            return m_bEditable;
        }
    }
}
