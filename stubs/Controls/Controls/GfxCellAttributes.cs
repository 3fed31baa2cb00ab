// Part of the stand-in for the platform: the look of a cell of the graphic editor control, a set of defined attributes (PELTELOR.ElreVia.Controls.Controls).
using System.Collections.Generic;
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class GfxCellAttributes
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Define(string stAttribute, object value)
        {
            _values[stAttribute] = value;
        }

        public object Get(string stAttribute)
        {
            object value;
            return _values.TryGetValue(stAttribute, out value) ? value : null;
        }

        public bool IsDefined(string stAttribute)
        {
            return _values.ContainsKey(stAttribute);
        }

        public Font Font
        {
            get { return Get(StandardCellAttributes.FONT) as Font; }
        }

        public Color ForeColor
        {
            get { object o = Get(StandardCellAttributes.FORE_COLOR); return o is Color ? (Color)o : SystemColors.WindowText; }
        }

        public Color BackColor
        {
            get { object o = Get(StandardCellAttributes.BACK_COLOR); return o is Color ? (Color)o : Color.Transparent; }
        }
    }
}
