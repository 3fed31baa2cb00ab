/*
 * Shows one IO declaration's display name and its current mapping as a text cell in the sequence
 * editor. Construction runs InitMSEIOCell, which stores the declaration, reads the mapping through
 * MSEH and builds a scaled font. It then runs AdaptTextBounds, which sizes the cell from the name
 * and mapping, and DrawText paints the fitted text in the IO mapping colour.
 */
using System.Xml.Linq;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Composer;




namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// A cell which shows the mapping of an IO
    /// </summary>
    class MSEIOCell : MSETextCell, IMSEIOCell
    {
        #region Members

        /// <summary>
        /// The IO declaration
        /// </summary>
        public IModuleIoDecl m_IODecl;

        /// <summary>
        /// The object's current IO mapping
        /// </summary>
        public string m_sValue;

        /// <summary>
        /// The font to be used for IO Mapping
        /// </summary>
        public Font m_IOMappingFont;

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Initializes a new instance of an MSEIOCell.
        /// </summary>
        /// <param name="i">The IO declaration</param>
        /// <param name="mS">The sequence</param>
        /// <param name="Pa">The Parent cell</param>
        public void InitMSEIOCell(IModuleIoDecl i, ISequenceStep mS, IMSECell Pa)
        {
            this.m_sName = i.DisplayName;
            this.m_IODecl = i;
            // m_IODecl must be assigned on the line above because CurrentIoMapping reads it; the
            // mapping is read once and this class does not refresh it.
            this.m_sValue = CurrentIoMapping();
            this.m_bHoverable = true;
            // Pixel-unit font scaled by the parent's Scale; owned by this cell and disposed in
            // Dispose.
            this.m_IOMappingFont = new Font(MSECellConstants.FontIOMapping.FontFamily, MSECellConstants.FontIOMapping.Size * m_Parent.Scale, MSECellConstants.FontIOMapping.Style, GraphicsUnit.Pixel);
        }

        public MSEIOCell(IModuleIoDecl i, ISequenceStep mS, IMSECell Pa, Point SetLocation): 
            base(mS, Pa)
        {
            // Init runs before AdaptTextBounds, which needs the name, value and font it sets.
            this.InitMSEIOCell(i, mS, Pa);
            this.AdaptTextBounds(SetLocation);
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing == true)
            {
                if (this.m_IOMappingFont != null)
                {
                    this.m_IOMappingFont.Dispose();
                }
            }

        }
        #endregion

        #region IMSEIOCell Members

        /// <summary>
        /// Gets a pointer to the IO declaration
        /// </summary>
        public IModuleIoDecl IoDecl
        {
            get
            {
                return this.m_IODecl;
            }
        }

        #endregion

        #region Overrides

        protected override void DrawText(Graphics G, string str)
        {
            using (Brush b = new SolidBrush(MSECellConstants.ColorIOMapping))
            {
                G.DrawString(str, this.m_IOMappingFont, b, this.AbsoluteBounds);
            }
        }

        #endregion

        #region IMSETextCell Members

        public override void AdaptTextBounds(Point SetLocation)
        {
            // Name and mapping are joined by a colon without a line break, and the whole string is
            // kept as tooltip text.
            this.m_sToolTipText = this.m_sName + ":" + this.m_sValue;
            // Height is capped at 2.4 font sizes, e.g. 24 for a 10-pixel font, and width at the
            // tile width minus 3 scaled units; FitString returns the text to draw and its measured
            // size through m_Size.
            this.m_sText = MSEH.FitString(m_sToolTipText, this.m_Parent.Scaled(MSECellConstants.iTilesWidth - 3), (int)(this.m_IOMappingFont.Size * 2.4f), this.m_IOMappingFont, out this.m_Size, this.m_Parent.Printing);
            this.m_Size.Height = this.m_Size.Height + 1;
            // Unlike the comment cell, width follows the measured text plus one pixel rather than
            // the full tile width.
            this.m_Size.Width = this.m_Size.Width + 1;

            this.Location = new Point(SetLocation.X, SetLocation.Y);
            this.Bounds = new Rectangle(this.Location.X, this.Location.Y, base.DisplayRectangle.Width, base.DisplayRectangle.Height);
        }

        #endregion

        #region PublicHelpers

        public string CurrentIoMapping()
        {
            return MSEH.GetCurrentIoMapping(this.ModuleInstanceObject, this.m_IODecl);
        }
        #endregion
    }
}
