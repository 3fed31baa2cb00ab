// Part of the stand-in for the platform: what the tip shown while a call's parameters are typed
// holds: header lines (the signature, its library, its documentation) and a line per parameter.
using System.Collections.Generic;
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class QuickTipData
    {
        private readonly List<QuickTipHeaderLine> _headerLines = new List<QuickTipHeaderLine>();
        private readonly List<QuickTipParameterLine> _parameterLines = new List<QuickTipParameterLine>();

        public void AddHeaderLine(QuickTipHeaderLine line)
        {
            _headerLines.Add(line);
        }

        public void AddParameterLine(QuickTipParameterLine line)
        {
            _parameterLines.Add(line);
        }

        public QuickTipHeaderLine[] HeaderLines
        {
            get { return _headerLines.ToArray(); }
        }

        public QuickTipParameterLine[] ParameterLines
        {
            get { return _parameterLines.ToArray(); }
        }
    }

    public class QuickTipHeaderLine
    {
        public QuickTipHeaderLine(string stText, FontStyle fontStyle)
        {
            Text = stText;
            FontStyle = fontStyle;
        }

        public string Text { get; private set; }

        public FontStyle FontStyle { get; private set; }
    }

    public class QuickTipParameterLine
    {
        private readonly List<QuickTipParameterCell> _cells = new List<QuickTipParameterCell>();

        public void AddParameterCell(QuickTipParameterCell cell)
        {
            _cells.Add(cell);
        }

        public QuickTipParameterCell[] Cells
        {
            get { return _cells.ToArray(); }
        }
    }

    public class QuickTipParameterCell
    {
        public QuickTipParameterCell(string stText, FontStyle fontStyle)
        {
            Text = stText;
            FontStyle = fontStyle;
        }

        public string Text { get; private set; }

        public FontStyle FontStyle { get; private set; }
    }
}
