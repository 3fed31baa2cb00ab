// Part of the stand-in for the platform: the renderer that draws a cell's value as text, in the
// font style and color that derived renderers choose (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class LabelTreeTableViewRenderer : ITreeTableViewRenderer
    {
        /// <summary>Draws the value's text in the regular style.</summary>
        public static readonly LabelTreeTableViewRenderer NormalString = new LabelTreeTableViewRenderer(false);

        /// <summary>Draws a file path as text.</summary>
        public static readonly LabelTreeTableViewRenderer PathString = new LabelTreeTableViewRenderer(false);

        private readonly bool _bMultiLine;

        /// <summary>Centers a text in a rectangle, for derived renderers.</summary>
        protected static readonly StringFormat _centerFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

        /// <summary>The formats of left and right aligned text, for derived renderers (each its own).</summary>
        protected readonly StringFormat _leftFormat = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
        protected readonly StringFormat _rightFormat = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };

        public LabelTreeTableViewRenderer(bool bMultiLine)
        {
            _bMultiLine = bMultiLine;
        }

        protected virtual FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
        {
            return FontStyle.Regular;
        }

        protected virtual Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            return new SolidBrush(node != null && node.View != null ? node.View.ForeColor : SystemColors.WindowText);
        }

        protected virtual Brush GetBackColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            return new SolidBrush(node != null && node.View != null ? node.View.BackColor : SystemColors.Window);
        }

        /// <summary>The text of a cell value (empty for null); derived renderers give their own.</summary>
        protected virtual string ConvertToString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>The format of the column's text: its alignment, on one line.</summary>
        protected static StringFormat GetStringFormat(TreeTableView view, int nColumnIndex)
        {
            StringFormat format = new StringFormat(StringFormatFlags.NoWrap) { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
            HorizontalAlignment alignment = view.Model != null && nColumnIndex < view.Model.ColumnCount ? view.Model.GetColumnAlignment(nColumnIndex) : HorizontalAlignment.Left;
            format.Alignment = alignment == HorizontalAlignment.Right ? StringAlignment.Far : alignment == HorizontalAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
            return format;
        }

        /// <summary>The text of the value; the label of cell data that has one.</summary>
        public virtual string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            object value = node.CellValues[nColumnIndex];
            IconLabelTreeTableViewCellData data = value as IconLabelTreeTableViewCellData;
            if (data != null)
                return data.Label ?? string.Empty;
            string st = ConvertToString(value);
            return _bMultiLine ? st : st.Replace("\r", " ").Replace("\n", " ");
        }

        public virtual int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            using (Font font = CreateFont(node, nColumnIndex))
                return TextRenderer.MeasureText(g, GetStringRepresentation(node, nColumnIndex), font).Width + 4;
        }

        public virtual Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            return new Rectangle(0, 0, GetPreferredWidth(node, nColumnIndex, g), node.View.Font.Height + 2);
        }

        public virtual void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            using (Font font = CreateFont(node, nColumnIndex))
            using (Brush brush = GetForeColorBrush(node, nColumnIndex))
                g.DrawString(GetStringRepresentation(node, nColumnIndex), font, brush, node.GetBounds(nColumnIndex, CellBoundsPortion.Content), GetStringFormat(node.View, nColumnIndex));
        }

        /// <summary>The font of the cell: the view's font in the cell's style.</summary>
        public Font CreateFont(TreeTableViewNode node, int nColumnIndex)
        {
            Font baseFont = node != null && node.View != null ? node.View.Font : Control.DefaultFont;
            return new Font(baseFont, GetFontStyle(node, nColumnIndex));
        }
    }

    /// <summary>The value of a cell with an icon and a label.</summary>
    public class IconLabelTreeTableViewCellData
    {
        public IconLabelTreeTableViewCellData(Image image, string stLabel)
        {
            Image = image;
            Label = stLabel;
        }

        public Image Image { get; set; }
        public string Label { get; set; }

        public override string ToString()
        {
            return Label ?? string.Empty;
        }
    }

    /// <summary>Edits a cell's text in a text box.</summary>
    public class TextBoxTreeTableViewEditor : ITreeTableViewEditor
    {
        public static readonly TextBoxTreeTableViewEditor TextBox = new TextBoxTreeTableViewEditor();

        public TextBoxTreeTableViewEditor()
        {
        }

        public virtual Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            TextBox textBox = new TextBox();
            object value = node.CellValues[nColumnIndex];
            textBox.Text = cImmediate != '\0' ? cImmediate.ToString() : (value == null ? string.Empty : value.ToString());
            bEditComplete = false;
            return textBox;
        }

        public virtual object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return control.Text;
        }

        public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }
    }
}
