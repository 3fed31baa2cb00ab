/*
 * Draws a property-view cell as a push button carrying a localized label, and turns editing into
 * pressing that button. Entering edit, clicking the hosted button and PerformButtonClick all call
 * the abstract Execute with the executer given to the constructor, so each subclass decides what
 * the press does. One static StringFormat is shared by every instance to measure label width.
 * Editing never produces a new value: BeginEdit reports completion at once and AcceptEdit returns
 * the node's value unchanged, unless a subclass overrides it.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PropertyView;

#endregion

namespace PELTELOR.ElreVia.VisualElem
{
    internal abstract class ButtonRendererEditorBase : IPropertyViewRenderer, IPropertyViewEditor3
    {
        #region Static constructor

        /// <summary>
        /// Sets up a single-line, vertically centred format that trims with an ellipsis; DrawCell
        /// passes it only to MeasureString, not to DrawString.
        /// </summary>
        static ButtonRendererEditorBase()
        {
            _format = new StringFormat(StringFormat.GenericTypographic);
            _format.Alignment = StringAlignment.Near;
            // MeasureTrailingSpaces makes trailing blanks count toward the measured width, and
            // NoWrap keeps the label on one line.
            _format.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            _format.LineAlignment = StringAlignment.Center;
            _format.Trimming = StringTrimming.EllipsisCharacter;
        }

        #endregion

        #region Regular constructors

        protected ButtonRendererEditorBase(int iWidth, string sLabel, IButtonActionExecuterBase buttonActionExecuter)
        {
            _iWidth = iWidth;

            // sLabel is a resource key looked up in the VisualElem Strings resources, so
            // subclasses pass a key such as "Configure" rather than display text.
            _sLabel = SystemInstances.Engine.ResourceManager.GetString(typeof(PELTELOR.ElreVia.VisualElem.Strings), sLabel);

            _buttonActionExecuter = buttonActionExecuter;
        }

        #endregion

        #region Renderer

        public void DrawCell(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            Rectangle b = nodeDescription.Bounds;
            ControlPaint.DrawButton(g, b, ButtonState.Normal);

            // The measured width is truncated to an int, and the +1 allows for the lost fraction.
            int we = (int)g.MeasureString(_sLabel, (Font)nodeDescription.Font, -1, _format).Width + 1;
            // Centres the text by shifting it half the spare width: a 100 px cell with a 40 px
            // label moves X right by 30; a label wider than the cell moves it left.
            b.X += (b.Width - we) / 2;

            Brush textbrush = Brushes.Black;
            g.DrawString(_sLabel, (Font)nodeDescription.Font, textbrush, b);

        }

        /// <summary>
        /// Uses the fixed preferred width, capped at the cell width and centred horizontally, with
        /// 1 px left free above and below; bounds X=10, width 200, height 20 with _iWidth 70 give
        /// X=75, width 70, height 18.
        /// </summary>
        public Rectangle GetEditableArea(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            int prefWidth = GetPreferredWidth(nodeDescription, nColumnIndex, g);
            int w = Math.Min(prefWidth, nodeDescription.Bounds.Width);
            Rectangle r = nodeDescription.Bounds;
            return new Rectangle() { Height = r.Height - 2, Width = w, X = r.Left + (r.Width - w) / 2, Y = r.Top + 1 };
        }

        public int GetPreferredWidth(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, Graphics g)
        {
            return _iWidth;
        }

        public string GetStringRepresentation(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            InputActionData iaData = nodeDescription.Value as InputActionData;
            return iaData.InputAction.ToString();
        }

        #endregion
        #region Editor

        /// <summary>
        /// The panel fills the cell and holds one button of fixed width. The panel's Tag keeps the
        /// original value and the button's Tag points to the panel.
        /// </summary>
        public virtual Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            object oValue = nodeDescription.Value;

            Panel panel = new Panel();
            panel.Bounds = nodeDescription.Bounds;
            panel.GotFocus += this.OnPanelGotFocus;

            //CreateButton
            Button buttonEditor = new Button();
            
            buttonEditor.FlatStyle = FlatStyle.Standard;
            buttonEditor.Text = _sLabel;
            buttonEditor.Size = new Size(_iWidth, panel.Bounds.Height);
            // Centres the button: a 200 px panel with a 70 px button puts it at x = 100 - 35 = 65.
            buttonEditor.Location = new Point(panel.Bounds.Width / 2 - buttonEditor.Size.Width / 2, 0);
            buttonEditor.Font = (Font)nodeDescription.Font;
            buttonEditor.Click += this.OnButtonClick;
            
            panel.Tag = oValue;
            buttonEditor.Tag = panel;

            panel.Controls.Add(buttonEditor);

            // Reports editing as finished straight away, because the button press is the whole
            // edit.
            bEditComplete = true;

            // The action runs as soon as editing begins; with OneClickEdit returning true, a
            // single click on the cell triggers it.
            this.Execute(_buttonActionExecuter);

            return panel;
        }

        public virtual object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
        {
            return nodeDescription.Value;
        }

        public virtual bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            return true;
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Moves focus from the panel to its first child, the button created in BeginEdit.
        /// </summary>
        private void OnPanelGotFocus(object sender, EventArgs e)
        {
            Button btn = ((Control)sender).Controls[0] as Button;
            if (btn != null)
                btn.Focus();
        }

        private void OnButtonClick(object sender, EventArgs e)
        {
            this.Execute(_buttonActionExecuter);
        }

        #endregion
        #region IPropertyViewRenderer Members

        /// <summary>
        /// Runs the same action as a click and returns null, so the caller receives no edit
        /// control.
        /// </summary>
        public Control PerformButtonClick(IWin32Window owner, Control control)
        {
            this.Execute(_buttonActionExecuter);
            return null;
        }

        public bool IsTextEditable(Control control)
        {
            return false;
        }

        public string ConvertToString(Control control)
        {
            return _sLabel;
        }

        public void ConvertFromString(string stText, Control control)
        {
        }

        public void SetPositionOffset(long lPositionOffset, Control control)
        {
        }

        /// <summary>
        /// -1 is returned for every control, because the button has no cursor position.
        /// </summary>
        public long GetPositionOffset(Control control)
        {
            return -1;
        }

        #endregion

        /// <summary>
        /// Subclasses receive the executer passed to the constructor and cast it to their own
        /// concrete type.
        /// </summary>
        protected abstract void Execute(IButtonActionExecuterBase executer);

        #region fields

        private int _iWidth;
        private string _sLabel;
        private IButtonActionExecuterBase _buttonActionExecuter;
        private static StringFormat _format;

        #endregion
    }
}
