/*
 * Shows one parameter of a step's module instance as a "Name:Value" text line in the parameter
 * colour, scaled to the editor, and edits it in place through a text box holding only the value.
 * The constructor reads the value through MSEH, builds its own pixel font, then lays out. Reads go
 * through ModuleInstanceObject, and writes go through an instance object the caller passes.
 */
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Composer;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// A parameter of the step's instance, "Name:Value"; edited in place it sets the value.
    /// </summary>
    class MSEParamCell : MSETextCell, IMSEParamCell
    {
        public IModuleParamDecl m_ParamDecl;
        public string m_sValue;
        public Font m_ParamFont;

        public MSEParamCell(IModuleParamDecl p, ISequenceStep mS, IMSECell Pa, Point SetLocation)
            : base(mS, Pa)
        {
            this.m_ParamDecl = p;
            this.m_sName = p.Name;
            this.m_sValue = GetCurrentParamValue();
            this.m_bHoverable = true;
            // A parameter font of size 12 at Scale 1.5 becomes an 18 px font. It must exist before
            // AdaptTextBounds below measures with it.
            this.m_ParamFont = new Font(MSECellConstants.FontParameter.FontFamily, MSECellConstants.FontParameter.Size * m_Parent.Scale, MSECellConstants.FontParameter.Style, GraphicsUnit.Pixel);
            this.AdaptTextBounds(SetLocation);
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && this.m_ParamFont != null)
                this.m_ParamFont.Dispose();
        }

        public IModuleParamDecl Parameter
        {
            get { return this.m_ParamDecl; }
        }

        public string GetCurrentParamValue()
        {
            return MSEH.GetCurrentParamValue(this.ModuleInstanceObject, this.m_ParamDecl);
        }

        public void SetCurrentParamValue(string Value, IModuleInstanceObject mIOW)
        {
            // m_sValue is left unchanged, so the displayed text stays as it was until the value is
            // read and laid out again.
            MSEH.SetCurrentParamValue(mIOW, this.m_ParamDecl, Value);
        }

        protected override void DrawText(Graphics G, string str)
        {
            using (Brush b = new SolidBrush(MSECellConstants.ColorParameter))
            {
                G.DrawString(str, this.m_ParamFont, b, this.AbsoluteBounds);
            }
        }

        public override void AdaptTextBounds(Point SetLocation)
        {
            this.m_sToolTipText = this.m_sName + ":" + this.m_sValue;
            // The tooltip keeps the full text, and m_sText gets what FitString returns within the
            // scaled tile width less 3 and a height of 2.4 font sizes, for example (int)(18 * 2.4)
            // = 43 px.
            this.m_sText = MSEH.FitString(m_sToolTipText, this.m_Parent.Scaled(MSECellConstants.iTilesWidth - 3), (int)(this.m_ParamFont.Size * 2.4f), this.m_ParamFont, out this.m_Size, this.m_Parent.Printing);
            this.m_Size.Height = this.m_Size.Height + 1;
            this.m_Size.Width = this.m_Size.Width + 1;
            this.Location = new Point(SetLocation.X, SetLocation.Y);
            this.Bounds = new Rectangle(this.Location.X, this.Location.Y, base.DisplayRectangle.Width, base.DisplayRectangle.Height);
        }

        public override bool InstanciateEditInputBox(out Control InputBox)
        {
            InputBox = CreateTextBox(m_ParamFont, MSECellConstants.ColorParameter, m_sValue);
            return true;
        }
    }
}
