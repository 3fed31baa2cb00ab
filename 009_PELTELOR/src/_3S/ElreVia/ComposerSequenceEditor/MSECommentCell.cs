/*
 * Shows and edits the comment text of one sequence step as a cell in the sequence editor.
 * Construction runs InitMSECommentCell, which reads the comment from the module's instance data
 * and builds a scaled font. It then runs AdaptTextBounds, which builds the tooltip and fitted text
 * and the cell size from that value and font. DrawText paints a separator line above the fitted
 * text, InstanciateEditInputBox supplies a multiline text box, and SetComment writes a new comment
 * back through the module instance inside a commit.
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
    /// A cell which shows the comment of a sequence step
    /// </summary>
    class MSECommentCell : MSETextCell, IMSECommentCell
    {
        #region Members

        /// <summary>
        /// The instance data of the module
        /// </summary>
        public IMSEInstanceData m_Data;
        /// <summary>
        /// The current comment of the sequence step
        /// </summary>
        public string m_sValue;

        /// <summary>
        /// The font to be used for the comment
        /// </summary>
        public Font m_CommentFont;

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Initializes a new instance of an MSECommentCell.
        /// </summary>
        /// <param name="mS">The sequence</param>
        /// <param name="Pa">The Parent cell</param>
        public void InitMSECommentCell(ISequenceStep mS, IMSECell Pa)
        {
            // Instance data is looked up by the step extension prefix and the factory's data ID;
            // the comment is read from it once, here.
            this.m_Data = (IMSEInstanceData)ModuleInstanceObject.GetInstanceData(ModuleStepExtension.SPrefix, MSEInstanceDataFactory.m_sDataID);
            this.m_sName = MSEStrings.Cell_Comment;
            this.m_sValue = m_Data.SequenceStepComment;
            this.m_bHoverable = true;
            // Size is the configured comment size times the parent's Scale, in pixels; the cell
            // owns this font and releases it in Dispose.
            this.m_CommentFont = new Font(MSECellConstants.FontComment.FontFamily, MSECellConstants.FontComment.Size * m_Parent.Scale, MSECellConstants.FontComment.Style, GraphicsUnit.Pixel);
        }

        public MSECommentCell(ISequenceStep mS, IMSECell Pa, Point SetLocation) : 
            base(mS, Pa)
        {
            // Init must run first, since AdaptTextBounds reads the name, value and font set there.
            this.InitMSECommentCell(mS, Pa);
            this.AdaptTextBounds(SetLocation);
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing == true)
            {
                if (this.m_CommentFont != null)
                {
                    this.m_CommentFont.Dispose();
                }
            }
        }
        #endregion

        #region Overrides

        protected override void DrawText(Graphics G, string str)
        {
            using (Pen p = new Pen(MSECellConstants.ColorComment, (float)this.m_Parent.Scaled(1)))
            {
                // A one-unit line in the comment colour, 2 scaled units below the top, running
                // from 5 scaled units in to 10 short of the tile width.
                G.DrawLine(p, this.AbsoluteBounds.X + this.m_Parent.Scaled(5), this.AbsoluteBounds.Y + this.m_Parent.Scaled(2), this.AbsoluteBounds.X + this.m_Parent.Scaled(MSECellConstants.iTilesWidth - 10), this.AbsoluteBounds.Y + this.m_Parent.Scaled(2));
            }
            using (Brush b = new SolidBrush(MSECellConstants.ColorComment))
            {
                // The text starts 4 unscaled pixels below the top so it clears the line.
                G.DrawString(str, this.m_CommentFont, b, new Rectangle(this.AbsoluteBounds.X, this.AbsoluteBounds.Y + 4, this.AbsoluteBounds.Width, this.AbsoluteBounds.Height));
            }
        }

        #endregion

        #region IMSETextCell Members

        public override void AdaptTextBounds(Point SetLocation)
        {
            this.m_sToolTipText = this.m_sName + ":\n" + this.m_sValue;
            // The height limit is 24 font sizes, e.g. 240 for a 10-pixel font, against 2.4 in the
            // IO and reference cells.
            this.m_sText = MSEH.FitString(m_sToolTipText, this.m_Parent.Scaled(MSECellConstants.iTilesWidth - 3), (int)(this.m_CommentFont.Size * 24), this.m_CommentFont, out this.m_Size, this.m_Parent.Printing);
            // Five extra pixels leave room for the 4-pixel text offset in DrawText; width is then
            // fixed to the tile width minus 3 scaled units, whatever the text measured.
            this.m_Size.Height = this.m_Size.Height + 5;
            this.m_Size.Width = this.m_Parent.Scaled(MSECellConstants.iTilesWidth - 3);

            this.Location = new Point(SetLocation.X, SetLocation.Y);
            this.Bounds = new Rectangle(this.Location.X, this.Location.Y, base.DisplayRectangle.Width, base.DisplayRectangle.Height);
        }
        #endregion

        #region PublicHelpers

        public string GetComment()
        {
            return this.m_sValue;
        }

        public void SetComment(string str)
        {
            IModuleInstanceObject mIO = OH.ResolveW<IModuleInstanceObject>(this.ModuleInstanceObject);
            using (new CommitWrapper(mIO))
            {
                // The step is addressed by the parent sequence's X and Y; m_sValue, which
                // GetComment returns, is left as read at construction.
                MSEH.SetCurrentComment(mIO, this.ParentCell.Sequence.X, this.ParentCell.Sequence.Y, str);
            }

        }

        #endregion

        public override bool InstanciateEditInputBox(out Control InputBox)
        {
            TextBox tb = new TextBox();
            tb.Visible = true;
            tb.Location = this.Control.PointToControl(this.AbsoluteLocation);
            // Placed at the cell's absolute location in control coordinates, cell-wide and 5 font
            // sizes tall, e.g. 60 pixels for a 12-pixel font.
            tb.Size = new Size(this.Size.Width, (int)(this.m_CommentFont.Size * 5));
            tb.Multiline = true;
            tb.ScrollBars = ScrollBars.Vertical;
            tb.BackColor = MSECellConstants.ColorFace;
            tb.BorderStyle = BorderStyle.FixedSingle;
            tb.ForeColor = MSECellConstants.ColorComment;
            tb.Font = m_CommentFont;
            tb.Text = m_sValue;

            InputBox = tb;
            // True tells the caller that InputBox holds an editor for this cell.
            return true;
        }
    }
}
