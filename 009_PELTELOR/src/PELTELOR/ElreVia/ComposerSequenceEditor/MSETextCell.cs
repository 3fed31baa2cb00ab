using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// A line of text inside a step cell (instance name, parameter, reference, IO mapping, watch
    /// variable, comment). Subclasses set the texts and size in AdaptTextBounds and draw in DrawText.
    /// </summary>
    public abstract class MSETextCell : GfxCell, IMSETextCell
    {
        protected ISequenceStep m_Sequence;
        protected IMSECell m_Parent;
        public string m_sName = string.Empty;
        public string m_sText = string.Empty;
        public string m_sToolTipText = string.Empty;
        public Size m_Size;
        public bool m_bHoverable;
        public bool m_bHovered;

        protected MSETextCell(ISequenceStep mS, IMSECell Pa)
        {
            m_Sequence = mS;
            m_Parent = Pa;
        }

        public virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// The text's measured size, set by AdaptTextBounds.
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get { return new Rectangle(Point.Empty, m_Size); }
        }

        public abstract void AdaptTextBounds(Point SetLocation);

        protected abstract void DrawText(Graphics G, string str);

        /// <summary>
        /// The box that edits the cell's text in place; false where the cell is not edited.
        /// </summary>
        public virtual bool InstanciateEditInputBox(out Control InputBox)
        {
            InputBox = null;
            return false;
        }

        public IModuleInstanceObject ModuleInstanceObject
        {
            get { return OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, m_Sequence.Instance.InstanceGuid); }
        }

        public IMSECell ParentCell
        {
            get { return m_Parent; }
        }

        public string ToolTipText
        {
            get { return m_sToolTipText; }
        }

        protected override void OnPaintCellLayer(PaintEventArgs e)
        {
            base.OnPaintCellLayer(e);
            DrawText(e.Graphics, m_sText);
            if (m_bHoverable && m_bHovered)
            {
                using (Brush b = new SolidBrush(MSECellConstants.ColorTextHover))
                {
                    e.Graphics.FillRectangle(b, AbsoluteBounds);
                }
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            m_bHovered = true;
            Refresh();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            m_bHovered = false;
            Refresh();
        }

        /// <summary>
        /// A one-line box over the cell holding the text, in the given font and colour.
        /// </summary>
        protected TextBox CreateTextBox(Font font, Color foreColor, string stText)
        {
            TextBox tb = new TextBox();
            tb.Location = this.Control.PointToControl(this.AbsoluteLocation);
            tb.Size = new Size(Math.Max(this.Size.Width, m_Parent.Scaled(MSECellConstants.iTilesWidth - 3)), this.Size.Height + 4);
            tb.BackColor = MSECellConstants.ColorFace;
            tb.BorderStyle = BorderStyle.FixedSingle;
            tb.ForeColor = foreColor;
            tb.Font = font;
            tb.Text = stText;
            return tb;
        }
    }
}
