// Part of the stand-in for the platform: printing of syntax-styled text, page by page. The text
// comes as chunks, each with its kind of token (for its style) and its line.
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class SynPrintChunk
    {
        public SynPrintChunk(string stText, int nId, int nLine)
        {
            Text = stText;
            Id = nId;
            Line = nLine;
        }

        public string Text { get; private set; }

        /// <summary>The kind of token (the index of its style in Properties.SyntaxStyles).</summary>
        public int Id { get; private set; }

        public int Line { get; private set; }
    }

    /// <summary>Prints the chunks of the lines nFirstLine to nLastLine; each PrintPage prints the lines that fit.</summary>
    public class SynPrint
    {
        private readonly SynPrintChunk[] _chunks;
        private readonly Properties _properties;
        private readonly int _nLastLine;
        private int _nNextLine;

        public SynPrint(SynPrintChunk[] chunks, Properties properties, int nFirstLine, int nLastLine)
        {
            _chunks = chunks ?? new SynPrintChunk[0];
            _properties = properties ?? new Properties();
            _nNextLine = nFirstLine;
            _nLastLine = nLastLine;
        }

        /// <summary>Prints the next lines into the page; returns whether lines are left for another page.</summary>
        public bool PrintPage(Graphics g, Rectangle pageRect, out int nConsumedHeight)
        {
            nConsumedHeight = 0;
            using (Font font = new Font(FontFamily.GenericMonospace, Math.Max(1f, _properties.FontSize)))
            {
                int nLineHeight = font.Height;
                float fCharWidth = g.MeasureString("MMMMMMMMMM", font, PointF.Empty, StringFormat.GenericTypographic).Width / 10f;
                while (_nNextLine <= _nLastLine && nConsumedHeight + nLineHeight <= pageRect.Height)
                {
                    float x = pageRect.Left;
                    int y = pageRect.Top + nConsumedHeight;
                    foreach (SynPrintChunk chunk in _chunks)
                    {
                        if (chunk.Line != _nNextLine || string.IsNullOrEmpty(chunk.Text))
                            continue;
                        string stText = chunk.Text.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\t", new string(' ', _properties.TabSize));
                        SyntaxStyle style = chunk.Id >= 0 && chunk.Id < _properties.SyntaxStyles.Length ? _properties.SyntaxStyles[chunk.Id] : null;
                        using (Font styled = new Font(font, style != null ? style.FontStyle : FontStyle.Regular))
                        using (Brush brush = new SolidBrush(style != null && !style.ForeColor.IsEmpty ? style.ForeColor : Color.Black))
                        {
                            if (style != null && !style.BackColor.IsEmpty && style.BackColor.A > 0)
                            {
                                using (Brush back = new SolidBrush(style.BackColor))
                                    g.FillRectangle(back, x, y, stText.Length * fCharWidth, nLineHeight);
                            }
                            g.DrawString(stText, styled, brush, x, y, StringFormat.GenericTypographic);
                        }
                        x += stText.Length * fCharWidth;
                    }
                    nConsumedHeight += nLineHeight;
                    _nNextLine++;
                }
            }
            return _nNextLine <= _nLastLine;
        }
    }
}
